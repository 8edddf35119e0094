/*
 * Keeps point coordinates in a list and builds a NetTopologySuite multipoint from them through the
 * stored factory whenever the shape, its extent or its NetTopologySuite form is asked for. Cloning
 * copies every coordinate, so a clone and its source can grow apart.
 */
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using Thiessen.Core.Classic.Diagrams;
using Thiessen.CoreGeometry;

namespace ThiessenGeometry;

/// <summary>
/// Multipoint adapter that grows point by point; empty points are not added.
/// </summary>
public class GeoApiMultipoint : IEngineMultipoint, IGeoApiGeometry
{
    private readonly List<Coordinate> m_coordinates = [];

    public GeoApiMultipoint(GeometryFactory factory)
    {
        Factory = factory;
    }

    public GeometryFactory Factory { get; }

    /// <summary>
    /// A new multipoint is built on each access, so two reads do not return the same instance.
    /// </summary>
    public MultiPoint InternalShape => Factory.CreateMultiPointFromCoords(m_coordinates.ToArray());

    public bool IsEmpty => m_coordinates.Count == 0;

    /// <summary>
    /// Checked first so a multipoint with no coordinates gives null without building a shape.
    /// </summary>
    public Extent ShapeExtent => IsEmpty ? null : GeoApiConversion.ToExtent(InternalShape.EnvelopeInternal);

    public void AddPoint(IEnginePoint point)
    {
        if (!point.IsEmpty)
        {
            m_coordinates.Add(GeoApiConversion.ToCoordinate(point));
        }
    }

    public IEngineGeometry CreateClone()
    {
        GeoApiMultipoint clone = new GeoApiMultipoint(Factory);
        clone.m_coordinates.AddRange(m_coordinates.Select(coordinate => coordinate.Copy()));
        return clone;
    }

    public T CreateClone<T>() where T : IEngineGeometry
    {
        return (T)CreateClone();
    }

    public Geometry ToNtsGeometry()
    {
        return InternalShape;
    }
}
