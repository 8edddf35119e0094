/*
 * Holds one clipped feature: the shape and the area or length of its first clipped row, its
 * further parts as parallel lists, and an attribute template copied from a row. Clip2DLayersTool
 * uses the first shape to modify the existing feature and uses GetDictValuesForNewObject to build
 * one new feature per extra part.
 */
using System;
using System.Collections.Generic;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using NetTopologySuite.Geometries;

namespace FogProModule.Tools;

internal class ClippedObject
{
    private string _shapeFieldName;

    public int Id { get; set; }
    public double AreaOrLength { get; set; }
    public object Poly { get; set; }

    private Dictionary<string, object> DictValues { get; set; }

    public Dictionary<string,object> GetDictValues()
    {
        return DictValues;
    }
    
    /// <summary>
    /// AddPart fills AreasOrLengths and Polys together, so index i in both lists refers to the same
    /// part.
    /// </summary>
    private List<double> AreasOrLengths { get; set; }
    private List<object> Polys { get; set; }

    public int CountParts
    {
        get => Polys.Count;
    }

    public void AddPart(double areaOrLength, object poly)
    {
        if (AreasOrLengths == null)
            AreasOrLengths = new List<double>();

        AreasOrLengths.Add(areaOrLength);

        if (Polys == null)
            Polys = new List<object>();
        Polys.Add(poly);
    }

    public bool HasDictValues
    {
        get { return DictValues != null; }
    }

    public void AddDictValues(Feature feature, FeatureClassDefinition definition)
    {
        _shapeFieldName = definition.GetShapeField();

        DictValues = new Dictionary<string, object>();

        foreach (Field field in definition.GetFields())
        {
            // Id, the shape, the object ID and the derived area, length and ORIG_FID fields are
            // left out, so new features get fresh values for them.
            if (field.Name != Clip2DLayersTool._fieldNameShapeArea && field.Name != Clip2DLayersTool._fieldNameId &&
                field.Name != _shapeFieldName && field.Name != definition.GetObjectIDField() &&
                field.Name != "ORIG_FID" && field.Name != "Shape_Length")
                DictValues.Add(field.Name, feature[field.Name]);
        }
    }

    internal Dictionary<string, object> GetDictValuesForNewObject(int idx)
    {
        Dictionary<string, object> dict =
            new Dictionary<string, object>(DictValues);


        if (dict.ContainsKey("Name"))
            dict["Name"] = $"{dict["Name"]}_{idx+1}";
        dict[_shapeFieldName] = Polys[idx];

        if (dict.ContainsKey("LastModified"))
            dict["LastModified"] = DateTime.Now;

        return dict;
    }
}
