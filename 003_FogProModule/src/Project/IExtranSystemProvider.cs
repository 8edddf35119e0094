/*
 * Supplies an ExtranSystem data object to callers that need one.
 */
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Project
{
    public interface IExtranSystemProvider
    {
        ExtranSystem GetExtranSystem();
    }
}
