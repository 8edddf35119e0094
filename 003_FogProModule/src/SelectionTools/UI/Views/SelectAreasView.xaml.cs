/*
 * Shows the area selection dialog bound to the given view model, and lets that view model close
 * the window through CloseAction.
 */
using FogProModule.SelectionTools.UI.ViewModels;

using ArcGIS.Desktop.Framework.Controls;

namespace FogProModule.SelectionTools.UI.Views
{
    /// <summary>
    /// Interaction logic for SelectAreasView.xaml
    /// </summary>
    public partial class SelectAreasView : ProWindow
    {
        public SelectAreasView(SelectAreasViewModel viewModel)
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
