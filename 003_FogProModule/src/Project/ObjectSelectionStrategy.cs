/*
 * Finds the business entities under a filter geometry by querying the source feature classes of
 * the given layers and looking up each hit by its Id in the entity system. The constructor sorts
 * the classes once into point, line and polygon lists by shape type. GetBusinessEntities then
 * queries those lists in that order and stops early when it finds a single unambiguous hit.
 */
using System;
using System.Collections.Generic;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using FogProModule.Common;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Project
{
    // Distinuguish feature classes
    internal class ObjectSelectionStrategy
    {
        
        private readonly List<FeatureLayer> _layers;
        private readonly ExtranSystem _extranSystem;
        private readonly List<ArcGIS.Core.Data.FeatureClass> _pointFeatureClasses = new();
        private readonly List<ArcGIS.Core.Data.FeatureClass> _lineFeatureClasses = new();
        private readonly List<ArcGIS.Core.Data.FeatureClass> _polygonFeatureClasses = new();

        public ObjectSelectionStrategy(List<FeatureLayer> layers, ExtranSystem extranSystem)
        {
            _layers = layers;
            _extranSystem = extranSystem;
            foreach (var layer in _layers)
            {
                var featureClass = layer.GetOriginFeatureClass();
                using var definition = featureClass.GetDefinition();
                // Classes of any other shape type, such as multipoint, go into none of the three
                // lists and are never queried.
                switch (definition.GetShapeType())
                {
                    case GeometryType.Point:
                        _pointFeatureClasses.Add(featureClass);
                        break;
                    case GeometryType.Polyline:
                        _lineFeatureClasses.Add(featureClass);
                        break;
                    case GeometryType.Polygon:
                        _polygonFeatureClasses.Add(featureClass);
                        break;
                }
            }
        }

        public List<BusinessEntity> GetBusinessEntities(Geometry filterGeometry)
        {
            List<BusinessEntity> pointBusinessEntities = GetBusinessEntitiesOfGeometryType(filterGeometry, _pointFeatureClasses);
            // Exactly one point hit is returned alone, without querying lines or polygons; zero or
            // several points fall through.
            if (pointBusinessEntities.Count == 1)
            {
                return pointBusinessEntities;
            }
            List<BusinessEntity> lineBusinessEntities = GetBusinessEntitiesOfGeometryType(filterGeometry, _lineFeatureClasses);
            // A single line hit is returned only when no point was found; for example, two points
            // and one line fall through to the combined list.
            if (pointBusinessEntities.Count == 0 && lineBusinessEntities.Count == 1)
            {
                return lineBusinessEntities;
            }
            List<BusinessEntity> polygonBusinessEntities = GetBusinessEntitiesOfGeometryType(filterGeometry, _polygonFeatureClasses);
            // Otherwise the result holds every hit of every kind, points first, then lines, then
            // polygons, and it may be empty.
            List<BusinessEntity> allBusinessEntities = new();
            allBusinessEntities.AddRange(pointBusinessEntities);
            allBusinessEntities.AddRange(lineBusinessEntities);
            allBusinessEntities.AddRange(polygonBusinessEntities);
            return allBusinessEntities;
        }

        private List<BusinessEntity> GetBusinessEntitiesOfGeometryType(Geometry filterGeometry, List<ArcGIS.Core.Data.FeatureClass> featureClasses)
        {
            List<BusinessEntity> businessEntities = new();
            foreach (var featureClass in featureClasses)
            {
                SpatialQueryFilter queryFilter = new SpatialQueryFilter() { FilterGeometry = filterGeometry, SpatialRelationship = SpatialRelationship.Intersects };
                // In recycling mode one row object is reused between MoveNext calls, so the Id is
                // read at once and the row itself is not kept; the cursor is disposed after each
                // class.
                using var rowCursor = featureClass.Search(queryFilter, true);
                while (rowCursor.MoveNext())
                {
                    // The feature's Id field is the key into the entity system, and a matching
                    // feature in each queried class adds its own entry.
                    int id = Convert.ToInt32(rowCursor.Current["Id"]);
                    BusinessEntity businessEntity = _extranSystem.GetById(id);
                    businessEntities.Add(businessEntity);
                }
            }
            return businessEntities;
        }
    }
}
