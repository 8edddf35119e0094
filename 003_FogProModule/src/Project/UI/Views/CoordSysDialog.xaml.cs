/*
 * Dialog for choosing a spatial reference. The view model starts from the reference passed in, and
 * each selection change in the coordinate systems control is copied into it. The SpatialReference
 * property reads the choice back after the confirm button sets DialogResult to true.
 */
using System.Windows;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Mapping.Controls;
using FogProModule.Project.UI.ViewModels;

namespace FogProModule.Project.UI.Views;

public partial class CoordSysDialog
{
	public CoordSysDialog(SpatialReference spatialReference)
	{
		this.InitializeComponent();
		this._vm = new CoordSysViewModel(spatialReference);
		base.DataContext = this._vm;
		this.CoordinateSystemsControl.SelectedSpatialReferenceChanged += delegate(object s, SpatialReferenceChangedEventArgs args)
		{
			this._vm.SelectedSpatialReference = args.SpatialReference;
		};
	}

	public SpatialReference SpatialReference
	{
		get
		{
			return this._vm.SelectedSpatialReference;
		}
	}

	private void Close_OnClick(object sender, RoutedEventArgs e)
	{
		base.DialogResult = new bool?(true);
		base.Close();
	}

	private readonly CoordSysViewModel _vm;
}
