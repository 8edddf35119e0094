/*
 * Window for cutting 2D layers; it binds to the given view model and hands it this window's Close
 * method before building the XAML content.
 */
using ArcGIS.Desktop.Framework.Controls;
using FogProModule.Tools.UI.ViewModels;
using System;
using System.Windows;

namespace FogProModule.Tools.UI.Views
{
    public partial class Cut2DLayersView : ProWindow
    {
        public Cut2DLayersView(Cut2DLayersViewModel viewModel)
        {
            this.DataContext = viewModel;
            viewModel.Close = new Action(this.Close);
            InitializeComponent();
        }
    }
}
