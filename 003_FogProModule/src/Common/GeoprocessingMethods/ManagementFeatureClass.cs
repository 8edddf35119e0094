/*
 * Creates an empty feature class in a geodatabase through the Create Feature Class tool. The
 * private CreateFeatureClassTool builds the parameters, and the base class runs the tool and opens
 * the new feature class by name. No progressor is passed, so the base class uses a
 * DummyProgressor.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using FogProModule.Common.ProgressBars;
using System.Collections.Generic;

namespace FogProModule.Common.GeoprocessingMethods
{
    internal static class ManagementFeatureClass
    {
        public static async Task<FeatureClass> CreateFeatureClass(Geodatabase outputGeodatabase, string outputFeatureClassName, GeometryType geometryType, SpatialReference spatialReference)
        {
            // This overload runs the tool with the shared default flags by forwarding to the
            // overload below.
            return await CreateFeatureClass(outputGeodatabase, outputFeatureClassName, geometryType, spatialReference, GeneralGeoprocessingFlags.Default);
        }

        public static async Task<FeatureClass> CreateFeatureClass(Geodatabase outputGeodatabase, string outputFeatureClassName, GeometryType geometryType, SpatialReference spatialReference, GPExecuteToolFlags executeFlags)
        {
            var tool = new CreateFeatureClassTool(outputGeodatabase, outputFeatureClassName, geometryType, spatialReference);
            return await tool.Execute(executeFlags);
        }

        private class CreateFeatureClassTool : FogProGeoprocessingTool<FeatureClass>
        {
            private readonly GeometryType _geometryType;
            private readonly SpatialReference _spatialReference;

            public CreateFeatureClassTool(Geodatabase outputGeodatabase, string outputName, GeometryType geometryType, SpatialReference spatialReference, IFogProProgressor? progressor = null) : base(outputGeodatabase, outputName, progressor)
            {
                _geometryType = geometryType;
                _spatialReference = spatialReference;
            }

            protected override IReadOnlyList<string> GetParameters()
            {
                var path = _gdb.GetPath().LocalPath;
                var geometry = GetGeometryTypeString(_geometryType);
                // The tool takes the geodatabase path and the name as separate values, so the
                // combined output path is not used here. The empty template and the two DISABLED
                // values leave out a template and M and Z values.
                return Geoprocessing.MakeValueArray(path, _name, geometry, string.Empty, "DISABLED", "DISABLED", _spatialReference);
            }

            protected override string ToolName => "management.CreateFeatureclass";

            /// <summary>
            /// Maps the geometry enum to the tool keyword; for example, Polyline gives POLYLINE.
            /// Any other geometry type throws ArgumentException naming that type.
            /// </summary>
            private string GetGeometryTypeString(GeometryType geometryType)
            {
                return geometryType switch
                {
                    GeometryType.Point => "POINT",
                    GeometryType.Multipoint => "MULTIPOINT",
                    GeometryType.Polygon => "POLYGON",
                    GeometryType.Polyline => "POLYLINE",
                    GeometryType.Multipatch => "MULTIPATCH",
                    _ => throw new ArgumentException($"Unsupported geometry type {geometryType}")
                };
            }
        }
    }
}
