/*
 * Turns the current map selection on the FlaecheDO and GipsEinzugsflaecheDO layers into area
 * objects of the Extran system. GetObjekte reads the selected object IDs of both layers in one
 * queued task. For each set it searches the matching feature class in Geodatabase, reads the
 * integer Id column and looks that Id up in ExtranSystem. Geodatabase and ExtranSystem must be set
 * before the call.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using Evdania.Extran.Data.DataObjects;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FogProModule.Project
{
    internal class SelectionToFlaechenList
    {
        public ArcGIS.Core.Data.Geodatabase Geodatabase { get; set; }
        public ExtranSystem ExtranSystem { get; set; }
        internal async Task<List<IFlaeche>> GetObjekte()
        {
            List<IFlaeche> selectedFlaechen = [];

            await QueuedTask.Run(() =>
            {
                //Nimmt alle ausgewählten Features der FlaecheDOs und GipsEinzugsflaecheDOs
                //Sie bestehen aus Objekt-IDs der Features
                string featureClassName = nameof(FlaecheDO)[..^2];
                // The first list holds the selected FlaecheDO features; the second holds the
                // selected GipsEinzugsflaecheDO features.
                IReadOnlyList<long> oidsSelected = ProjectRepository.Instance.CurrentProject.FogProMap.GetFeatureLayerByClassName("FlaecheDO")
                    .GetSelection().GetObjectIDs();
                // The feature class name is the type name without its last two characters, e.g.
                // FlaecheDO becomes Flaeche.
                PutSelectedFlaechenobjekteIntoList(featureClassName, oidsSelected, selectedFlaechen);

                featureClassName = nameof(GipsEinzugsflaecheDO)[..^2];
                IReadOnlyList<long> einzugsflaechenOidsSelected = ProjectRepository.Instance.CurrentProject.FogProMap.GetFeatureLayerByClassName("GipsEinzugsflaecheDO")
                    .GetSelection().GetObjectIDs();
                PutSelectedFlaechenobjekteIntoList(featureClassName, einzugsflaechenOidsSelected, selectedFlaechen);
            });

            return selectedFlaechen;
        }

        private RowCursor SearchingATable(Table table, IReadOnlyList<long> objectIDs)
        {
            QueryFilter queryFilter = new()
            {
                ObjectIDs = objectIDs
            };
            // The recycling cursor reuses one row object. Only the current row's Id is read before
            // MoveNext, so reuse is enough here.
            return table.Search(queryFilter, true);
        }

        private void PutSelectedFlaechenobjekteIntoList(string featureClassName, IReadOnlyList<long> oidsSelected, List<IFlaeche> selectedFlaechen)
        {
            // With no selection, no feature class is opened.
            if (oidsSelected == null || (oidsSelected != null && oidsSelected.Count == 0))
            {
                return;
            }
            using FeatureClass featureClass = Geodatabase.OpenDataset<FeatureClass>(featureClassName);
            using RowCursor rowCursor = SearchingATable(featureClass, oidsSelected);
            while (rowCursor.MoveNext())
            {
                // Rows with a non-integer Id, or whose object is not an IFlaeche, are skipped
                // without error.
                if (rowCursor.Current["Id"] is int id)
                {
                    if (ExtranSystem.GetById(id) is IFlaeche flaecheDO)
                        selectedFlaechen.Add(flaecheDO);
                }
            }
        }
    }
}
