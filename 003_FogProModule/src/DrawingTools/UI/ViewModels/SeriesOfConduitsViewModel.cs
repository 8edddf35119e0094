using ArcGIS.Core.Geometry;
using Evdania.Extran.Data.DataObjects;
using FogProModule.Common.UI;
using FogProModule.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace FogProModule.DrawingTools.UI.ViewModels
{
    /// <summary>
    /// Parameters of a drawn series of conduits: conduit type, profile height and the invert
    /// elevations, given by two of start elevation, end elevation and slope (in percent, positive
    /// downwards from start to end).
    /// </summary>
    internal class SeriesOfConduitsViewModel : INotifyPropertyChanged, IDialogResultViewModel, IHelpCommandViewModel
    {
        private EKanalart _selectedConduitType;
        private bool _isTransportConduit;
        private double? _profileHeight;
        private bool _useInvertElevation;
        private bool _useStartElevation = true;
        private bool _useEndElevation = true;
        private bool _useSlope;
        private double? _startElevation;
        private double? _endElevation;
        private double? _slope;

        public SeriesOfConduitsViewModel(double length, bool isCulvertTool, List<GelaendemodellRasterDO> gelaendemodelle, MapPoint startPoint, MapPoint endPoint)
        {
            Length = length;
            IsCulvertTool = isCulvertTool;
            Gelaendemodelle = gelaendemodelle;
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        /// <summary>
        /// Length of the drawn line in map units.
        /// </summary>
        public double Length { get; }

        public bool IsCulvertTool { get; }

        public List<GelaendemodellRasterDO> Gelaendemodelle { get; }

        public MapPoint StartPoint { get; }

        public MapPoint EndPoint { get; }

        public string DialogTitle => Resources.ParameterHaltungsstrang;

        public IEnumerable<EKanalart> ConduitTypes => Enum.GetValues<EKanalart>();

        public EKanalart SelectedConduitType
        {
            get => _selectedConduitType;
            set => SetField(ref _selectedConduitType, value);
        }

        public bool IsTransportConduit
        {
            get => _isTransportConduit;
            set => SetField(ref _isTransportConduit, value);
        }

        /// <summary>
        /// Profile height in millimetres; null leaves the profile unset.
        /// </summary>
        public double? ProfileHeight
        {
            get => _profileHeight;
            set => SetField(ref _profileHeight, value);
        }

        /// <summary>
        /// Without it no invert elevations are set.
        /// </summary>
        public bool UseInvertElevation
        {
            get => _useInvertElevation;
            set => SetField(ref _useInvertElevation, value);
        }

        public bool UseStartElevation
        {
            get => _useStartElevation;
            set => SetField(ref _useStartElevation, value);
        }

        public bool UseEndElevation
        {
            get => _useEndElevation;
            set => SetField(ref _useEndElevation, value);
        }

        public bool UseSlope
        {
            get => _useSlope;
            set => SetField(ref _useSlope, value);
        }

        public double? StartElevation
        {
            get => _startElevation;
            set => SetField(ref _startElevation, value);
        }

        public double? EndElevation
        {
            get => _endElevation;
            set => SetField(ref _endElevation, value);
        }

        /// <summary>
        /// Slope in percent.
        /// </summary>
        public double? Slope
        {
            get => _slope;
            set => SetField(ref _slope, value);
        }

        /// <summary>
        /// With invert elevations exactly two of start, end and slope must be chosen and given,
        /// since the third follows from them.
        /// </summary>
        public bool OkEnabled
        {
            get
            {
                if (!UseInvertElevation)
                    return true;

                int given = 0;
                int chosen = 0;
                foreach (var (use, value) in new[] { (UseStartElevation, StartElevation), (UseEndElevation, EndElevation), (UseSlope, Slope) })
                {
                    if (!use)
                        continue;
                    chosen++;
                    if (value != null)
                        given++;
                }
                return chosen == 2 && given == 2;
            }
        }

        public bool? DialogResult { get; set; }

        /// <summary>
        /// Set by the view; closes it.
        /// </summary>
        public Action CloseAction { get; set; }

        public RelayCommand OkCommand => new RelayCommand(_ =>
        {
            DialogResult = true;
            CloseAction?.Invoke();
        }, _ => OkEnabled);

        public RelayCommand CancelCommand => new RelayCommand(_ =>
        {
            DialogResult = false;
            CloseAction?.Invoke();
        });

        public ICommand HelpCommand => new HelpCommand(IsCulvertTool ? FogProHelpIds.ParameterNeuerDurchlass : FogProHelpIds.ParameterNeuerHaltungsstrang);

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(propertyName);
            OnPropertyChanged(nameof(OkEnabled));
        }
    }
}
