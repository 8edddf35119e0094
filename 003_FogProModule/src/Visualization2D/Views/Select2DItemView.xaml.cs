/*
 * Code-behind for the 2D item selection dialog: it binds the view model, gives it the window's
 * Close, and confirms with DialogResult true when the button is clicked.
 */
using FogProModule.Visualization2D.UI.ViewModels;

namespace FogProModule.Visualization2D.Views
{
    public partial class Select2DItemView
    {
        public Select2DItemView(Select2DItemViewModel viewModel)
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
