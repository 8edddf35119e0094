/*
 * Code-behind for a Pro window that loads its markup, binds the given view model and passes it
 * Close so the view model can shut the window.
 */
using ArcGIS.Desktop.Framework.Controls;
using FogProModule.Tools.UI.ViewModels;

namespace FogProModule.Tools.UI.Views
{
    /// <summary>
    /// Interaction logic for AssignEinzugsflaechenView.xaml
    /// </summary>
    public partial class AssignEinzugsflaechenView : ProWindow
    {
        public AssignEinzugsflaechenView(AssignEinzugsflaechenViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            viewModel.CloseAction = Close;
        }
    }
}
