/*
 * Describes an object's spatial extent either as one envelope or as several envelopes that depend
 * on a resolution.
 */
using NetTopologySuite.Geometries;

namespace FogProModule.Common.SpatialIndex
{
    internal interface IExtentProvider
    {
        Envelope Envelope { get; }
        Envelope[] GetRepresentingEnvelopes(double resolution);
    }
}
