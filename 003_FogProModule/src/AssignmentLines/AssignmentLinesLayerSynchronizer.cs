/*
 * Queues inserts and deletes of assignment lines (IZuordnungslinie) and writes them to one feature
 * class through an ITableOperator. Add, Delete, Clear and the PropertyChanged handler of
 * registered lines only fill two pending sets. ApplyChanges then deletes the rows of every pending
 * Id, creates rows for the pending lines, and empties both sets. A line whose properties change is
 * therefore rewritten as a delete of all rows with its Id, followed by fresh inserts. Registering
 * a line subscribes to its PropertyChanged, and Dispose unsubscribes the lines held in the Id
 * dictionary.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;

using FogProModule.Common;
using FogProModule.Common.GeometryUtils;
using FogProModule.ProxyInterfaces;
using FogProModule.Synchronization;

using Evdania.Gis.Interfaces;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace FogProModule.AssignmentLines {
    internal class AssignmentLinesLayerSynchronizer : IZuordnungslinieLayer, IDisposable {
        private readonly IFeatureClass _featureClass;
        private readonly FeatureLayer _layer;
        private readonly INetTopologyGeometryConverter _geometryConverter = new NetTopoGeometryConverter2();
        /// <summary>
        /// Pending inserts are keyed by Id plus IdEndpunkt. Queuing a second line object with the
        /// same pair keeps the first one queued, because HashSet.Add leaves an existing equal
        /// element in place.
        /// </summary>
        private HashSet<IZuordnungslinie> _assignmentLinesToAdd = new(new ZuordnungslinieEqualityComparer());


        /// <summary>
        /// Pending deletes hold Ids only, so one Id removes every row that carries it, whatever its
        /// IdEndpunkt.
        /// </summary>
        private HashSet<int> _assignmentLinesToDelete = new();
        private readonly string _shapeFieldName;
        private readonly SpatialReference _spatialReference;

        /// <summary>
        /// Keeps the last line registered for each Id, and Dispose unsubscribes from these lines.
        /// Several lines can share an Id, but only the latest one stays in this dictionary.
        /// </summary>
        private readonly Dictionary<int, IZuordnungslinie> _assignmentLineById = new();

        /// <summary>
        /// Every registered line, keyed by Id and IdEndpunkt, so lines sharing an Id can be found.
        /// </summary>
        private readonly HashSet<IZuordnungslinie> _registeredLines = new(new ZuordnungslinieEqualityComparer());

        public AssignmentLinesLayerSynchronizer(IFeatureClass featureClass, FeatureLayer layer) {
            _featureClass = featureClass;
            _layer = layer;
            using IFeatureClassDefinition fcDefintion = (IFeatureClassDefinition)_featureClass.GetDefinition();
            _shapeFieldName = fcDefintion.GetShapeField();
            _spatialReference = fcDefintion.GetSpatialReference();
        }

        public void ApplyScheme() {
        }

        public void ApplyFilter(GetVisibleFunc func) {
        }

        /// <summary>
        /// Queues every Id present in the feature class at this moment. Nothing is removed until
        /// ApplyChanges runs.
        /// </summary>
        public void Clear() {
            // Delete all features
            _assignmentLinesToDelete.UnionWith(GetCurrentIds());
        }
        public void Delete(List<int> liste) {
            _assignmentLinesToDelete.UnionWith(liste);
        }

        public void Add(IZuordnungslinie zl) {
            _assignmentLinesToAdd.Add(zl);
        }

        public void Refresh() {
        }

        public bool IgnoreApplyScheme { get; set; }

        public bool LegendItemVisible { get; set; }

        public bool IsVisible {
            // The cast to object makes the null test a reference comparison, so no == overload on
            // the layer type is involved.
            get => (object)_layer != null && _layer.IsVisible;
            set {
                if ((object)_layer != null) {
                    _layer.SetVisibility(value);
                }
            }
        }

        
        /// <summary>
        /// Deletes run before inserts. A line queued both ways, as after a property change,
        /// therefore keeps its new row; in the other order, the delete by Id would remove that row
        /// again.
        /// </summary>
        public void ApplyChanges(ITableOperator editOperation) {
            DeleteAssignmentLines(editOperation);
            AddNewAssignmentLines(editOperation);
            ClearChanges();
        }

        public void ClearChanges() {
            _assignmentLinesToDelete.Clear();
            _assignmentLinesToAdd.Clear();
        }

        /// <summary>
        /// Remove followed by Add replaces the stored instance, since HashSet.Add keeps an existing
        /// equal element.
        /// </summary>
        public void RegisterAssignmentLine(IZuordnungslinie zl) {
            zl.PropertyChanged += OnPropertyChanged;
            _assignmentLineById[zl.Id] = zl;
            _ = _registeredLines.Remove(zl);
            _ = _registeredLines.Add(zl);
        }

        private void DeleteAssignmentLines(ITableOperator editOperation) {
            if (!_assignmentLinesToDelete.Any()) {
                return;
            }
            // Rows are found by Id, and their object ids are collected so they can all be deleted
            // in one call.
            string whereClause = QueryHelper.CreateIdInListQuery(_assignmentLinesToDelete);
            var qf = new QueryFilter { WhereClause = whereClause };
            var oidsToDelete = new List<long>();
            using var rowCursor = _featureClass.Search(qf);
            while (rowCursor.MoveNext()) {
                long oid = rowCursor.Current.GetObjectID();
                oidsToDelete.Add(oid);
            }
            editOperation.Delete(_featureClass, oidsToDelete);

            // Forgets the registered lines and subscriptions for every deleted Id. Lines that are
            // still queued for insert are registered again in AddNewAssignmentLines.
            _ = _registeredLines.RemoveWhere(z => _assignmentLinesToDelete.Contains(z.Id));
            foreach (int idToDelete in _assignmentLinesToDelete) {
                if (_assignmentLineById.ContainsKey(idToDelete)) {
                    _assignmentLineById[idToDelete].PropertyChanged -= OnPropertyChanged;
                    _ = _assignmentLineById.Remove(idToDelete);
                }
            }
        }
        
        private void AddNewAssignmentLines(ITableOperator tableOperator) {
            tableOperator.PreparteCreate(_featureClass);
            // Lines that are invalid, have no geometry or fail conversion get no row, and
            // ClearChanges then drops them from the queue.
            foreach (IZuordnungslinie zl in _assignmentLinesToAdd.Where(z => z.IsValid)) {
                var values = new Dictionary<string, object>();
                if (zl.Geometry != null) {
                    Polyline polyLine;
                    try {
                        polyLine = _geometryConverter.GetEsriPolylineFromNetTopoMultiLineString(zl.Geometry, _spatialReference);
                    }
                    catch {
                        // just don't create the object. 
                        continue;
                    }
                    values[_shapeFieldName] = polyLine;

                    values["Id"] = zl.Id;
                    values["IdEndpunkt"] = zl.IdEndpunkt;
                    values["Abflussparameter"] = zl.Abflussparameter;
                    values["FlaechenTyp"] = zl.FlaechenTyp;
                    values["NameStartpunkt"] = zl.NameStartpunkt;
                    values["TypStartpunkt"] = zl.TypStartpunkt;
                    values["NameEndpunkt"] = zl.NameEndpunkt;
                    values["TypEndpunkt"] = zl.TypEndpunkt;
                    values["Visible"] = zl.Visible;
                    _ = tableOperator.Create(_featureClass, values);
                    // Unsubscribing first keeps a single handler on a line that was already
                    // registered.
                    zl.PropertyChanged -= OnPropertyChanged;
                    zl.PropertyChanged += OnPropertyChanged;
                    _assignmentLineById[zl.Id] = zl;
                    _ = _registeredLines.Remove(zl);
                    _ = _registeredLines.Add(zl);
                }
            }
            tableOperator.FinalizeCreate();
        }

        /// <summary>
        /// A change to any registered line queues its whole Id for delete and reinsert at the next
        /// ApplyChanges.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (sender is not IZuordnungslinie zl) {
                return;
            }
            _assignmentLinesToDelete.Add(zl.Id);
            _assignmentLinesToAdd.Add(zl);
            // Rows of other lines with the same Id are deleted too, so those lines are written again.
            _assignmentLinesToAdd.UnionWith(_registeredLines.Where(z => z.Id == zl.Id));
        }



        /// <summary>
        /// Reads the Id field of every row in the feature class, and duplicate Ids collapse into
        /// one entry.
        /// </summary>
        private HashSet<int> GetCurrentIds() {
            var ids = new HashSet<int>();
            using var rowCursor = _featureClass.Search();
            while (rowCursor.MoveNext()) {
                var id = Convert.ToInt32(rowCursor.Current["Id"]);
                _ = ids.Add(id);
            }
            return ids;
        }

        public void Dispose() {
            foreach (var line in _assignmentLineById.Values) {
                line.PropertyChanged -= OnPropertyChanged;
            }
        }

        /// <summary>
        /// Two lines count as equal when both Id and IdEndpunkt match; other fields and object
        /// identity are ignored.
        /// </summary>
        class ZuordnungslinieEqualityComparer : IEqualityComparer<IZuordnungslinie> {
            public bool Equals(IZuordnungslinie x, IZuordnungslinie y) {
                return x.Id == y.Id && x.IdEndpunkt == y.IdEndpunkt;
            }

            public int GetHashCode(IZuordnungslinie obj) {
                return HashCode.Combine(obj.Id, obj.IdEndpunkt);
            }
        }
    }
}
