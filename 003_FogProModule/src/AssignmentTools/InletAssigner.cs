/*
 * Assigns each Strassenablauf feature to the closest Schacht feature with Kopplung2D = 1. The
 * overrides configure the inherited spatial join. Assign records the matched node on the
 * StrassenablaufDO in two fields.
 */
using FogProModule.Common.GeoprocessingMethods;
using FogProModule.Project;
using FogProModule.Properties;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.AssignmentTools
{
    internal class InletAssigner : SpatialJoinAssigner
    {
        private readonly ExtranSystem _extranSystem;

        private const string FeatureClassNameSchacht = "Schacht";

        public InletAssigner(FogProProject project, bool useSelection, bool overwriteExisting)
            : base(project, useSelection, overwriteExisting)
        {
            _extranSystem = project.ExtranSystem;
        }

        protected override string SourceClassName => "StrassenablaufDO";
        protected override string SourceFeatureClassName => "Strassenablauf";

        protected override string TargetFeatureClassName => FeatureClassNameSchacht;

        protected override string SourceWhereClause => null;

        /// <summary>
        /// Only Schacht features with Kopplung2D = 1 can be chosen as targets; sources are not
        /// filtered.
        /// </summary>
        protected override string TargetWhereClause => "Kopplung2D = 1";

        protected override string AssignmentFieldName => "Anschlussschacht";


        protected override string OperationName => Resources.StrassenablaeufeZuordnen;

        protected override SpatialJoinMatchOptionType JoinMatchType => SpatialJoinMatchOptionType.Closest;

        /// <summary>
        /// to, the id of the joined Schacht feature, is resolved through the ExtranSystem as a
        /// KnotenDO, and from as a StrassenablaufDO. Both the node's name and the node object are
        /// written, so Anschlussschacht and AnschlussschachtRef agree.
        /// </summary>
        protected override void Assign(int from, int to)
        {
            var knotenDO = _extranSystem.GetById<KnotenDO>(to);
            var strassenablaufDO = _extranSystem.GetById<StrassenablaufDO>(from);

            strassenablaufDO.Anschlussschacht = knotenDO.Name;
            strassenablaufDO.AnschlussschachtRef = knotenDO;
        }
    }
}
