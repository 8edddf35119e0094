/*
 * Wraps one geometry and its object ID as an item for a spatial index, with an envelope grown by
 * the snapping tolerance. It also records the object IDs of features that have been registered to
 * snap onto it.
 */
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using FogProModule.Common.SpatialIndex;


namespace FogProModule.Tools
{
    internal class SnapTarget : IExtentProvider
    {
        private readonly HashSet<long> m_registeredSnappingFeatures;
        public Envelope Envelope { get; }
        /// <summary>
        /// EnvelopeHelper splits line geometries into several smaller envelopes at the given
        /// resolution, so the index can match the near parts of a long line rather than its whole
        /// bounding box. Other geometries, or lines that yield no envelopes, fall back to the
        /// single expanded Envelope.
        /// </summary>
        public Envelope[] GetRepresentingEnvelopes(double resolution)
        {
            if (Geometry is LineString lineString)
            {
                List<Envelope> envelopes = GetEnvelopesFromLineString(lineString, resolution);
                if (envelopes.Any())
                {
                    return envelopes.ToArray();
                }

                return new[] { Envelope };
            }

            if (Geometry is MultiLineString multiLineString)
            {
                List<Envelope> envelopes = new List<Envelope>();
                foreach (LineString ls in multiLineString)
                {
                    envelopes.AddRange(GetEnvelopesFromLineString(ls, resolution));
                }
                if (envelopes.Any())
                {
                    return envelopes.ToArray();
                }

                return new[] { Envelope };
            }

            return new[] { Envelope };
        }

        private List<Envelope> GetEnvelopesFromLineString(LineString lineString, double resolution)
        {
            return EnvelopeHelper.GetEnvelopesFromLineString(lineString, resolution);
        }

        public long Oid { get; }
        public Geometry Geometry { get; }

        public int SnappingFeatureCount => m_registeredSnappingFeatures.Count;

        public SnapTarget(Geometry geometry, long oid, double tolerance)
        {
            Geometry = geometry;
            Oid = oid;
            m_registeredSnappingFeatures = new HashSet<long>();

            // The envelope is copied before ExpandBy so that the geometry's own cached envelope is
            // not widened.
            var tempEnvelope = new Envelope(geometry.EnvelopeInternal);
            tempEnvelope.ExpandBy(tolerance);
            Envelope = tempEnvelope;

        }


        public void AddSnappingFeatureOid(long oid)
        {
            m_registeredSnappingFeatures.Add(oid);
        }
    }
}
