/*
 * Window for passing on catchment-area assignments; DataContext and the Close callback are set on
 * the view model before InitializeComponent, so bindings resolve against the view model as the
 * XAML loads.
 */
using ArcGIS.Desktop.Framework.Controls;
using FogProModule.Tools.UI.ViewModels;
using System;
using System.Windows;

namespace FogProModule.Tools.UI.Views
{
    public partial class EinzugsflaechenZuordnungVererbenView : ProWindow
    {
        public EinzugsflaechenZuordnungVererbenView(EinzugsflaechenZuordnungVererbenViewModel viewModel)
        {
            this.DataContext = viewModel;

            // Bind Close logic
            viewModel.Close = new Action(this.Close);

            // Initialize the View
            InitializeComponent();
        }
    }
}
