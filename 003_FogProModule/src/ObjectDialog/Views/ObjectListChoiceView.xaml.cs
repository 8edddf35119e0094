/*
 * Code-behind for the entity choice window: it hands the window's Close to the view model and sets
 * the view model as data context, so its commands can close the window.
 */
using ArcGIS.Desktop.Framework.Controls;
using FogProModule.ObjectDialog.ViewModels;
using FogProModule.Project;
using Evdania.Business.Framework;
using System.Windows;
using System.Windows.Controls;

namespace FogProModule.ObjectDialog.Views
{
    internal partial class ObjectListChoiceView : ProWindow
    {
        private ObjectListChoiceViewModel _viewModel;
        
        public ObjectListChoiceView(ObjectListChoiceViewModel viewModel)
        {
            InitializeComponent();
            viewModel.CloseAction = base.Close;
            _viewModel = viewModel;
            DataContext = viewModel;
        }
    }
}
