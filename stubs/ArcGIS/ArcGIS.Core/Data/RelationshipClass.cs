// Stands in for ArcGIS.Core.Data.RelationshipClass of the ArcGIS Pro SDK: a relationship between two tables of a geodatabase, held by name.
namespace ArcGIS.Core.Data
{
    public sealed class RelationshipClass : Dataset
    {
        internal RelationshipClass(Datastore datastore, string name) : base(datastore, name)
        {
        }
    }
}
