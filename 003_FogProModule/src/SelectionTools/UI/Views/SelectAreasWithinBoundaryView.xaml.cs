/*
 * Binds the boundary area dialog to its view model and gives it a CloseAction that closes this
 * window.
 */
using FogProModule.SelectionTools.UI.ViewModels;

namespace FogProModule.SelectionTools.UI.Views
{
    public partial class SelectAreasWithinBoundaryView
    {
        public SelectAreasWithinBoundaryView(SelectAreasWithinBoundaryViewModel viewModel)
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
