// Stand-in for DotSpatial.Data feature sets (DotSpatial is not served): features are NetTopologySuite geometries with a row of a DataTable.
using System.Collections.Generic;
using System.Data;
using NetTopologySuite.Geometries;

namespace DotSpatial.Data
{
    public enum FeatureType
    {
        Unspecified = 0,
        Point = 1,
        Line = 2,
        Polygon = 3,
        MultiPoint = 4
    }

    public interface IFeature
    {
        Geometry Geometry { get; set; }
        DataRow DataRow { get; }
    }

    public interface IFeatureSet
    {
        FeatureType FeatureType { get; }
        DataTable DataTable { get; }
        IList<IFeature> Features { get; }
        IFeature AddFeature(Geometry geometry);
    }

    public class Feature : IFeature
    {
        public Feature(Geometry geometry, DataRow dataRow)
        {
            Geometry = geometry;
            DataRow = dataRow;
        }

        public Geometry Geometry { get; set; }
        public DataRow DataRow { get; }
    }

    /// <summary>
    /// Features of one kind; each feature owns one row of DataTable, so the attribute columns
    /// must be added before the features.
    /// </summary>
    public class FeatureSet : IFeatureSet
    {
        private readonly List<IFeature> _features = new List<IFeature>();

        public FeatureSet(FeatureType featureType)
        {
            FeatureType = featureType;
        }

        public FeatureType FeatureType { get; }

        public DataTable DataTable { get; } = new DataTable();

        public IList<IFeature> Features => _features;

        public IFeature AddFeature(Geometry geometry)
        {
            DataRow row = DataTable.NewRow();
            DataTable.Rows.Add(row);
            Feature feature = new Feature(geometry, row);
            _features.Add(feature);
            return feature;
        }
    }
}
