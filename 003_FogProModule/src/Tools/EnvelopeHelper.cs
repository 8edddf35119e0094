/*
 * Splits a line geometry into short pieces and returns the bounding box of each, so the line is
 * covered by many small envelopes instead of one large one. Densifying to half the resolution
 * keeps every inserted piece at most that long; an empty or single-coordinate geometry gives an
 * empty list.
 */
using System.Collections.Generic;
using DotSpatial.Base;
using NetTopologySuite.Densify;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.Strtree;

namespace FogProModule.Tools
{
    internal class EnvelopeHelper
    {
        public static List<Envelope> GetEnvelopesFromLineString(Geometry lineString, double resolution)
        {
            var densifier = new Densifier(lineString)
            {
                DistanceTolerance = resolution * 0.5
            };
            var densifiedGeometry = densifier.GetResultGeometry();
            var sampleCoordinates = densifiedGeometry.Coordinates;

            var envelopes = new List<Envelope>();
            for (int i = 0; i < sampleCoordinates.Length - 1; i++)
            {
                var line = GeomFactory.Instance.CreateLineString(
                    new[] { sampleCoordinates[i], sampleCoordinates[i + 1] });

                envelopes.Add(new Envelope(line.EnvelopeInternal));
            }

            return envelopes;
        }
    }
}
