/*
 * Dock pane view model that holds the pane's chosen source type and action. SetProperty raises
 * change notifications for each, and ManualAssigner reads both values from this pane.
 * ManualAssigner.Show sets FogProProject.
 */
using ArcGIS.Desktop.Framework.Contracts;
using FogProModule.Project;

namespace FogProModule.ManualAssignment.UI.ViewModels
{
    internal class ManualAssignmentViewModel : DockPane
    {
        private ESourceType _selectedSourceType;
        private EActionType _selectedActionType;

        internal FogProProject FogProProject { get; set; }

        public ESourceType SelectedSourceType
        {
            get { return _selectedSourceType; }
            set { SetProperty(ref _selectedSourceType, value, nameof(SelectedSourceType)); }
        }

        public EActionType SelectedActionType
        {
            get { return _selectedActionType; }
            set { SetProperty(ref _selectedActionType, value, nameof(SelectedActionType)); }
        }
    }
}
