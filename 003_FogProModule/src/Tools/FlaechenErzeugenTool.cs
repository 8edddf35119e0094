/*
 * Splits selected catchment polygons into an impervious and a pervious area each and creates both
 * as new area entities. ExecuteAsync runs ExecuteInner on the queued task between the project's
 * BeforeExtranOperation and AfterExtranOperation calls, with progress weighted 10 to 1. For each
 * catchment, ExecuteInner takes the imperviousness percentage from a global setting or from the
 * feature, optionally deletes or trims existing areas inside it, then finds by bisection an inward
 * buffer whose area matches that share. The inner polygon becomes the impervious area (_B), the
 * ring left around it the pervious one (_U).
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using FogProModule.Common.ProgressBars;
using FogProModule.Proxies;
using Evdania.Extran.Data.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FogProModule.Project;
using Task = System.Threading.Tasks.Task;
using FogProModule.Common.GeometryUtils;

namespace FogProModule.Tools
{
    internal class FlaechenErzeugenTool
    {
        /// <summary>
        /// When true, BefestigungsgradGlobal, a percentage, replaces each catchment's own
        /// Befestigungsgrad value.
        /// </summary>
        public bool UseBefestigungsgradGlobal { get; internal set; } = false;
        public int BefestigungsgradGlobal { get; set; } = 0;
        /// <summary>
        /// Runoff parameter sets for the impervious and pervious areas; Regenschreiber is assigned
        /// to both.
        /// </summary>
        public AbflussParameterDO AbflussparameterBef { get; internal set; }
        public AbflussParameterDO AbflussparameterUnbef { get; internal set; }
        public RegenschreiberDO Regenschreiber { get; internal set; }

        /// <summary>
        /// When true, existing areas inside each processed catchment are deleted or trimmed before
        /// its new pair is created.
        /// </summary>
        public bool VorhandeneEinzelflaechenEntfernen { get; internal set; }

        public async Task ExecuteAsync(IReadOnlyList<long> oids)
        {
            using var mainProgressor = new RootProgressor(Properties.Resources.FlaechenErzeugenTitle);

            await await QueuedTaskProxy.Run(async () =>
            {
                // Weights 10 to 1: creating the areas counts as ten times the work of
                // AfterExtranOperation.
                mainProgressor.PrepareWeightedTaskSharing([10, 1]);

                await ProjectRepository.Instance.CurrentProject.BeforeExtranOperation();

                ExecuteInner(oids, mainProgressor.GetNextChild());

                await ProjectRepository.Instance.CurrentProject.AfterExtranOperation(Properties.Resources.FlaechenErzeugenTitle, mainProgressor.GetNextChild());
            }, mainProgressor);
        }

        private void ExecuteInner(IReadOnlyList<long> oids, IFogProProgressor p)
        {
            var einzugsflaechenLayer = ProjectRepository.Instance.CurrentProject.FogProMap.GetFeatureLayerByClassName("GipsEinzugsflaecheDO");
            var geodatabase = ProjectRepository.Instance.CurrentProject.EsriGeodatabase;
            // Dataset names are class names minus their last two characters, so FlaecheDO opens
            // Flaeche. Without both the catchment layer and the area dataset nothing is done.
            using var flaechenClass = geodatabase.OpenDataset<FeatureClass>(nameof(FlaecheDO)[..^2]);
            if (einzugsflaechenLayer is null || flaechenClass is null)
            {
                return;
            }
            var geodatabaseEinzugsflaechen = ProjectRepository.Instance.CurrentProject.EsriGeodatabase;
            using var featureClass = geodatabaseEinzugsflaechen.OpenDataset<FeatureClass>("GipsEinzugsflaecheDO"[..^2]);

            using var featureClassDefinition = featureClass.GetDefinition();
            var shapeIndex = featureClassDefinition.FindField(featureClassDefinition.GetShapeField());
            var nameIndex = featureClassDefinition.FindField("Name");
            var befestigungsgradIndex = featureClassDefinition.FindField("Befestigungsgrad");
            // Only the passed ObjectIDs that are catchments (IsEinzugsflaeche = 1) are processed.
            var qf = new ArcGIS.Core.Data.QueryFilter
            {
                ObjectIDs = oids,
                WhereClause = "IsEinzugsflaeche = 1",
            };

            var cursor = einzugsflaechenLayer.Search(qf);

            var extranSystem = ProjectRepository.Instance.CurrentProject.ExtranSystem;
            p.PrepareOwnTask(featureClass.GetCount(qf));

            while (cursor.MoveNext())
            {
                p.Step();

                double befestigungsgradDecimal;
                if (UseBefestigungsgradGlobal)
                {
                    // The percentage becomes a fraction: 35 gives 0.35.
                    befestigungsgradDecimal = (double)BefestigungsgradGlobal / 100;
                }
                else
                {
                    befestigungsgradDecimal = (double)cursor.Current[befestigungsgradIndex] / 100;
                }

                // A fraction outside 0..1, that is a percentage below 0 or above 100, skips the
                // catchment without creating anything.
                if (befestigungsgradDecimal < 0 || befestigungsgradDecimal > 1)
                {
                    continue;
                }

                if (cursor.Current[shapeIndex] is not Polygon polygon)
                {
                    continue;
                }

                // Clipping runs before the new pair is created, so the catchment's own new areas
                // are not touched by it.
                if (VorhandeneEinzelflaechenEntfernen)
                {
                    ExecuteClipBestehendeEinzelflaechen(polygon);
                }

                var area = polygon.Area;
                // Example: a catchment of 10,000 at 35 % aims at 3,500 for the impervious part,
                // accepted within a tolerance of 1 % of the catchment, here 100.
                var targetArea = area * befestigungsgradDecimal;

                var polyBef = BufferToTargetArea(polygon, targetArea, area * 0.01) as Polygon;
                // The pervious part is what the inset leaves of the catchment, so the two parts
                // together cover it without overlapping.
                var polyUnbef = GeometryEngine.Instance.Difference(polygon, polyBef) as Polygon;

                var converter = new NetTopoGeometryConverter();

                // A part that is null or has no area produces no entity.
                if (polyBef is not null && polyBef.Area > 0)
                {
                    var bef = extranSystem.CreateEntity<FlaecheDO>();
                    bef.IstPolygonalflaeche = true;
                    bef.Geometry = converter.GetNetTopoMultiPolygonFromEsriPolygon(polyBef);
                    // Groesse in hectares from square meters: 3,500 gives 0.35.
                    bef.Groesse = bef.Geometry.Area * 0.0001;
                    // Both names come from the catchment's name, with _B for the impervious and _U
                    // for the pervious part.
                    bef.Name = $"{cursor.Current[nameIndex]}_B";
                    bef.Flaechentyp = EFlaechentyp.Befestigt;
                    bef.Kommentar = string.Format(Properties.Resources.FlaechenErstellenErzeugtAusEinzugsflaechen, cursor.Current[nameIndex]);
                    bef.ParametersatzRef = AbflussparameterBef;
                    bef.RegenschreiberRef = Regenschreiber;
                }

                if (polyUnbef is not null && polyUnbef.Area > 0)
                {
                    var unBef = extranSystem.CreateEntity<FlaecheDO>();
                    unBef.IstPolygonalflaeche = true;
                    unBef.Geometry = converter.GetNetTopoMultiPolygonFromEsriPolygon(polyUnbef);
                    unBef.Groesse = unBef.Geometry.Area * 0.0001;
                    unBef.Name = $"{cursor.Current[nameIndex]}_U";
                    unBef.Flaechentyp = EFlaechentyp.Unbefestigt;
                    unBef.Kommentar = string.Format(Properties.Resources.FlaechenErstellenErzeugtAusEinzugsflaechen, cursor.Current[nameIndex]);
                    unBef.ParametersatzRef = AbflussparameterUnbef;
                    unBef.RegenschreiberRef = Regenschreiber;
                }
            }
        }

        /// <summary>
        /// Removes existing areas from one catchment. Areas without polygon geometry are deleted
        /// when their stored centroid lies inside the catchment and are kept when either coordinate
        /// is missing. Polygon areas are deleted when the catchment covers all of them, cut down to
        /// the part outside it when it covers some, and deleted when the cut leaves nothing.
        /// </summary>
        private void ExecuteClipBestehendeEinzelflaechen(Polygon einzugsflaeche)
        {
            var converter = new NetTopoGeometryConverter();
            var flaechen = ProjectRepository.Instance.CurrentProject.ExtranSystem.GetList<FlaecheDO>();
            foreach (var flaeche in flaechen)
            {
                if (!flaeche.Polygonflaeche)
                {
                    if (flaeche.GeomSchwerpunktXKoordinate.HasValue && flaeche.GeomSchwerpunktYKoordinate.HasValue)
                    {
                        double x = flaeche.GeomSchwerpunktXKoordinate.Value;
                        double y = flaeche.GeomSchwerpunktYKoordinate.Value;
                        // The point is built in the catchment's spatial reference, so the stored
                        // coordinates are read as being in it.
                        var schwerpunkt = MapPointBuilderEx.CreateMapPoint(x, y, einzugsflaeche.SpatialReference);
                        if (GeometryEngine.Instance.Contains(einzugsflaeche, schwerpunkt))
                        {
                            ProjectRepository.Instance.CurrentProject.ExtranSystem.Delete(flaeche);
                        }
                    }
                }
                else
                {
                    if (flaeche.Geometry == null)
                    {
                        continue;
                    }

                    // Built with the catchment's spatial reference so the intersection and
                    // difference work on both in one reference.
                    var esriFlaeche = converter.GetEsriPolygonFromNetTopoMultiPolygon(flaeche.Geometry, einzugsflaeche.SpatialReference);
                    var intersection = GeometryEngine.Instance.Intersection(einzugsflaeche, esriFlaeche) as Polygon;
                    if(intersection is not null && !intersection.IsEmpty)
                    {
                        // An intersection as large as the area itself means the catchment covers
                        // it completely.
                        if (intersection.Area >= esriFlaeche.Area)
                        {
                            ProjectRepository.Instance.CurrentProject.ExtranSystem.Delete(flaeche);
                        }
                        else
                        {
                            var difference = GeometryEngine.Instance.Difference(esriFlaeche, einzugsflaeche) as Polygon;
                            if(difference is not null && difference.Area > 0)
                            {
                                flaeche.Geometry = converter.GetNetTopoMultiPolygonFromEsriPolygon(difference);
                            }
                            else
                            {
                                ProjectRepository.Instance.CurrentProject.ExtranSystem.Delete(flaeche);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bisects the inset distance d between 0 and the extent's width plus height, which exceeds
        /// any inset that still leaves area. An area that is too large moves low up to d; one too
        /// small or emptied moves high down to d. It returns the first inset within tolerance of
        /// the target, otherwise the last one tried after maxIterations, which may be null or
        /// empty.
        /// </summary>
        private Geometry BufferToTargetArea(Geometry geometry, double targetArea,double tolerance, int maxIterations = 30)
        {
            double low = 0.0;
            double high = geometry.Extent.Width + geometry.Extent.Height; // Obergrenze sehr groß
            int iterations = 0;
            Polygon resultPoly = null;

            while (iterations < maxIterations)
            {
                // Example for a 100 by 100 square aiming at 3,500 with tolerance 100: d = 100 and
                // 50 empty it, 25 gives 2,500, 12.5 gives 5,625, 18.75 gives 3,906.25, 21.875
                // gives 3,164.06, and 20.3125 gives 3,525.39, which is returned.
                double d = (low + high) / 2;

                var buffered = GeometryEngine.Instance.Buffer(geometry, -d) as Polygon; // negativ = Inset
                // Kept even when null or empty, so running out of iterations right after a
                // collapse returns that result.
                resultPoly = buffered;

                if (buffered == null || buffered.Area <= 0)
                {
                    // Geometrie wurde vollständig weggepuffert → d zu groß
                    high = d;
                    iterations++;
                    continue;
                }

                var currentArea = buffered.Area;
                var difference = currentArea - targetArea;

                if (Math.Abs(difference) <= tolerance)
                {
                    return buffered;
                }

                if (difference > 0)
                {
                    low = d; // Fläche zu groß → weiter reinpuffern
                }
                else
                {
                    high = d; // Fläche zu klein → weniger puffern
                }
                iterations++;
            }

            return resultPoly;
        }
    }
}
