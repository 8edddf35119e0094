/*
 * Window for filling boundaries with areas; unlike most sibling views, it assigns the view model's
 * CloseAction property rather than Close, and only after InitializeComponent has run.
 */
using ArcGIS.Desktop.Framework.Controls;
using FogProModule.Tools.UI.ViewModels;
using System;
using System.Windows;

namespace FogProModule.Tools.UI.Views
{
    public partial class FillBoundariesWithAreasView : ProWindow
    {
        public FillBoundariesWithAreasView(FillBoundariesWithAreasViewModel viewModel)
        {
            this.DataContext = viewModel;

            // Initialize UI elements
            InitializeComponent();

            // Bind Close logic
            viewModel.CloseAction = new Action(this.Close);
        }
    }
}
