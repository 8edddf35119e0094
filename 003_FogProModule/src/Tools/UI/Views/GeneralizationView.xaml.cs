/*
 * Internal window for generalization that binds to a GeneralizationModel and gives it the window's
 * Close method, so commands in the model can end the dialog.
 */
using ArcGIS.Desktop.Framework.Controls;
using FogProModule.Tools.UI.ViewModels;
using System;
using System.Windows;

namespace FogProModule.Tools.UI.Views
{
    internal partial class GeneralizationView : ProWindow
    {
        public GeneralizationView(GeneralizationModel viewModel)
        {
            this.DataContext = viewModel;

            // Bind Close logic
            viewModel.Close = new Action(this.Close);
            
            // Initialize the View
            InitializeComponent();            
        }
    }
}
