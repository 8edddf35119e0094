/*
 * Binds the topology error window to the view model it is given; the close button closes the
 * window without touching the view model.
 */
using System.Windows;
using ArcGIS.Desktop.Framework.Controls;
using FogProModule.Topology.UI.ViewModels;

namespace FogProModule.Topology.UI.Views;

/// <summary>
/// Die nicht-modale View der gefundenen Topologiefehler.
/// </summary>
internal partial class TopologyErrorsView : ProWindow
{
    public TopologyErrorsView(TopologyErrorsViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
