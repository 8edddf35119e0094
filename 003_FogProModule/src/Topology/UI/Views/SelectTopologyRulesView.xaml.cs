/*
 * Window for choosing topology rules; it binds to the given view model and gives it the window's
 * Close method, so the view model can close the window.
 */
using System.Windows.Controls;
using ArcGIS.Desktop.Framework.Controls;
using FogProModule.Topology.UI.ViewModels;

namespace FogProModule.Topology.UI.Views;

/// <summary>
/// Die View für die Auswahl der Topologie-Regeln.
/// </summary>
public partial class SelectTopologyRulesView : ProWindow
{
    private SelectTopologyRulesViewModel _viewModel;

    public SelectTopologyRulesView(SelectTopologyRulesViewModel viewModel)
    {
        InitializeComponent();
        viewModel.CloseAction = Close;
        _viewModel = viewModel;
        DataContext = viewModel;
    }
}
