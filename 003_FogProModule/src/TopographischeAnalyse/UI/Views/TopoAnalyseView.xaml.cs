/*
 * Dialog window that gives its own Close method to the view model and binds to it.
 */
using FogProModule.TopographischeAnalyse.UI.ViewModels;
using System.Windows;

namespace FogProModule.TopographischeAnalyse.UI.Views;
internal partial class TopoAnalyseView : ArcGIS.Desktop.Framework.Controls.ProWindow
{
    public TopoAnalyseView(TopoAnalysisViewModel vm)
    {
        InitializeComponent();
        vm.Close = Close;
        DataContext = vm;
    }
}
