/*
 * Connects a ZuordnungslinienGenerator to an AssignmentLinesLayerSynchronizer. The generator
 * receives the synchronizer as its IZuordnungslinieLayer, whose Add, Delete and Clear only queue
 * changes. Initialization reads existing rows and registers the generator's matching lines for
 * change tracking. GenerateAll, GenerateForIds and ApplyChanges then flush the queued changes into
 * an ITableOperator.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;

using FogProModule.ProxyInterfaces;
using FogProModule.Synchronization;

using Evdania.Extran.Data.DataObjects;
using Evdania.Gis.Interfaces;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Zuordnungen = Evdania.HE_Editor.Core.Zuordnungslinien;

namespace FogProModule.AssignmentLines {
    internal class FogProAssignmentLinesGenerator : System.IDisposable {

        private readonly Zuordnungen.ZuordnungslinienGenerator _generator;
        private readonly AssignmentLinesLayerSynchronizer _layerSynchronizer;
        private readonly IFeatureClass _assignmentLinesFeatureClass;

        public FogProAssignmentLinesGenerator(ExtranSystem extranSystem, IFeatureClass assignmentLinesFeatureClass, FeatureLayer featureLayer) {
            _layerSynchronizer = new AssignmentLinesLayerSynchronizer(assignmentLinesFeatureClass, featureLayer);
            _generator = new Zuordnungen.ZuordnungslinienGenerator(extranSystem, _layerSynchronizer);
            _assignmentLinesFeatureClass = assignmentLinesFeatureClass;
        }

        public void Initialize() {
            InitializeForFilter(null);
        }
        /// <summary>
        /// A row qualifies if either its Id or its IdEndpunkt is in ids. An empty set returns
        /// early, so no IN clause with an empty list is built.
        /// </summary>
        public void InitializeForIds(HashSet<int> ids) {
            // basically just synchonrices the existing assignment lines to the generator
            if (!ids.Any()) { return; }
            string idsClause = FogProModule.Common.QueryHelper.CreateCommaSeparatedList(ids);

            string startIdClause = "Id IN (" + idsClause + ")";
            string endIdClause = "IdEndpunkt IN (" + idsClause + ")";
            string clause = startIdClause + " OR " + endIdClause;

            var filter = new QueryFilter { WhereClause = clause };
            InitializeForFilter(filter);
        }
        /// <summary>
        /// Initialize passes a null filter, which reaches Search unchanged.
        /// </summary>
        private void InitializeForFilter(QueryFilter filter) {
            using var cursor = _assignmentLinesFeatureClass.Search(filter);
            while (cursor.MoveNext()) {
                int id = System.Convert.ToInt32(cursor.Current["Id"]);
                int endpointId = System.Convert.ToInt32(cursor.Current["IdEndpunkt"]);
                // Only non-null results are registered, so the synchronizer tracks just the lines
                // the generator returns.
                IZuordnungslinie registeredLine = _generator.ResisterExistingLine(id, endpointId);
                if (registeredLine != null) {
                    _layerSynchronizer.RegisterAssignmentLine(registeredLine);
                }
            }

        }
        /// <summary>
        /// Runs on the ArcGIS main thread through QueuedTask. The edit operation is executed only
        /// after every delete and create has been queued into it.
        /// </summary>
        public async Task GenerateAllAsync() {
            await QueuedTask.Run(() => {
                IEditOperation esriEditOperation = ProxyFactoryHolder.Current.Factory.GetEditOperation();
                var tableOperator = new EditOperationOperator(esriEditOperation);
                GenerateAll(tableOperator);
                _ = esriEditOperation.Execute();
            });
        }

        /// <summary>
        /// The generator is cleared before it regenerates everything; ApplyChanges then writes
        /// whatever the synchronizer has queued.
        /// </summary>
        public void GenerateAll(ITableOperator editOperation) {
            _generator.Clear();
            _generator.GenerateAll();
            _layerSynchronizer.ApplyChanges(editOperation);
        }
        public void GenerateForIds(HashSet<int> ids, ITableOperator editOperation) {
            _generator.GenerateForIds(ids);
            _layerSynchronizer.ApplyChanges(editOperation);
        }

        public void ClearChanges() {
            _layerSynchronizer.ClearChanges();
        }
        public void ApplyChanges(ITableOperator editOperation) {
            _layerSynchronizer.ApplyChanges(editOperation);
        }

        /// <summary>
        /// This also disposes the feature class passed to the constructor, so the caller should not
        /// use it afterwards.
        /// </summary>
        public void Dispose() {
            _generator?.Dispose();
            _assignmentLinesFeatureClass?.Dispose();
            _layerSynchronizer?.Dispose();
        }
    }
}
