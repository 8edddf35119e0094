/*
 * Code-behind for a Pro dialog that binds its view model and gives it the window's Close method,
 * letting the view model close the dialog.
 */
using ArcGIS.Desktop.Framework.Controls;
using System.Windows.Controls;
using FogProModule.Tools.UI.ViewModels;

namespace FogProModule.Tools.UI.Views
{
    /// <summary>
    /// Interaction logic for AboutDialogView.xaml
    /// </summary>
    public partial class AboutDialogView : ProWindow
    {
        public AboutDialogView(AboutDialogViewModel viewModel)
        {
            this.DataContext = viewModel;
            viewModel.Close = this.Close;
            this.InitializeComponent();
        }


    }
}
