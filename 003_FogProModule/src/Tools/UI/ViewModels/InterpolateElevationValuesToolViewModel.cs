/*
 * Drives an elevation interpolation dialog: from the types of the selected elements it builds the
 * target properties that can be interpolated, and keeps the interpolation mode consistent with the
 * chosen target. Construction fills TargetTypes, selects the first entry, then checks the mode.
 * SetPipeSlope is kept only while Haltungssohle is the target, and PipeSlopeModeVisibility and
 * IsPipeSlopeModeEnabled are derived from mode and target. The pipe slope options are plain
 * fields, and OK and Close store DialogResult before calling Close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Evdania.Extran.Data.DataObjects;
using FogProModule.Project;
using FogProModule.Common.UI;
using FogProModule.Properties;
using System.Windows;
using System.Windows.Input;

namespace FogProModule.Tools.UI.ViewModels
{
    internal class InterpolateElevationValuesToolViewModel : INotifyPropertyChanged, IDialogResultViewModel, IHelpCommandViewModel
    {
        public RelayCommand OkCommand =>
            new RelayCommand(param => { OnOkClick(); });

        public bool OkEnabled => true;

        private void OnOkClick()
        {
            DialogResult = true;
            Close();
        }

        public RelayCommand CloseCommand => new RelayCommand(param => { OnClose(); });

        private void OnClose()
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Starts as null behind default!, so the view must assign it before OK or Close run, or
        /// the call throws.
        /// </summary>
        public Action Close { get; set; } = default!;

        public ICommand HelpCommand => new HelpCommand(FogProHelpIds.HoehenwerteInterpolieren);

        public bool? DialogResult { get; set; }

        public ObservableCollection<UiHelper<EInterpolationTargetTypes>> TargetTypes { get; } =
            new ObservableCollection<UiHelper<EInterpolationTargetTypes>>();

        private readonly HashSet<Type> _selectedTypes;
        private bool _applyOnlyOnSelectedElements;
        private EInterpolationTargetTypes _selectedTargetType;
        private EInterpolationModes _selectedMode;
        private double _pipeSlopeInPercent;
        private bool _pipeSlopeOrientationLeftToRight = true;
        private bool _applyPipeSlopeAlsoToNodes = true;

        public InterpolateElevationValuesToolViewModel(HashSet<Type> selectedTypes, bool selectionExists)
        {
            _selectedTypes = selectedTypes;

            // FillTargetProperties runs first so that SelectedTargetProperty is set before the
            // mode check reads it.
            FillTargetProperties();
            UpdateSelectableInterpolationModes();

            // ApplyOnlyOnSelectedElementsEnabled can only be set here; with no selection the
            // option is both off and disabled.
            ApplyOnlyOnSelectedElements = ApplyOnlyOnSelectedElementsEnabled = selectionExists;
        }

        public bool ApplyOnlyOnSelectedElements
        {
            get => _applyOnlyOnSelectedElements;
            set => SetField(ref _applyOnlyOnSelectedElements, value);
        }

        public bool ApplyOnlyOnSelectedElementsEnabled { get; }

        /// <summary>
        /// Changing the target re-checks the mode before raising; e.g. switching from Haltungssohle
        /// to Deckelhoehe while SetPipeSlope is chosen first changes the mode to
        /// BeetweenFirstAndLast.
        /// </summary>
        public EInterpolationTargetTypes SelectedTargetProperty
        {
            get => _selectedTargetType;
            set
            {
                if (value == _selectedTargetType)
                {
                    return;
                }

                _selectedTargetType = value;
                UpdateSelectableInterpolationModes();

                OnPropertyChanged();
                OnPropertyChanged(nameof(IsPipeSlopeModeEnabled));
            }
        }

        public EInterpolationModes SelectedMode
        {
            get => _selectedMode; set
            {
                if (value == _selectedMode)
                {
                    return;
                }

                _selectedMode = value;

                OnPropertyChanged();
                OnPropertyChanged(nameof(PipeSlopeModeVisibility));
            }
        }

        public Visibility PipeSlopeModeVisibility => SelectedMode == EInterpolationModes.SetPipeSlope
            ? Visibility.Visible
            : Visibility.Collapsed;

        /// <summary>
        /// Bound to enable the pipe slope choice, true only for Haltungssohle as target.
        /// </summary>
        public bool IsPipeSlopeModeEnabled => SelectedTargetProperty == EInterpolationTargetTypes.Haltungssohle;

        public bool PipeSlopeOrientationLeftToRight
        {
            get => _pipeSlopeOrientationLeftToRight;
            set
            {
                if (value == _pipeSlopeOrientationLeftToRight)
                {
                    return;
                }

                _pipeSlopeOrientationLeftToRight = value;

                OnPropertyChanged();
                OnPropertyChanged(nameof(PipeSlopeOrientationRightToLeft));
            }
        }

        /// <summary>
        /// Both orientation properties read one field: setting RightToLeft to true stores false in
        /// _pipeSlopeOrientationLeftToRight and raises both names, so the two options always show
        /// opposite states.
        /// </summary>
        public bool PipeSlopeOrientationRightToLeft
        {
            get => !_pipeSlopeOrientationLeftToRight;
            set
            {
                if (value == PipeSlopeOrientationRightToLeft)
                {
                    return;
                }

                _pipeSlopeOrientationLeftToRight = !value;

                OnPropertyChanged();
                OnPropertyChanged(nameof(PipeSlopeOrientationLeftToRight));
            }
        }

        public double PipeSlopeInPercent
        {
            get => _pipeSlopeInPercent;
            set => SetField(ref _pipeSlopeInPercent, value);
        }

        public bool ApplyPipeSlopeAlsoToNodes
        {
            get => _applyPipeSlopeAlsoToNodes;
            set => SetField(ref _applyPipeSlopeAlsoToNodes, value);
        }

        private void FillTargetProperties()
        {
            var targetTypes = new List<EInterpolationTargetTypes>();

            // Each matching type adds its pair, in the set's enumeration order; a single type
            // assignable to both KnotenDO and RohrDO yields Schachtsohle, Deckelhoehe,
            // Haltungssohle, Haltungsscheitel, and two node types add their pair twice, so entries
            // can repeat.
            foreach (var selectedType in _selectedTypes)
            {
                if (selectedType.IsAssignableTo(typeof(KnotenDO)))
                {
                    targetTypes.Add(EInterpolationTargetTypes.Schachtsohle);
                    targetTypes.Add(EInterpolationTargetTypes.Deckelhoehe);
                }

                if (selectedType.IsAssignableTo(typeof(RohrDO)))
                {
                    targetTypes.Add(EInterpolationTargetTypes.Haltungssohle);
                    targetTypes.Add(EInterpolationTargetTypes.Haltungsscheitel);
                }
            }

            foreach (var targetType in targetTypes)
            {
                TargetTypes.Add(new UiHelper<EInterpolationTargetTypes>(targetType, GetTargetTypeDisplayName(targetType)));
            }

            // With no matching types the list stays empty and the target falls back to None.
            SelectedTargetProperty = TargetTypes.FirstOrDefault()?.Value ?? EInterpolationTargetTypes.None;
        }

        private void UpdateSelectableInterpolationModes()
        {
            // pipe slopes are only valid for haltungen
            if (SelectedTargetProperty != EInterpolationTargetTypes.Haltungssohle && SelectedMode == EInterpolationModes.SetPipeSlope)
            {
                // Goes through the setter, which raises SelectedMode and PipeSlopeModeVisibility
                // when the value changes.
                SelectedMode = EInterpolationModes.BeetweenFirstAndLast;

                OnPropertyChanged(nameof(PipeSlopeModeVisibility));
            }
        }

        private string GetTargetTypeDisplayName(EInterpolationTargetTypes type)
        {
            switch (type)
            {
                case EInterpolationTargetTypes.Deckelhoehe:
                    return Resources.Deckelhoehe;
                case EInterpolationTargetTypes.Schachtsohle:
                    return Resources.Schachtsohle;
                case EInterpolationTargetTypes.Haltungssohle:
                    return Resources.Haltungssohle;
                case EInterpolationTargetTypes.Haltungsscheitel:
                    return Resources.Haltungsscheitel;
                default:
                    // Types without a resource entry, such as None, show their enum name.
                    return type.ToString();
            }
        }


        #region INotifyPropertyChanged

        /// <summary>
        /// Property-Changed-Event.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns whether the value changed; a value equal under the default comparer raises
        /// nothing.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        #endregion INotifyPropertyChanged
    }
}
