/*
 * Window for the bulk rename dialog: it gives its Close method to the view model's CloseAction
 * before binding it, so OK closes this window.
 */
using ArcGIS.Desktop.Framework.Controls;
using FogProModule.BulkRename.UI.ViewModels;

namespace FogProModule.BulkRename.UI.Views
{
    internal partial class BulkRenameView : ProWindow
    {
        public BulkRenameView(BulkRenameViewModel viewModel)
        {
            InitializeComponent();
            viewModel.CloseAction = Close;
            DataContext = viewModel;
        }
    }
}
