/*
 * Binds the given AssignmentViewModel as DataContext and passes it the window's Close as
 * CloseAction, so the view model can close the dialog.
 */
using FogProModule.AssignmentTools.UI.ViewModels;
using System.Windows.Controls;

namespace FogProModule.Project.UI.Views;

public partial class AssignmentView
{
	public AssignmentView(AssignmentViewModel viewModel)
	{
		this.InitializeComponent();
		_viewModel = viewModel;
		DataContext = _viewModel;
		viewModel.CloseAction = Close;
	}

	private AssignmentViewModel _viewModel;
}
