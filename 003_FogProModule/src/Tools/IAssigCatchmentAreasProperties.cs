/*
 * Gathers read-only settings for assigning catchment areas: a group, three water-type flags, a
 * flag to ignore Transporthaltungen, filters for unassigned or selected areas with a number list,
 * a distance, and two area-splitting flags.
 */
using System.Collections.Generic;

namespace FogProModule.Tools
{
    internal interface IAssigCatchmentAreasProperties
    {
        string Gruppe { get; }

        bool Regenwasser { get; }

        bool Mischwaser { get; }

        bool Schmutzwasser { get; }

        bool TransporthaltungenIgnorieren { get; }

        bool NurUnzugeordnete { get; }

        bool NurAusgewaehlteEinzugsflaechen { get; }

        List<int> AusgewaehlteEinzugsflaechen { get; }

        double Distance { get; }

        bool AlleFlaechenTeilen { get; }

        bool GeschnitteneFlaechenTeilen { get; }
    }
}
