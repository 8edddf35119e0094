/*
 * Base for assignment tools that link each source feature to a target feature by spatial join and
 * hand every pair to the subclass. ExecuteAsync first prepares a scratch workspace. It then runs
 * InternalExecute on the queued task, which filters source and target into scratch copies, joins
 * them and reads the joined Ids into _assignmentDictionary. After that, inside a
 * FogProCustomActionSuspend, it brackets the per-pair Assign calls with the project's
 * BeforeExtranOperation and AfterExtranOperation. Subclasses supply the dataset names, filter
 * clauses, the field whose emptiness marks an unassigned feature, the match option and the Assign
 * action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;

using FogProModule.Common;
using FogProModule.Common.GeoprocessingMethods;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.ScratchWorkspace;
using FogProModule.Project;
using FogProModule.Project.ObjectDialog;
using FogProModule.Proxies;

namespace FogProModule.AssignmentTools {
    internal abstract class SpatialJoinAssigner  : Assigner {
        protected SpatialJoinAssigner(FogProProject project, bool useSelection, bool overwriteExisting)
            : base(project, useSelection, overwriteExisting) {
        }
        protected abstract string SourceClassName { get; }
        protected abstract string SourceFeatureClassName { get;}
        protected abstract string TargetFeatureClassName { get; }
        protected abstract string SourceWhereClause { get; }
        protected abstract string TargetWhereClause { get; }
        protected abstract string AssignmentFieldName { get; }
        protected abstract string OperationName { get; }
        protected abstract SpatialJoinMatchOptionType JoinMatchType { get; }
        protected abstract void Assign(int from, int to);
        private Dictionary<int, int> _assignmentDictionary = new Dictionary<int, int>();


        public async Task ExecuteAsync() {
            using var mainProgressor = new RootProgressor(OperationName, false);
            // Weights 4, 1 and 1 give the join work two thirds of the bar and one sixth each to
            // assigning and to the after-operation step. The children are taken in that order.
            mainProgressor.PrepareWeightedTaskSharing(4, 1, 1);
            IFogProProgressor fogProgressor = mainProgressor.GetNextChild();

            await InitScratchWorkspace();

            // QueuedTaskProxy.Run<Task> yields a task whose result is InternalExecute's task. The
            // first await gets that task, and the second waits for the join to finish before
            // assigning starts.
            await await QueuedTaskProxy.Run<Task>(async () => await InternalExecute(fogProgressor), fogProgressor);

            using (var suspender = new FogProCustomActionSuspend()) {
                await _project.BeforeExtranOperation();
                IFogProProgressor assignProgessor = mainProgressor.GetNextChild();
                Assign(_assignmentDictionary, assignProgessor);
                await _project.AfterExtranOperation(OperationName, mainProgressor.GetNextChild());
            }
        }
        private async Task InternalExecute(IFogProProgressor p) {
            // One child is used per step below: source filter, optional target filter, join and
            // dictionary. With TargetWhereClause null that makes 3.
            p.PrepareSimpleTaskSharing(TargetWhereClause == null ? 3 : 4);
            using var completeSourceFeatureClass = _geodatabase.OpenDataset<FeatureClass>(SourceFeatureClassName);
            // Any empty input returns early, and no new assignment dictionary is built.
            if (completeSourceFeatureClass.GetCount() == 0) {
                return;
            }
            using var sourceFeatureClass = await GetFilteredSourceFeatureClassAsync(completeSourceFeatureClass, p.GetNextChild());
            if (sourceFeatureClass.GetCount() == 0) {
                return;
            }
            var completeTargetFeatureClass = _geodatabase.OpenDataset<FeatureClass>(TargetFeatureClassName);
            if (completeTargetFeatureClass.GetCount() == 0) {
                return;
            }
            FeatureClass targetFeatureClass =
                TargetWhereClause == null
                ? completeTargetFeatureClass
                : await GetFilteredTargetFeatureClassAsync(completeTargetFeatureClass, p.GetNextChild());
            // Disposes whichever target class is in use, either the full one or its filtered copy.
            using var tf = targetFeatureClass;
            if (targetFeatureClass.GetCount() == 0) {
                return;
            }
            var joinFeatureClass = await GetJoinFeatureClassAsnc(sourceFeatureClass, targetFeatureClass, p.GetNextChild());
            _assignmentDictionary = GetAssignmentDictionary(joinFeatureClass, p.GetNextChild());
        }
        /// <summary>
        /// Takes one progress step per pair before calling the subclass's Assign.
        /// </summary>
        private void Assign(Dictionary<int, int> assignmentDictionary, IFogProProgressor p) {
            foreach (KeyValuePair<int, int> idpair in assignmentDictionary) {
                p.Step();
                Assign(idpair.Key, idpair.Value);
            }
        }
        /// <summary>
        /// Combines SourceWhereClause, the selected object ids and, unless overwriting, a test for
        /// unassigned features, joined with AND. Example: with no SourceWhereClause, no selection,
        /// overwrite off and field F, the clause is (F is null OR F = ''). With no clause at all,
        /// the full class is returned and nothing is exported.
        /// </summary>
        private async Task<FeatureClass> GetFilteredSourceFeatureClassAsync(FeatureClass completeSourceFeatureClass, IFogProProgressor p) {
            string whereClauseForExport = SourceWhereClause;
            if (_useSelection) {
                IReadOnlyList<long> ids = ProjectRepository.Instance.CurrentProject.FogProMap.GetFeatureLayerByClassName(SourceClassName).GetSelection().GetObjectIDs();
                if (!ids.Any()) {
                    // An empty selection throws instead of exporting the whole class.
                    throw new Exception("Empty selection not allowed");
                }
                string oidClause = QueryHelper.CreateOidInListQuery(completeSourceFeatureClass, ids);
                whereClauseForExport = whereClauseForExport == null ? oidClause : whereClauseForExport + " AND " + oidClause;
            }
            if (!_overwriteExisting) {
                string overwriteClause = $"({AssignmentFieldName} is null OR {AssignmentFieldName} = '')";
                whereClauseForExport = whereClauseForExport == null ? overwriteClause : whereClauseForExport + " AND " + overwriteClause;
            }
            if (whereClauseForExport == null) {
                return completeSourceFeatureClass;
            }
            string name = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace);
            return await ConversionToGeodatabase.ExportFeatures(completeSourceFeatureClass, _scratchWorkspace, name, whereClauseForExport, p);
        }
        private async Task<FeatureClass> GetFilteredTargetFeatureClassAsync(FeatureClass completeTargetFeatureClass, IFogProProgressor p) {
            string name = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace);
            return await ConversionToGeodatabase.ExportFeatures(completeTargetFeatureClass, _scratchWorkspace, name, TargetWhereClause, p);
        }
        private async Task<FeatureClass> GetJoinFeatureClassAsnc(FeatureClass sourceFeatureClass, FeatureClass targetFatureClass, IFogProProgressor p) {
            string name = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace);
            return await AnalysisOverlay.GetSpatialJoinAsync(sourceFeatureClass, targetFatureClass, _scratchWorkspace, name,
                JoinOperationType.OneToOne, false, JoinMatchType, p);
        }
        /// <summary>
        /// Reads the source Id and the target Id from each join row; the target's Id appears as
        /// Id_1 because both inputs carry an Id field. Rows with either value null are skipped, and
        /// a repeated source Id throws in Dictionary.Add.
        /// </summary>
        private Dictionary<int, int> GetAssignmentDictionary(FeatureClass joinFeatureClass, IFogProProgressor p) {
            var assignmentDictionary = new Dictionary<int, int>();
            p.PrepareOwnTask(joinFeatureClass.GetCount());
            // This is a recycling cursor, so the row object is reused and its values are read
            // before the next MoveNext.
            using var cursor = joinFeatureClass.Search(null, true);
            while (cursor.MoveNext()) {
                p.Step();
                object rawId = cursor.Current["Id"];
                object rawTargetId = cursor.Current["Id_1"];
                if (rawId != null && rawTargetId != null) {
                    int id = System.Convert.ToInt32(rawId);
                    int targetId = System.Convert.ToInt32(rawTargetId);
                    assignmentDictionary.Add(id, targetId);
                }
            }
            return assignmentDictionary;
        }
    }
}
