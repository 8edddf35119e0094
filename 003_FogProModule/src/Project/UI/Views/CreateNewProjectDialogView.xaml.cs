/*
 * Binds the CreateNewProjectDialogViewModel as DataContext, lets it close the window through
 * CloseAction, and sets the title from a resource string.
 */
using System;
using System.Windows;
using ArcGIS.Desktop.Framework.Controls;
using FogProModule.Project.UI.ViewModels;
using FogProModule.Properties;

namespace FogProModule.Project.UI.Views;

internal partial class CreateNewProjectDialogView
{
	internal CreateNewProjectDialogView(CreateNewProjectDialogViewModel viewModel)
	{
		this.InitializeComponent();
		this._viewModel = viewModel;
		this._viewModel.CloseAction = new Action(base.Close);
		base.DataContext = this._viewModel;
		base.Title = Properties.Resources.NeuesProjektErstellen;
	}

	private readonly CreateNewProjectDialogViewModel _viewModel;
}
