/*
 * Holds a five-minute interval and a count of twelve timesteps; twelve steps of five minutes cover
 * sixty minutes.
 */
namespace FogProModule.GALMEVIKTools
{
    internal static class GalmevikConstants
    {
        public const int INTERVAL = 5; //Minuten
        public const int NUMBER_OF_TIMESTEPS = 12;
    }
}
