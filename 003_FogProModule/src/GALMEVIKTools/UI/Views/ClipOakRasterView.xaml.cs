/*
 * Code-behind for a Pro window. It hands its view model a CloseAction to close the window, then
 * binds that view model as DataContext.
 */
using ArcGIS.Desktop.Framework.Controls;
using FogProModule.GALMEVIKTools.UI.ViewModels;
using System;
using System.Windows.Controls;

namespace FogProModule.GALMEVIKTools.UI.Views;
internal partial class ClipOakRasterView : ProWindow
{
    public ClipOakRasterView(ClipOakRasterViewModel viewModel)
    {
        InitializeComponent();
        viewModel.CloseAction = new Action(Close);
        DataContext = viewModel;
    }
}
