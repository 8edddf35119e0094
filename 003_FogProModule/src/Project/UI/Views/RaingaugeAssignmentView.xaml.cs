/*
 * Binds the RaingaugeAssignmentViewModel as DataContext and passes it Close as CloseAction.
 * RaingaugeAssigner reads the view model's DialogResult and options once ShowDialog returns.
 */
using FogProModule.AssignmentTools.UI.ViewModels;
using System.Windows.Controls;

namespace FogProModule.Project.UI.Views;

internal partial class RaingaugeAssignmentView
{
	private RaingaugeAssignmentViewModel _viewModel;

	public RaingaugeAssignmentView(RaingaugeAssignmentViewModel viewModel)
	{
		this.InitializeComponent();
		_viewModel = viewModel;
		DataContext = _viewModel;
		viewModel.CloseAction = Close;
	}
}
