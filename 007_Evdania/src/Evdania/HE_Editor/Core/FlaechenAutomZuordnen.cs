using System.Collections.Generic;
using System.Linq;
using Evdania.Extran.Data.DataObjects;
using NetTopologySuite.Geometries;

namespace Evdania.HE_Editor.Core
{
    /// <summary>
    /// Assigns single areas (FlaecheDO) to pipes automatically.
    /// NachFlaecheninhalt: an area gets the pipe of the catchment (GipsEinzugsflaecheDO) that
    /// covers the largest part of it. NachAbstand: an area gets the nearest pipe.
    /// </summary>
    public class FlaechenAutomZuordnen
    {
        public enum EFlaechenZuweisenTyp
        {
            NachFlaecheninhalt = 0,
            NachAbstand = 1
        }

        private readonly ExtranSystem _system;

        public FlaechenAutomZuordnen(ExtranSystem system)
        {
            _system = system;
        }

        /// <summary>
        /// Assigns the given areas (null: all areas with a geometry); returns how many got a pipe.
        /// Areas for which no pipe is found keep their assignment.
        /// </summary>
        public int Zuweisen(EFlaechenZuweisenTyp typ, List<FlaecheDO> flaechen)
        {
            List<FlaecheDO> liste = (flaechen ?? _system.GetList<FlaecheDO>()).Where(f => f.Geometry != null && !f.Geometry.IsEmpty).ToList();
            int count = 0;
            if (typ == EFlaechenZuweisenTyp.NachFlaecheninhalt)
            {
                List<GipsEinzugsflaecheDO> einzugsflaechen = _system.GetList<GipsEinzugsflaecheDO>(e => e.HaltungRef != null && e.IsEinzugsflaeche && e.Geometry != null);
                foreach (FlaecheDO flaeche in liste)
                {
                    GipsEinzugsflaecheDO best = null;
                    double bestArea = 0;
                    foreach (GipsEinzugsflaecheDO einzugsflaeche in einzugsflaechen)
                    {
                        if (!einzugsflaeche.Geometry.EnvelopeInternal.Intersects(flaeche.Geometry.EnvelopeInternal))
                        {
                            continue;
                        }
                        double area = einzugsflaeche.Geometry.Intersection(flaeche.Geometry).Area;
                        if (area > bestArea)
                        {
                            bestArea = area;
                            best = einzugsflaeche;
                        }
                    }
                    if (best != null)
                    {
                        flaeche.HaltungRef = best.HaltungRef;
                        count++;
                    }
                }
            }
            else
            {
                List<RohrDO> rohre = _system.GetList<RohrDO>(r => r.Geometry != null && !r.Transporthaltung);
                foreach (FlaecheDO flaeche in liste)
                {
                    Point centre = flaeche.Geometry.InteriorPoint;
                    RohrDO nearest = rohre.OrderBy(r => r.Geometry.Distance(centre)).FirstOrDefault();
                    if (nearest != null)
                    {
                        flaeche.HaltungRef = nearest;
                        count++;
                    }
                }
            }
            return count;
        }
    }
}
