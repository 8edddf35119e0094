/*
 * Window for the Befestigungsgrad update: the constructor sets the view model as DataContext and
 * gives it the window's Close method so the view model can close the window.
 */
using ArcGIS.Desktop.Framework.Controls;
using FogProModule.Tools.UI.ViewModels;
using System;
using System.Windows;

namespace FogProModule.Tools.UI.Views
{
    public partial class BefestigungsgradAktualisierenView : ProWindow
    {
        public BefestigungsgradAktualisierenView(BefestigungsgradAktualisierenViewModel viewModel)
        {
            this.DataContext = viewModel;
            viewModel.Close = new Action(this.Close);
            InitializeComponent();
        }
    }
}
