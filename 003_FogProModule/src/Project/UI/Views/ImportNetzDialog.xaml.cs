/*
 * Binds the ImportNetzViewModel as DataContext and passes it the window's Close as CloseAction so
 * the view model can close the dialog.
 */
using System;
using System.Windows;
using ArcGIS.Desktop.Framework.Controls;
using FogProModule.Project.UI.ViewModels;

namespace FogProModule.Project.UI.Views;

internal partial class ImportNetzDialog
{
	internal ImportNetzDialog(ImportNetzViewModel viewModel)
	{
		this.InitializeComponent();
		this._viewModel = viewModel;
		this._viewModel.CloseAction = new Action(base.Close);
		base.DataContext = this._viewModel;
	}

	private readonly ImportNetzViewModel _viewModel;
}
