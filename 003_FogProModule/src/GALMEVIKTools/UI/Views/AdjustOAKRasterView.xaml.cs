/*
 * Code-behind for a Pro window. It sets the view model as DataContext and hands it CloseAction, so
 * the view model can close the window.
 */
using ArcGIS.Desktop.Framework.Controls;
using FogProModule.GALMEVIKTools.UI.ViewModels;
using System;

namespace FogProModule.GALMEVIKTools.UI.Views;
public partial class AdjustOAKRasterView : ProWindow
{
    internal AdjustOAKRasterView(AdjustOAKRasterViewModel viewModel)
    {
        DataContext = viewModel;
        viewModel.CloseAction = new Action(Close);

        InitializeComponent();
    }
}
