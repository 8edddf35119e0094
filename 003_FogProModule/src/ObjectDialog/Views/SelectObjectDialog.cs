/*
 * Code-behind for the object selection window: it binds its view model, fills the type combo box
 * from Types once and lets the view model close the window.
 */
using FogProModule.ObjectDialog.ViewModels;
using Evdania.Business.Framework;
using System.Windows;
using System.Windows.Controls;

namespace FogProModule.ObjectDialog.Views
{
    public partial class SelectObjectDialog : Window
    {
        private readonly SelectObjectDialogViewModel _viewModel;

        public SelectObjectDialog(SelectObjectDialogViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = _viewModel;
            cmbObjectType.ItemsSource = _viewModel.Types;
            viewModel.CloseAction = base.Close;
        }
    }
}
