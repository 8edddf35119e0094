/*
 * Links drainage source objects to a network target through a dock pane and map tools. Each source
 * type maps to a source feature class, a target class and one reference property. Selected source
 * IDs come from the map. A target is found by intersecting the user's geometry with the target
 * table, and if several match, the user picks one in a dialog. Each source's reference is then set
 * or cleared on the entities held by the project's ExtranSystem, and these writes are bracketed by
 * BeforeExtranOperation and AfterExtranOperation. The pane's current source type and action drive
 * every step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using FogProModule.Common.ProgressBars;
using FogProModule.ManualAssignment.UI.ViewModels;
using FogProModule.ObjectDialog.ViewModels;
using FogProModule.ObjectDialog.Views;
using FogProModule.Project;
using FogProModule.Project.ObjectDialog;
using FogProModule.Properties;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.ManualAssignment
{
    internal class ManualAssigner
    {
        /// <summary>
        /// The ID the DockPaneManager lookup in Show and Hide uses; a pane registered under another
        /// ID would not be found, and both methods would return without effect.
        /// </summary>
        private const string _dockPaneID = "FogProModule_ManualAssignmentViewModel";
        private readonly FogProProject _project;

        /// <summary>
        /// Null until Show or Hide finds the pane, and looked up again on each of those calls.
        /// </summary>
        private ManualAssignmentViewModel? _pane;

        /// <summary>
        /// Falls back to Einzugsflaeche when no pane was found, so the class-name switches still
        /// receive a defined type.
        /// </summary>
        private ESourceType SelectedSourceType =>
            _pane?.SelectedSourceType ?? ESourceType.Einzugsflaeche;

        /// <summary>
        /// Falls back to AddOrChangeAssignment without a pane; read here only to choose the
        /// operation text.
        /// </summary>
        private EActionType SelectedActionType =>
            _pane?.SelectedActionType ?? EActionType.AddOrChangeAssignment;

        public ManualAssigner(FogProProject project)
        {
            _project = project;
        }

        /// <summary>
        /// False when no pane is set, because null compared with DeleteAssignment is not equal.
        /// </summary>
        public bool IsDeleting => _pane?.SelectedActionType == EActionType.DeleteAssignment;

        public void Show()
        {
            _pane = FrameworkApplication.DockPaneManager.Find(_dockPaneID) as ManualAssignmentViewModel;
            if (_pane is null)
                return;

            // The pane gets the same project this class reads from and writes to before it is
            // activated.
            _pane.FogProProject = _project;
            _pane.Activate();
        }

        public void Hide()
        {
            // Looks the pane up again, so Hide also works when Show was never called.
            _pane = FrameworkApplication.DockPaneManager.Find(_dockPaneID) as ManualAssignmentViewModel;
            if (_pane is null)
                return;

            _pane.Hide();
        }

        public async Task SelectSourcesAsync(Geometry geometry, SelectionCombinationMethod combinationMethod)
        {
            // In reassign mode the geometry picks a target, and every source already pointing at
            // it is selected; in any other mode the geometry selects the sources it intersects.
            if (_pane.SelectedActionType == EActionType.ReassignAllAssignedToTarget)
                await SelectSourcesViaTargetAsync(geometry, combinationMethod);
            else
                await SelectSourcesDirectlyAsync(geometry, combinationMethod);
        }

        private async Task SelectSourcesDirectlyAsync(
            Geometry geometry,
            SelectionCombinationMethod combinationMethod)
        {
            string sourceClassName = GetSourceClassName(SelectedSourceType);

            var filter = new SpatialQueryFilter
            {
                FilterGeometry = geometry,
                SpatialRelationship = SpatialRelationship.Intersects
            };

            // The combination method decides whether the hits replace, extend or reduce the
            // current selection of the source class.
            await _project.FogProMap.SelectFeaturesAsync(sourceClassName, filter, combinationMethod);
        }

        private async Task SelectSourcesViaTargetAsync(
            Geometry geometry,
            SelectionCombinationMethod combinationMethod)
        {
            // Read once, so the target search and the source class use the same type even if the
            // pane changes during the await.
            ESourceType sourceType = SelectedSourceType;

            var targetId = await FindTargetId(geometry, sourceType);
            if (targetId == -1)
                return; // Cancelled or no target found

            string sourceClassName = GetSourceClassName(sourceType);

            // A pure attribute query: it selects every source whose reference column holds
            // targetId, wherever the source lies.
            var filter = new QueryFilter
            {
                WhereClause = GetSourceWhereClause(sourceType, targetId) ?? ""
            };
            await _project.FogProMap.SelectFeaturesAsync(sourceClassName, filter, combinationMethod);
        }

        private string GetSourceWhereClause(ESourceType sourceType, int targetId)
        {
            // Column names come from nameof, so each column must be named like its property; e.g.
            // Strassenablauf with targetId 17 gives "AnschlussschachtRef = 17".
            return sourceType switch
            {
                ESourceType.Einzugsflaeche => $"{nameof(GipsEinzugsflaecheDO.HaltungRef)} = {targetId}",
                ESourceType.Einzelflaeche => $"{nameof(FlaecheDO.HaltungRef)} = {targetId}",
                ESourceType.Aussengebiet => $"{nameof(AussengebietDO.SchachtRef)} = {targetId}",
                ESourceType.Regenwasserbehandlung => $"{nameof(RegenwasserbehandlungDO.HaltungRef)} = {targetId}",
                ESourceType.Einzeleinleiter => $"{nameof(EinzeleinleiterDO.RohrRef)} = {targetId}",
                ESourceType.Strassenablauf => $"{nameof(StrassenablaufDO.AnschlussschachtRef)} = {targetId}",
                _ => throw new NotImplementedException($"Where clause for source type {sourceType} is not defined."),
            };
        }

        /// <summary>
        /// Limits which targets can be picked: pipes with Transporthaltung = 0 for area and
        /// treatment sources, manholes with Kopplung2D other than 0 for street inlets. Null means
        /// no attribute filter, so any intersecting target counts (the manholes of external areas).
        /// </summary>
        private string? GetTargetWhereClause(ESourceType sourceType)
        {
            switch (sourceType)
            {
                case ESourceType.Einzugsflaeche:
                case ESourceType.Einzelflaeche:
                case ESourceType.Regenwasserbehandlung:
                    return $"{nameof(RohrDO.Transporthaltung)} = 0";
                case ESourceType.Strassenablauf:
                    return $"{nameof(KnotenDO.Kopplung2D)} <> 0";
                default:
                    return null;
            }
        }

        public async Task<bool> FindTargetAndAssignAsync(Geometry geometry)
        {
            // Returns false when no target matches or the choice dialog is cancelled, and true
            // once assignment ran, even if no source was selected and nothing changed.
            ESourceType sourceType = SelectedSourceType;

            var id = await FindTargetId(geometry, sourceType);
            if (id == -1)
                return false;

            await AssignSourcesToTargetAsync(id, sourceType);

            return true;
        }

        public async Task DeleteAssignmentsAsync()
        {
            ESourceType sourceType = SelectedSourceType;

            string sourceClass = GetSourceClassName(sourceType);

            var selectionClasses = new List<string> { sourceClass };
            HashSet<int> selectedSourceIds = await _project.FogProMap.GetSelectedIds(selectionClasses);

            // With nothing selected it returns before BeforeExtranOperation, so no operation is
            // opened or labelled.
            if (selectedSourceIds is null || selectedSourceIds.Count == 0)
                return;

            await _project.BeforeExtranOperation();

            await DeleteAssignmentsAsync(selectedSourceIds, sourceType);

            // The resource text labels the operation; DummyProgressor is passed where a progressor
            // is required.
            await _project.AfterExtranOperation(
                    FogProModule.Properties.Resources.ZuordnungLoeschen,
                    new DummyProgressor());
        }

        public async Task ClearSelectionAsync()
        {
            ESourceType sourceType = SelectedSourceType;
            string sourceClass = GetSourceClassName(sourceType);
            // Only the current source type's class is cleared; selections in other layers stay.
            await _project.FogProMap.ClearSelection(sourceClass);
        }

        private string GetSourceClassName(ESourceType sourceType)
        {
            return sourceType switch
            {
                ESourceType.Einzugsflaeche => nameof(GipsEinzugsflaecheDO),
                ESourceType.Einzelflaeche => nameof(FlaecheDO),
                ESourceType.Aussengebiet => nameof(AussengebietDO),
                ESourceType.Regenwasserbehandlung => nameof(RegenwasserbehandlungDO),
                ESourceType.Einzeleinleiter => nameof(EinzeleinleiterDO),
                ESourceType.Strassenablauf => nameof(StrassenablaufDO),
                _ => throw new NotImplementedException($"Class name for source type {sourceType} is not defined."),
            };
        }

        private string GetTargetClassName(ESourceType sourceType)
        {
            // Four source types target RohrDO; Aussengebiet and Strassenablauf target SchachtDO.
            return sourceType switch
            {
                ESourceType.Einzugsflaeche => nameof(RohrDO),
                ESourceType.Einzelflaeche => nameof(RohrDO),
                ESourceType.Aussengebiet => nameof(SchachtDO),
                ESourceType.Regenwasserbehandlung => nameof(RohrDO),
                ESourceType.Einzeleinleiter => nameof(RohrDO),
                ESourceType.Strassenablauf => nameof(SchachtDO),
                _ => throw new NotImplementedException($"Class name for target type {sourceType} is not defined."),
            };
        }

        private async Task<int> FindTargetId(Geometry geometry, ESourceType sourceType)
        {
            string targetTableFullName = GetTargetClassName(sourceType);
            // E.g. "RohrDO" becomes "Rohr" and "SchachtDO" becomes "Schacht".
            string targetTableName = targetTableFullName[..^2]; // Remove the suffix "DO", the tables in the geodatabase are named without it

            var filter = new SpatialQueryFilter
            {
                FilterGeometry = geometry,
                SpatialRelationship = SpatialRelationship.Intersects
            };
            // The spatial test always applies; an attribute filter is added only for source types
            // that have a restriction.
            if (GetTargetWhereClause(sourceType) is string whereClause)
                filter.WhereClause = whereClause;

            // A set, so a target returned more than once counts once; with exactly one ID, no
            // dialog is shown.
            HashSet<int> targetIds = new ();
            // Geodatabase access runs inside QueuedTask.Run, ArcGIS Pro's worker thread; the IDs
            // are collected into the set for use after the await.
            await QueuedTask.Run(() =>
            {
                using var targetTable = _project.Geodatabase.OpenDataset(targetTableName);
                // false requests a non-recycling cursor, so each Current row is a separate object,
                // disposed at the end of each iteration.
                using var rowCursor = targetTable.Search(filter, false);
                while (rowCursor.MoveNext())
                {
                    using var row = rowCursor.Current;
                    // Every target table needs an "ID" field convertible to int; Convert.ToInt32
                    // throws on values it cannot convert.
                    int id = Convert.ToInt32(row["ID"]);
                    targetIds.Add(id);
                }
            });

            if (!targetIds.Any())
                return -1; // No target found

            if (targetIds.Count == 1)
                return targetIds.First();

            // With two or more hits, the user chooses in a modal dialog, which may also return -1.
            return GetSingleEntityIdFromUserChoice(targetIds.ToList());
        }

        private async Task AssignSourcesToTargetAsync(int targetId, ESourceType sourceType)
        {
            string sourceClass = GetSourceClassName(sourceType);

            var selectionClasses = new List<string> { sourceClass };
            HashSet<int> selectedSourceIds = await _project.FogProMap.GetSelectedIds(selectionClasses);

            // Returns silently when no source of the current type is selected, before any
            // operation begins.
            if (selectedSourceIds is null || selectedSourceIds.Count == 0)
                return;

            // Disposed when the method returns, so it spans BeforeExtranOperation, the assignment
            // and AfterExtranOperation.
            using var suspender = new FogProCustomActionSuspend();

            await _project.BeforeExtranOperation();

            AssignSourcesToTarget(targetId, selectedSourceIds, sourceType);

            // E.g. in ReassignAllAssignedToTarget mode the operation is labelled
            // ZuordnungUmhaengen; in every other mode it is labelled ZuordnungAendern.
            string operationText = SelectedActionType == EActionType.ReassignAllAssignedToTarget ?
                Resources.ZuordnungUmhaengen : Resources.ZuordnungAendern;
            await _project.AfterExtranOperation(operationText, new DummyProgressor());
        }

        private void AssignSourcesToTarget(int targetId, HashSet<int> sourceIds, ESourceType sourceType)
        {
            // A target ID unknown to ExtranSystem ends the method without changes; unknown source
            // IDs are skipped one by one.
            var targetEntity = _project.ExtranSystem.GetById(targetId);
            if (targetEntity is null)
                return;

            foreach (int sourceId in sourceIds)
            {
                var sourceEntity = _project.ExtranSystem.GetById(sourceId);
                if (sourceEntity is not null)
                {
                    Assign(sourceEntity, targetEntity, sourceType);
                }
            }
        }

        private void Assign(
            Evdania.Business.Framework.BusinessEntity source,
            Evdania.Business.Framework.BusinessEntity target,
            ESourceType sourceType)
        {
            // The casts assume the entities match sourceType, and a mismatched entity throws
            // InvalidCastException; an unlisted type falls to default and changes nothing.
            switch (sourceType)
            {
                case ESourceType.Einzugsflaeche:
                    {
                        var einzugsflaeche = (GipsEinzugsflaecheDO)source;
                        var rohr = (RohrDO)target;
                        einzugsflaeche.HaltungRef = rohr;
                        break;
                    }
                case ESourceType.Einzelflaeche:
                    {
                        var flaeche = (FlaecheDO)source;
                        var rohr = (RohrDO)target;
                        flaeche.HaltungRef = rohr;
                        break;
                    }
                case ESourceType.Aussengebiet:
                    {
                        var aussengebiet = (AussengebietDO)source;
                        var schacht = (KnotenDO)target;
                        aussengebiet.SchachtRef = schacht;
                        break;
                    }
                case ESourceType.Regenwasserbehandlung:
                    {
                        var regenwasserbehandlung = (RegenwasserbehandlungDO)source;
                        var rohr = (RohrDO)target;
                        regenwasserbehandlung.HaltungRef = rohr;
                        break;
                    }
                case ESourceType.Einzeleinleiter:
                    {
                        var einzeleinleiter = (EinzeleinleiterDO)source;
                        var rohr = (RohrDO)target;
                        einzeleinleiter.RohrRef = rohr;
                        break;
                    }
                case ESourceType.Strassenablauf:
                    {
                        var strassenablauf = (StrassenablaufDO)source;
                        var anschlussschacht = (KnotenDO)target;
                        strassenablauf.AnschlussschachtRef = anschlussschacht;
                        break;
                    }
                default:
                    break;
            }
        }

        private async Task DeleteAssignmentsAsync(HashSet<int> sourceIds, ESourceType sourceType)
        {
            // The clearing loop runs on the QueuedTask worker, and IDs with no entity are skipped.
            await QueuedTask.Run(() =>
            {
                foreach (int sourceId in sourceIds)
                {
                    var sourceEntity = _project.ExtranSystem.GetById(sourceId);
                    if (sourceEntity is not null)
                    {
                        DeleteAssignment(sourceEntity, sourceType);
                    }
                }
            });
        }

        private void DeleteAssignment(
            Evdania.Business.Framework.BusinessEntity source,
            ESourceType sourceType)
        {
            // Reuses Assign with a null target: casting null to a reference type succeeds, so the
            // matching reference property is set to null.
            Assign(source, target: null!, sourceType);
        }

        private int GetSingleEntityIdFromUserChoice(List<int> ids)
        {
            // IDs that GetById cannot resolve are dropped, so the dialog may list fewer entries
            // than targets found.
            var entities = ids
                .Select(id => _project.ExtranSystem.GetById(id))
                .Where(e => e is not null)
                .ToList();

            var viewModel = new ObjectListChoiceViewModel(_project.FogProMap, entities);
            var view = new ObjectListChoiceView(viewModel)
            {
                Owner = System.Windows.Application.Current.MainWindow
            };
            // ShowDialog blocks until the dialog closes; with the main window as owner, the dialog
            // stays in front of ArcGIS Pro.
            view.ShowDialog();

            // DialogResult is bool?, so both false and null count as cancel.
            if (viewModel.DialogResult != true)
                return -1; // Cancelled

            // The chosen entity's Id becomes the target ID.
            return viewModel.SelectedItem!.Id;
        }
    }
}
