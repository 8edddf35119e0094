/*
 * Binds the node selection dialog to its view model, and sets that view model's CloseAction to
 * close this window so it can end the dialog itself.
 */
using FogProModule.SelectionTools.UI.ViewModels;

namespace FogProModule.SelectionTools.UI.Views
{
    /// <summary>
    /// Interaction logic for SelectNodesWithinBoundaryView.xaml
    /// </summary>
    public partial class SelectNodesWithinBoundaryView
    {
        public SelectNodesWithinBoundaryView(SelectNodesWithinBoundaryViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;

            viewModel.CloseAction = () =>
            {
                Close();
            };
        }
    }
}
