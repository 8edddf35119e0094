using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FogProModule.Laengsschnitt.Drawing;
using FogProModule.Laengsschnitt.Export;
using FogProModule.Project;
using Evdania.Gui.Controls;
using Evdania.Gui.Controls.Actions;

namespace FogProModule.Laengsschnitt
{
    /// <summary>
    /// Interaction logic for LaengsschnittView.xaml
    /// </summary>
    public partial class LaengsschnittView : UserControl
    {
        /// <summary>
        /// The surface the section is drawn on, scaled to fit the free space of the pane.
        /// </summary>
        private readonly LaengsschnittCanvas _zeichenflaeche = new LaengsschnittCanvas();

        private LaengsschnittViewModel _viewModel;

        /// <summary>
        /// Code-behind only; data and commands are provided by LaengsschnittViewModel. The
        /// section is drawn again when another one is shown or the pane changes its size.
        /// </summary>
        public LaengsschnittView()
        {
            InitializeComponent();
            Zeichenbereich.Child = new Viewbox { Stretch = Stretch.Uniform, Child = _zeichenflaeche };
            Zeichenbereich.SizeChanged += (sender, e) => Zeichne();
            DataContextChanged += (sender, e) =>
            {
                if (_viewModel != null)
                {
                    _viewModel.PropertyChanged -= ViewModelPropertyChanged;
                }
                _viewModel = DataContext as LaengsschnittViewModel;
                if (_viewModel != null)
                {
                    _viewModel.PropertyChanged += ViewModelPropertyChanged;
                }
                Zeichne();
            };
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LaengsschnittViewModel.Laengsschnitt) && _viewModel.Laengsschnitt != null)
            {
                Zeichne();
            }
        }

        private async void Zeichne()
        {
            if (_viewModel?.Laengsschnitt == null || Zeichenbereich.ActualWidth <= 0 || Zeichenbereich.ActualHeight <= 0)
            {
                return;
            }
            _zeichenflaeche.Laengsschnitt = _viewModel.Laengsschnitt;
            await _viewModel.DrawLaengsschnitt(new LaengsschnittCanvasAdapter(_zeichenflaeche), Zeichenbereich.ActualWidth, Zeichenbereich.ActualHeight);
        }
    }
}
