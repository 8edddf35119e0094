/*
 * Runs ArcGIS Pro overlay analysis tools and returns their outputs, opened from the target
 * geodatabase. Intersect and Union go through private FogProGeoprocessingTool subclasses, which
 * supply only the tool name and parameters and reuse the base class's execute, log and open steps.
 * Count Overlapping Features, Spatial Join and Remove Overlap Multiple build their parameters
 * inline but follow the same order of steps: make a value array, forward positive progress
 * positions to the progressor, log every error and throw on failure, then open the output by name.
 * Output names are combined with the geodatabase's local path, so each name must be a valid
 * dataset name inside it.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core.Geoprocessing;
using FogProModule.Common.ProgressBars;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FogProModule.Common.GeoprocessingMethods
{
    internal static class AnalysisOverlay
    {
        /// <summary>
        /// Intersect's OnlyFid starts true and is set here to the inverse of withAttributeData, so
        /// by default the output carries only the input FIDs, while passing true leaves the join
        /// attributes at the tool's default.
        /// </summary>
        public static async Task<FeatureClass> GetIntersectionAsync(FeatureClass firstFeatureClass, FeatureClass secondFeatureClass, Geodatabase outputGeodatabase, string outputFeatureClassName, bool withAttributeData = false, IFogProProgressor? progressor = null)
        {
            var tool = new Intersect(firstFeatureClass, secondFeatureClass, outputGeodatabase, outputFeatureClassName, progressor)
            {
                OnlyFid = !withAttributeData
            };
            return await tool.Execute();
        }

        public static async Task<FeatureClass> GetUnionAsync(FeatureClass firstFeatureClass, FeatureClass secondFeatureClass, Geodatabase outputGeodatabase, string outputFeatureClassName, IFogProProgressor? progressor = null)
        {
            // Union always runs with ONLY_FID, so its output carries only the FID fields of both
            // inputs, and there is no option to keep other attributes.
            var tool = new Union(firstFeatureClass, secondFeatureClass, outputGeodatabase, outputFeatureClassName, progressor);
            return await tool.Execute();
        }

        /// <summary>
        /// Counts overlapping features and returns the output feature class and the additional output table.
        /// </summary>
        public static async Task<OperlapCountOutput> GetCountOverlappingFeatures(List<FeatureClass> inputFeatureClasses, Geodatabase workspace, string outputFeatureClassName, string additionalOutputTableName, IFogProProgressor? p = null)
        {
            // A missing progressor is replaced by a DummyProgressor, so the callback below can
            // call it without a null check.
            if (p == null)
            {
                p = new DummyProgressor();
            }

            // Sets up a 100-step task, and the tool's OnProgressPos values are forwarded unscaled
            // against that range.
            p.PrepareOwnTask(100);

            var workspacePath = workspace.GetPath().LocalPath;
            var outputFeatureClassPath = Path.Combine(workspacePath, outputFeatureClassName);
            var additionalOutputTablePath = Path.Combine(workspacePath, additionalOutputTableName);
            // The minimum overlap count: with 2, only areas covered by at least two input features
            // are written, and areas covered by a single feature are left out.
            const int outputOverlaps = 2;

            // Convert from List to IEnumerable<object>, which is nessesary to pass to Geoprocessing.MakeValueArray.
            var layers = new List<object>();
            layers.AddRange(inputFeatureClasses);

            // The values follow the tool's parameter order: input features, output feature class,
            // minimum overlap count and output overlap table, with both outputs given as full
            // paths inside the workspace.
            var parameters = Geoprocessing.MakeValueArray(layers, outputFeatureClassPath, outputOverlaps, additionalOutputTablePath);
            var flags = GeneralGeoprocessingFlags.Default;
            void Callback(string eventName, object o)
            {
                if (eventName == "OnProgressPos")
                {
                    var progressValue = (int)o;

                    // Zero or negative positions are not forwarded, so the progressor keeps its
                    // last positive position.
                    if (progressValue > 0)
                    {
                        p.SetPosition(progressValue);
                    }
                }
            }

            var toolName = "analysis.CountOverlappingFeatures";
            var result = await Geoprocessing.ExecuteToolAsync(toolName, parameters, null, null, Callback, flags);
            // Every error message goes to the log before the throw, because the exception text
            // itself names only the tool and carries none of the tool's messages.
            if (result.IsFailed)
            {
                foreach (var message in result.ErrorMessages)
                {
                    Evdania.IO.Logger.Log.Message(
                        $"Geoprocessing Error: Code = {message.ErrorCode}: {message.Text}");
                }

                throw new Exception("CountOverlappingFeatures failed");
            }

            // Both outputs are opened by their bare names, which match the paths built from the
            // same workspace above.
            var outputFeatureClass = workspace.OpenDataset<FeatureClass>(outputFeatureClassName);
            var additionalOutputTable = workspace.OpenDataset<Table>(additionalOutputTableName);

            return new OperlapCountOutput(outputFeatureClass, additionalOutputTable);
        }

        public static async Task<FeatureClass> GetSpatialJoinAsync(FeatureClass targetFeatureClass, FeatureClass joinFeatureClass, Geodatabase outputGeodatabase, string outputFeatureClassName, JoinOperationType joinOperation, bool keepAll, SpatialJoinMatchOptionType matchOption, IFogProProgressor? p = null)
        {
            if (p == null)
            {
                p = new DummyProgressor();
            }

            p.PrepareOwnTask(100);

            var outputFeatureClassPath = Path.Combine(outputGeodatabase.GetPath().LocalPath, outputFeatureClassName);
            // An unsupported enum value throws ArgumentException before any tool runs, and the
            // same holds for the match option below.
            var joinOption = GetJoinOperationText(joinOperation);
            // KEEP_ALL keeps target features that have no match, with empty join fields, and
            // KEEP_COMMON drops them.
            var joinType = keepAll ? "KEEP_ALL" : "KEEP_COMMON";
            // An empty value leaves the field mapping at the tool's default.
            const string fieldMapping = "";
            var matchType = GetMatchTypeText(matchOption);
            // The values follow the Spatial Join parameter order: target, join features, output,
            // join operation, join type, field mapping and match option.
            var parameters = Geoprocessing.MakeValueArray(targetFeatureClass, joinFeatureClass, outputFeatureClassPath, joinOption, joinType, fieldMapping, matchType);
            var flags = GeneralGeoprocessingFlags.Default;
            void Callback(string eventName, object o)
            {
                if (eventName == "OnProgressPos")
                {
                    var progressValue = (int)o;

                    if (progressValue > 0)
                    {
                        p.SetPosition(progressValue);
                    }
                }
            }

            var toolName = "analysis.SpatialJoin";
            var result = await Geoprocessing.ExecuteToolAsync(toolName, parameters, null, null, Callback, flags);
            if (result.IsFailed)
            {
                foreach (var message in result.ErrorMessages)
                {
                    Evdania.IO.Logger.Log.Message(
                        $"Geoprocessing Error: Code = {message.ErrorCode}: {message.Text}");
                }

                throw new Exception("Spatial join failed");
            }

            return outputGeodatabase.OpenDataset<FeatureClass>(outputFeatureClassName);
        }

        public static async Task<FeatureClass> RemoveOverlapsAsync(List<FeatureClass> inputFeatureClasses, Geodatabase outputGeodatabase, string outputFeatureClassName, IFogProProgressor? p = null)
        {
            if (p == null)
            {
                p = new DummyProgressor();
            }

            var outputFeatureClassPath = Path.Combine(outputGeodatabase.GetPath().LocalPath, outputFeatureClassName);
            const string outputConversion = "THIESSEN"; // use the thiessen method for the conversion.
            const string outputLayer = "ALL";

            // The list of feature classes is passed as the multi-value input, followed by the
            // output path, the conversion method and the output option.
            var parameters = Geoprocessing.MakeValueArray(inputFeatureClasses, outputFeatureClassPath, outputConversion, outputLayer);
            var flags = GeneralGeoprocessingFlags.Default;
            void Callback(string eventName, object o)
            {
                if (eventName == "OnProgressPos")
                {
                    var progressValue = (int)o;

                    if (progressValue > 0)
                    {
                        p.SetPosition(progressValue);
                    }
                }
            }

            var toolName = "analysis.RemoveOverlapMultiple";
            var result = await Geoprocessing.ExecuteToolAsync(toolName, parameters, null, null, Callback, flags);
            if (result.IsFailed)
            {
                foreach (var message in result.ErrorMessages)
                {
                    Evdania.IO.Logger.Log.Message(
                        $"Geoprocessing Error: Code = {message.ErrorCode}: {message.Text}");
                }

                throw new Exception("RemoveOverlapMultiple failed");
            }

            return outputGeodatabase.OpenDataset<FeatureClass>(outputFeatureClassName);
        }

        /// <summary>
        /// Maps the join enum to the tool keyword; for example, OneToMany gives JOIN_ONE_TO_MANY.
        /// Any other value throws ArgumentException with the parameter name as its message.
        /// </summary>
        private static string GetJoinOperationText(JoinOperationType type)
        {
            return type switch
            {
                JoinOperationType.OneToOne => "JOIN_ONE_TO_ONE",
                JoinOperationType.OneToMany => "JOIN_ONE_TO_MANY",
                _ => throw new ArgumentException(nameof(type))
            };
        }

        /// <summary>
        /// Maps the match enum to the tool keyword; for example, LargestOverlap gives
        /// LARGEST_OVERLAP. Any other value throws ArgumentException.
        /// </summary>
        private static string GetMatchTypeText(SpatialJoinMatchOptionType type)
        {
            return type switch
            {
                SpatialJoinMatchOptionType.Closest => "CLOSEST",
                SpatialJoinMatchOptionType.LargestOverlap => "LARGEST_OVERLAP",
                SpatialJoinMatchOptionType.Intersect => "INTERSECT",
                _ => throw new ArgumentException(nameof(type))
            };
        }

        /// <summary>
        /// Wraps the Intersect tool for exactly two inputs, and the base class's Execute opens the
        /// result as a FeatureClass.
        /// </summary>
        private class Intersect : FogProGeoprocessingTool<FeatureClass>
        {
            private readonly FeatureClass _firstFeatureClass;
            private readonly FeatureClass _secondFeatureClass;

            public bool OnlyFid { get; set; } = true;

            public Intersect(FeatureClass firstFeatureClass, FeatureClass secondFeatureClass, Geodatabase outputGeodatabase, string outputName, IFogProProgressor? progressor = null) : base(outputGeodatabase, outputName, progressor)
            {
                _firstFeatureClass = firstFeatureClass;
                _secondFeatureClass = secondFeatureClass;
            }

            protected override IReadOnlyList<string> GetParameters()
            {
                // Each input path is quoted by GetWrappedPath, and the two are then joined into
                // one multi-value input.
                var inFeatures = Geoprocessing.MakeValueArray(GetWrappedPath(_firstFeatureClass), GetWrappedPath(_secondFeatureClass));
                // An empty third value leaves the join attributes at the tool's default.
                return Geoprocessing.MakeValueArray(inFeatures, _outputPath, OnlyFid ? "ONLY_FID" : string.Empty);
            }

            protected override string ToolName => "analysis.Intersect";
        }

        /// <summary>
        /// Uses the same two-input pattern as Intersect, but the FID-only join is fixed rather than
        /// optional.
        /// </summary>
        private class Union : FogProGeoprocessingTool<FeatureClass>
        {
            private readonly FeatureClass _firstFeatureClass;
            private readonly FeatureClass _secondFeatureClass;

            public Union(FeatureClass firstFeatureClass, FeatureClass secondFeatureClass, Geodatabase outputGeodatabase, string outputName, IFogProProgressor? progressor = null) : base(outputGeodatabase, outputName, progressor)
            {
                _firstFeatureClass = firstFeatureClass;
                _secondFeatureClass = secondFeatureClass;
            }

            protected override IReadOnlyList<string> GetParameters()
            {
                var inFeatures = Geoprocessing.MakeValueArray(GetWrappedPath(_firstFeatureClass), GetWrappedPath(_secondFeatureClass));
                return Geoprocessing.MakeValueArray(inFeatures, _outputPath, "ONLY_FID");
            }

            protected override string ToolName => "analysis.Union";
        }
    }
}
