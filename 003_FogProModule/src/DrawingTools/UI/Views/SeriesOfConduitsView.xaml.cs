using ArcGIS.Desktop.Framework.Controls;
using FogProModule.DrawingTools.UI.ViewModels;

namespace FogProModule.DrawingTools.UI.Views
{
    internal partial class SeriesOfConduitsView : ProWindow
    {
        public SeriesOfConduitsView(SeriesOfConduitsViewModel viewModel)
        {
            InitializeComponent();
            // The view model closes the window through this action.
            viewModel.CloseAction = Close;
            DataContext = viewModel;
        }
    }
}
