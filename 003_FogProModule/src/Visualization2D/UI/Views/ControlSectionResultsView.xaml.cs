/*
 * Code-behind for the control section results dialog: it sets the view model as DataContext and
 * gives it the window's Close as CloseAction, and the button sets DialogResult to true.
 */
using FogProModule.Visualization2D.UI.ViewModels;

namespace FogProModule.Visualization2D.UI.Views
{
    public partial class ControlSectionResultsView
    {
        public ControlSectionResultsView(ControlSectionResultsViewModel viewModel)
        {
            InitializeComponent();
            viewModel.CloseAction = Close;
            DataContext = viewModel;
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
