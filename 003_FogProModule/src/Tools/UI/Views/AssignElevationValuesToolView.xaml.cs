/*
 * Code-behind for a Pro window that binds the given view model and gives it Close so the view
 * model can dismiss the window.
 */
using ArcGIS.Desktop.Framework.Controls;
using FogProModule.Tools.UI.ViewModels;

namespace FogProModule.Tools.UI.Views;

/// <summary>
/// Interaction logic for AssignElevationValuesToolView.xaml
/// </summary>
internal partial class AssignElevationValuesToolView : ProWindow
{
    public AssignElevationValuesToolView(AssignElevationValuesToolViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
        vm.Close = Close;
    }
}
