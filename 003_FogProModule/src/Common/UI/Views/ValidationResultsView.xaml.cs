using ArcGIS.Desktop.Framework.Controls;
using FogProModule.Common.UI.ViewModels;

namespace FogProModule.Common.UI.Views
{
    public partial class ValidationResultsView : ProWindow
    {
        public ValidationResultsView(ValidationResultsViewModel viewModel)
        {
            DataContext = viewModel;
            viewModel.CloseAction = Close;
            InitializeComponent();
        }
    }
}
