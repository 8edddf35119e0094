/*
 * Window for creating areas; it makes the view model its DataContext and lets that view model
 * close the window through the Close action assigned here.
 */
using ArcGIS.Desktop.Framework.Controls;
using FogProModule.Tools.UI.ViewModels;
using System;
using System.Windows;

namespace FogProModule.Tools.UI.Views
{
    public partial class FlaechenErzeugenView : ProWindow
    {
        public FlaechenErzeugenView(FlaechenErzeugenViewModel viewModel)
        {
            this.DataContext = viewModel;

            // Bind Close logic
            viewModel.Close = new Action(this.Close);
            
            // Initialize the View
            InitializeComponent();
        }
    }
}
