/*
 * Assigns building areas to 2D runoff barriers. The overrides configure the inherited spatial join
 * so that each selected Flaeche feature is paired with the Abflusshindernis2D feature it overlaps
 * most. Assign then writes that pairing into the area object.
 */
using FogProModule.Common.GeoprocessingMethods;
using FogProModule.Project;
using FogProModule.Properties;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.AssignmentTools
{
    internal class BuildingToRunoffBarriersAssigner : SpatialJoinAssigner
    {
        private readonly ExtranSystem _extranSystem;

        public BuildingToRunoffBarriersAssigner(FogProProject project, bool useSelection, bool overwriteExisting)
            : base(project, useSelection, overwriteExisting)
        {
            _extranSystem = project.ExtranSystem;
        }

        protected override string SourceClassName => "FlaecheDO";
        protected override string SourceFeatureClassName => "Flaeche";

        protected override string TargetFeatureClassName => "Abflusshindernis2D";

        /// <summary>
        /// Only areas with Flaeche2D = 1 and Flaechentyp = 0 take part; the barriers are not
        /// filtered at all.
        /// </summary>
        protected override string SourceWhereClause => "Flaeche2D = 1 AND Flaechentyp = 0";

        protected override string TargetWhereClause => null;

        protected override string AssignmentFieldName => "Abfluss_2D_an_Gebaeude";

        protected override string OperationName => Resources.GebaeudeflaechenAnAbflusshindernisseZuordnen;

        protected override SpatialJoinMatchOptionType JoinMatchType => SpatialJoinMatchOptionType.LargestOverlap;

        /// <summary>
        /// from is a FlaecheDO id and to an Abflusshindernis2DDO id. Both the barrier's name and
        /// the barrier object itself are stored, so the text field and the reference point to the
        /// same barrier.
        /// </summary>
        protected override void Assign(int from, int to)
        {
            var flaecheDO = _extranSystem.GetById<FlaecheDO>(from);
            var abflusshindernis2DDO = _extranSystem.GetById<Abflusshindernis2DDO>(to);

            flaecheDO.Abfluss_2D_an_Gebaeude = abflusshindernis2DDO.Name;
            flaecheDO.Abfluss_2D_an_GebaeudeRef = abflusshindernis2DDO;
        }
    }
}
