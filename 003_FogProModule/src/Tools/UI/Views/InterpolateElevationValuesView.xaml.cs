/*
 * Internal window for interpolating elevation values; InitializeComponent runs first, so bindings
 * only resolve once DataContext is set, after which the view model gets the Close method.
 */
using ArcGIS.Desktop.Framework.Controls;
using FogProModule.Tools.UI.ViewModels;
using System;
using System.Windows;

namespace FogProModule.Tools.UI.Views
{
    internal partial class InterpolateElevationValuesView : ProWindow
    {
        #region Constructors

        public InterpolateElevationValuesView(InterpolateElevationValuesToolViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
            viewModel.Close = new Action(this.Close);
        }

        #endregion Constructors
    }
}
