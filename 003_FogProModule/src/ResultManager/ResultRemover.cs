/*
 * Deletes a named result. LayerLoader1DResult.DeleteResult runs first, and then every table in the
 * result geodatabase whose name starts with the result name and "_" is dropped in one schema
 * build.
 */
using ArcGIS.Core.Data.DDL;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using FogProModule.Project;
using FogProModule.Proxies;
using FogProModule.Visualization2D;
using System.Threading.Tasks;


namespace FogProModule.ResultManager
{
    internal class ResultRemover
    {
        private FogProProject _project;

        internal ResultRemover(FogProProject project)
        {
            _project = project; 
        }
        
        internal async Task Remove(string userProvidedResultName)
        {
            // Each step awaits the previous one, so the tables are dropped only after DeleteResult
            // has finished.
            LayerLoader1DResult loader = new LayerLoader1DResult(_project, userProvidedResultName);
            await loader.DeleteResult();
            await RemoveFeatureClasses(userProvidedResultName);
        }

        /// <summary>
        /// Every table of the result (its name followed by "_") is deleted. The match is
        /// case-sensitive.
        /// </summary>
        internal async Task RemoveFeatureClasses(string userProvidedResultName)
        {
            // When the result geodatabase is missing or not a GeodatabaseProxy, nothing is
            // removed.
            GeodatabaseProxy? gdb = _project.ResultGeodatebase as GeodatabaseProxy;
            if (gdb == null)
                return;
         
            await QueuedTask.Run(() =>
             {
                 bool removed = false;
                 SchemaBuilder? schemaBuilder = new SchemaBuilder(gdb.InternalGeodatabase);
                 foreach (string tableName in gdb.GetTableNames())
                 {
                     // For result "Run1", "Run1_Nodes" matches, while "Run1" alone and
                     // "Run10_Nodes" do not.
                     if (tableName.StartsWith(userProvidedResultName + "_"))
                     {
                         TableDescription? tableDescription = new TableDescription(gdb.InternalGeodatabase.GetDefinition<ArcGIS.Core.Data.TableDefinition>(tableName));
                         schemaBuilder.Delete(tableDescription);
                         removed = true;
                     }
                 }
                 // Build applies all queued deletions together and is called only when at least
                 // one table was queued.
                 if (removed)
                 {
                     schemaBuilder.Build();
                 }
             });
        }
    }
}
