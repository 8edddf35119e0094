using System.Windows.Controls;

namespace FogProModule.ResultManager.UI.Views
{
    /// <summary>
    /// View of the result manager dock pane; the host sets its DataContext to the pane's view model.
    /// </summary>
    public partial class ResultManagerUserControl : UserControl
    {
        public ResultManagerUserControl()
        {
            InitializeComponent();
        }
    }
}
