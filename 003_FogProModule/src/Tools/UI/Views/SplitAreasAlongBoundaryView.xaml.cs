/*
 * Window for splitting areas along a boundary; after the XAML is built, it binds the view model
 * and stores the window's Close method in the view model's CloseAction property.
 */
using ArcGIS.Desktop.Framework.Controls;
using FogProModule.Tools.UI.ViewModels;
using System;
using System.Windows;

namespace FogProModule.Tools.UI.Views
{
    public partial class SplitAreasAlongBoundaryView : ProWindow
    {
        public SplitAreasAlongBoundaryView(SplitAreasAlongBoundaryViewModel viewModel)
        {
            // Initialize UI elements
            InitializeComponent();

            // Property for closing the window
            this.DataContext = viewModel;
            viewModel.CloseAction = new Action(this.Close);
        }
    }
}
