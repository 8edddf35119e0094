/*
 * Window for the 2D Bodenklassen operation; its constructor is internal, so only this assembly can
 * create it, and it wires the view model as DataContext and hands it the window's Close method.
 */
using ArcGIS.Desktop.Framework.Controls;
using FogProModule.Tools.UI.ViewModels;
using Evdania.Gui.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace FogProModule.Tools.UI.Views
{
    public partial class Bodenklassen2DVererbenView : ProWindow
    {
        #region Constructors

        internal Bodenklassen2DVererbenView(Bodenklassen2DVererbenViewModel viewModel)
        {
            this.DataContext = viewModel;
            viewModel.Close = new Action(this.Close);
            InitializeComponent();
        }

        #endregion
    }
}
