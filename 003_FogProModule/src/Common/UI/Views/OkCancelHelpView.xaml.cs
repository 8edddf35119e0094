using ArcGIS.Desktop.Framework.Controls;
using FogProModule.Common.UI.ViewModels;

namespace FogProModule.Common.UI.Views
{
    public partial class OkCancelHelpView : ProWindow
    {
        /// <summary>
        /// The OK button carries the given text, e.g. the name of the action it starts.
        /// </summary>
        public OkCancelHelpView(OkCancelHelpViewModel viewModel, string okButtonText)
        {
            DataContext = viewModel;
            viewModel.CloseAction = Close;
            InitializeComponent();
            OkButton.Content = okButtonText;
        }
    }
}
