/*
 * Turns the options of an area selection into a flag for unassigned areas and a list of the area
 * types to assign.
 */
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.SelectionTools
{
    internal class SelectAreaParameters
    {
        private List<EFlaechentyp> _flaechenTypen;

        public SelectAreaParameters(
            bool selectOnlyNotAssignedAreas,
            bool assignBuildings,
            bool assignRoads,
            bool assignGreenAreas,
            bool assignWaterBodies)
        {
            SelectOnlyNotAssignedAreas = selectOnlyNotAssignedAreas;
            // Types are added in a fixed order, buildings, roads, green areas, water bodies, each
            // at most once; if all four flags are false the list stays empty.
            _flaechenTypen = new List<EFlaechentyp>();

            if (assignBuildings)
                _flaechenTypen.Add(EFlaechentyp.GEBAEUDE);
            if (assignRoads)
                _flaechenTypen.Add(EFlaechentyp.STRASSE);
            if (assignGreenAreas)
                _flaechenTypen.Add(EFlaechentyp.GRUENFLAECHE);
            if (assignWaterBodies)
                _flaechenTypen.Add(EFlaechentyp.GEWAESSER);
        }

        public bool SelectOnlyNotAssignedAreas { get; private set; }

        /// <summary>
        /// Each read returns a new read-only wrapper over the same list, so callers cannot change
        /// it.
        /// </summary>
        public IReadOnlyCollection<EFlaechentyp> AreaTypesToAssign => _flaechenTypen.AsReadOnly();
    }
}
