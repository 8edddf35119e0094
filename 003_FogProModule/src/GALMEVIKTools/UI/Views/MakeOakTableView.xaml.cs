/*
 * Shows an ArcGIS Pro window whose data context is the view model passed to its constructor.
 */
using System;
using ArcGIS.Desktop.Framework.Controls;
using FogProModule.GALMEVIKTools.UI.ViewModels;

namespace FogProModule.GALMEVIKTools.UI.Views;

/// <summary>
///     Interaction logic for MakeOakTableView.xaml
/// </summary>
internal partial class MakeOakTableView : ProWindow
{
    public MakeOakTableView(MakeOakTableViewModel viewModel)
    {
        DataContext = viewModel;
        // Lets the view model close this window without holding a reference to the view.
        viewModel.CloseAction = new Action(Close);

        InitializeComponent();
    }
}
