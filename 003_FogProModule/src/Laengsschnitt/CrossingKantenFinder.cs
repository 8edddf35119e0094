/*
 * For a given KanteProfilDO, scans every KanteProfilDO in the system for ones whose geometry
 * crosses it at a single point. Candidates are skipped if they are the same object, lack either
 * Schacht reference, or have a Schacht whose ListRefs already contain the given kante. For each
 * remaining candidate, CalcIntersectionPoint walks the given line segment by segment to get the
 * distance from its start to the crossing. FindCrossings then turns that distance into a fraction
 * of kantenLaenge and stores it in a CrossingInfo.
 */
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using NetTopologySuite.Geometries;

namespace FogProModule.Laengsschnitt;

internal class CrossingKantenFinder
{
    private readonly EvdaniaSystem _evdaniaSystem;

    internal CrossingKantenFinder(EvdaniaSystem evdaniaSytem)
    {
        _evdaniaSystem = evdaniaSytem;
    }

    internal List<CrossingInfo> FindCrossings(KanteProfilDO kante, double kantenLaenge)
    {
        List<CrossingInfo> listCrossingKanten = [];

        foreach (KanteProfilDO kreuzendeKante in _evdaniaSystem.GetEnum<KanteProfilDO>())
        {
            if (kante == kreuzendeKante)
            {
                continue;
            }

            if (kreuzendeKante.SchachtObenRef is null)
            {
                continue;
            }

            if (kreuzendeKante.SchachtUntenRef is null)
            {
                continue;
            }

            // Skips candidates whose upper or lower Schacht lists the given kante in its ListRefs.
            if (kreuzendeKante.SchachtObenRef.ListRefs.Contains(kante))
            {
                continue;
            }

            if (kreuzendeKante.SchachtUntenRef.ListRefs.Contains(kante))
            {
                continue;
            }

            if (!CalcIntersectionPoint(kante.Geometry, kreuzendeKante.Geometry, kantenLaenge, out double laengeBisSchnittpunkt))
            {
                continue;
            }

            // Stores the crossing as a fraction of kantenLaenge: a crossing 12.5 along a 50-long
            // kante gives 0.25. kantenLaenge must be nonzero for a finite ratio.
            listCrossingKanten.Add(new CrossingInfo(kreuzendeKante, laengeBisSchnittpunkt / kantenLaenge));
        }

        return listCrossingKanten;
    }

    internal static bool CalcIntersectionPoint(LineString firstLine, LineString secondLine, double lengthFromModel, out double laengeBisSchnittpunkt)
    {
        laengeBisSchnittpunkt = 0.0;
        // Only a single-point intersection counts; an empty, multi-point or overlapping result
        // returns false.
        if (firstLine.Intersection(secondLine) is not Point intersectionPoint)
        {
            return false;
        }

        bool found = false;
        double laengeBisKnick = 0.0;
        for (int i = 1; i < firstLine.NumPoints; i++)
        {
            Coordinate currentCoord = firstLine.GetCoordinateN(i - 1);
            Coordinate nextCoord = firstLine.GetCoordinateN(i);
            LineSegment seg = new(currentCoord, nextCoord);

            // A point that lies on two segments, such as at a vertex, matches both. The later
            // match overwrites the earlier one, but at a shared vertex both give the same
            // distance.
            if (Math.Abs(seg.Distance(intersectionPoint.Coordinate)) < 0.00001)
            {
                laengeBisSchnittpunkt = laengeBisKnick + currentCoord.Distance(intersectionPoint.Coordinate);
                found = true;
            }

            laengeBisKnick += seg.Length;
        }

        // Rescales the geometric distance to the model length when the two differ by more than
        // 0.001. For example, a point 40 along a 100-long geometry with lengthFromModel 105
        // becomes 42.
        if (Math.Abs(firstLine.Length - lengthFromModel) > 0.001)
        {
            laengeBisSchnittpunkt = laengeBisSchnittpunkt / firstLine.Length * lengthFromModel;
        }

        return found;
    }

    internal struct CrossingInfo(KanteProfilDO kreuzendeKante, double normierteLaengeBisSchnittpunkt)
    {
        public KanteProfilDO KreuzendeKante { get; } = kreuzendeKante;

        public double NormierteLaengeBisSchnittpunkt { get; } = normierteLaengeBisSchnittpunkt;
    }
}
