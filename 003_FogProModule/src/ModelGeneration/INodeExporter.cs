/*
 * Its single method takes no arguments and returns nothing, so inputs and outputs live in the
 * implementing object.
 */
namespace FogProModule.ModelGeneration
{
    internal interface INodeExporter
    {
        void AddNodes();
    }
}
