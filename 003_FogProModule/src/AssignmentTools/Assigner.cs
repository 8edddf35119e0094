/*
 * Base for tools that assign model objects to one another. It keeps the project, its Esri
 * geodatabase and the selection and overwrite flags from the constructor. On request it also opens
 * a file geodatabase scratch workspace for subclasses.
 */
using System;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using FogProModule.Common.ScratchWorkspace;
using FogProModule.Project;

namespace FogProModule.AssignmentTools
{
    internal abstract class Assigner
    {
        protected string _scratchWorkspacePath;
        protected Geodatabase _scratchWorkspace;
        protected readonly FogProProject _project;
        protected readonly bool _useSelection;
        protected readonly bool _overwriteExisting;

        protected readonly Geodatabase _geodatabase;

        protected Assigner(FogProProject project, bool useSelection, bool overwriteExisting)
        {
            _project = project;
            _geodatabase = project.EsriGeodatabase;
            _useSelection = useSelection;
            _overwriteExisting = overwriteExisting;
        }

        /// <summary>
        /// Both scratch fields stay null until this completes, so it must run before they are used.
        /// The Geodatabase is opened inside QueuedTask.Run, the thread ArcGIS Core data access
        /// requires.
        /// </summary>
        protected async Task InitScratchWorkspace()
        {
            _scratchWorkspacePath = await ScratchWorkspaceManager.GetScratchGDBPathAsync();
            await QueuedTask.Run(() => { _scratchWorkspace = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(_scratchWorkspacePath))); });
        }
    }
}
