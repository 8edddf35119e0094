/*
 * Turns non-polygonal areas that have a stored centroid into point features. The public create
 * method builds a scratch point feature class with the source's spatial reference and three
 * attribute fields. It then calls FillVirtualArea, which reads the filtered source rows and writes
 * one point per row at the stored centroid coordinates. The returned feature class is opened here
 * and left open for the caller.
 */
using System;
using System.Collections.Generic;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using FogProModule.Common;
using FogProModule.Properties;

namespace FogProModule.VirtualAreas;

internal static class VirtualAreaHelper
{
    public static QueryFilter GetFilterForVirtualAreasWithCentroid()
    {
        // Under SQL comparison rules, a row whose IstPolygonalflaeche is NULL does not satisfy "<>
        // 1", so it is excluded as well.
        string queryIstPolygonalFlaeche = "IstPolygonalflaeche <> 1";
        string queryGeomSchwerpunktXKoordinate = "GeomSchwerpunktXKoordinate IS NOT NULL";
        string queryGeomSchwerpunktYKoordinate = "GeomSchwerpunktYKoordinate IS NOT NULL";
        string query = QueryHelper.And(queryIstPolygonalFlaeche,
            queryGeomSchwerpunktXKoordinate,
            queryGeomSchwerpunktYKoordinate);
        return new QueryFilter { WhereClause = query };
    }

    public static FeatureClass CreatePointFeatureClassForVirtualAreas(FeatureClass areaFeatureClass, Geodatabase gdb)
    {
        string nameTable = Common.ScratchWorkspace.NewTableNameProvider.GetNewScratchFeatureClassName(gdb);
        using var def = areaFeatureClass.GetDefinition();
            var fields = new List<FieldDescription>
            {
                new("Id", FieldType.Integer),
                new("ParametersatzRef", FieldType.Integer),
                new("Groesse", FieldType.Double)
            };
            // The point class has no Z or M values and takes its spatial reference from the source
            // definition, so the copied coordinates are read in the source's system.
            var shape = new ShapeDescription(GeometryType.Point, def.GetSpatialReference())
                        {
                            HasZ = false,
                            HasM = false
                        };
            var fcDef = new FeatureClassDescription(nameTable, fields, shape);
            var builder = new SchemaBuilder(gdb);
            builder.Create(fcDef);
            // A failed schema build stops the method before the table is opened or filled, with
            // the table name in the message.
            if (!builder.Build())
            {
                throw new Exception(string.Format(Resources.FehlerBeimErstellenVonTabelle, nameTable));
            }

            var fc = gdb.OpenDataset<FeatureClass>(nameTable);
            FillVirtualArea(areaFeatureClass, fc);

            return fc;
    }

    private static void FillVirtualArea(FeatureClass source, FeatureClass target)
    {
        var query = GetFilterForVirtualAreasWithCentroid();

        using var cursor = source.Search(query, true);
        // One row buffer is reused for every insert, and each pass overwrites all four fields
        // before inserting.
        using var rowBuffer = target.CreateRowBuffer();
        using var insertCursor = target.CreateInsertCursor();
        using var def = target.GetDefinition();

        string shapeField = def.GetShapeField();

        while (cursor.MoveNext())
        {
            // The unboxing casts require the stored values to be doubles; the filter already
            // guarantees that neither coordinate is NULL.
            double x = (double)cursor.Current["GeomSchwerpunktXKoordinate"];
            double y = (double)cursor.Current["GeomSchwerpunktYKoordinate"];
            var mapPoint = MapPointBuilderEx.CreateMapPoint(x, y);
            rowBuffer["ParametersatzRef"] = cursor.Current["ParametersatzRef"];
            rowBuffer["Groesse"] = cursor.Current["Groesse"];
            rowBuffer["Id"] = cursor.Current["Id"];
            rowBuffer[shapeField] = mapPoint;
            insertCursor.Insert(rowBuffer);
        }
    }
}
