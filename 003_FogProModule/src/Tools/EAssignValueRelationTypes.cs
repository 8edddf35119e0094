namespace FogProModule.Tools
{
    internal enum EAssignValueRelationTypes
    {
        Equal,


        /// <summary>
        /// The target is set higher than the source by a distance.
        /// </summary>
        DistanceAbove,       // higher than


        /// <summary>
        /// The target is set lower than the source by a distance.
        /// </summary>
        DistanceBelow        // lower than
    }
}
