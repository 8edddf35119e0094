/*
 * Reports whether a spatial reference's WKID is accepted by DotSpatial's EPSG lookup. A successful
 * FromEpsgCode returns true and any exception gives false; a null reference throws
 * ArgumentNullException.
 */
using System;
using ArcGIS.Core.Geometry;
using DotSpatial.Projections;

namespace FogProModule.Common;

internal static class SpatialReferenceExtensions
{
    public static bool IsEPSG(this SpatialReference spatialReference)
    {
        if (spatialReference == null)
        {
            throw new ArgumentNullException(nameof(spatialReference));
        }

        var wkid = spatialReference.Wkid;

        try
        {
            ProjectionInfo.FromEpsgCode(wkid);
            return true;
        }
        catch
        {
            // ignored
        }

        return false;
    }
}
