/*
 * Code-behind for a Pro window. It binds its view model as DataContext and gives it a CloseAction
 * so the view model can close the window.
 */
using ArcGIS.Desktop.Framework.Controls;
using FogProModule.GALMEVIKTools.UI.ViewModels;
using System;

namespace FogProModule.GALMEVIKTools.UI.Views;
internal partial class GenerateRainSeriesView : ProWindow
{
    public GenerateRainSeriesView(GenerateRainseriesViewModel viewModel)
    {
        InitializeComponent();
        viewModel.CloseAction = new Action(Close);

        DataContext = viewModel;
    }
}
