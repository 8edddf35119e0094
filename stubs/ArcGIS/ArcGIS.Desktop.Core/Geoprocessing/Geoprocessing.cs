// Stands in for ArcGIS.Desktop.Core.Geoprocessing of the ArcGIS Pro SDK: runs the named system tools on the stand-in data with NetTopologySuite and reports the result.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;

namespace ArcGIS.Desktop.Core.Geoprocessing
{
    [Flags]
    public enum GPExecuteToolFlags
    {
        None = 0,
        AddOutputsToMap = 1,
        RefreshProjectItems = 2,
        AddToHistory = 4,
        GPThread = 8,
        Default = AddOutputsToMap | RefreshProjectItems | AddToHistory,
    }

    /// <summary>Receives the progress events of a running tool ("OnProgressPos" with an int from 0 to 100, "OnMessage" with the text).</summary>
    public delegate void GPToolExecuteEventHandler(string eventName, object o);

    public interface IGPMessage
    {
        int Type { get; }

        int ErrorCode { get; }

        string Text { get; }
    }

    public interface IGPResult
    {
        bool IsFailed { get; }

        long ErrorCode { get; }

        IEnumerable<IGPMessage> Messages { get; }

        IEnumerable<IGPMessage> ErrorMessages { get; }

        /// <summary>The first output value (usually the output path).</summary>
        string ReturnValue { get; }

        IReadOnlyList<string> Values { get; }
    }

    public static class Geoprocessing
    {
        /// <summary>
        /// Only the tools listed here run; any other tool name gives a failed result, unlike ArcGIS
        /// Pro, which offers many more system tools.
        /// </summary>
        private static readonly Dictionary<string, Action<GPTool>> Tools = new Dictionary<string, Action<GPTool>>(StringComparer.OrdinalIgnoreCase)
        {
            ["analysis.Clip"] = VectorTools.Clip,
            ["analysis.Intersect"] = VectorTools.Intersect,
            ["analysis.Union"] = VectorTools.Union,
            ["analysis.Buffer"] = VectorTools.Buffer,
            ["analysis.SpatialJoin"] = VectorTools.SpatialJoin,
            ["analysis.Select"] = VectorTools.Select,
            ["analysis.CountOverlappingFeatures"] = VectorTools.CountOverlappingFeatures,
            ["analysis.RemoveOverlapMultiple"] = VectorTools.RemoveOverlapMultiple,
            ["conversion.ExportFeatures"] = VectorTools.ExportFeatures,
            ["conversion.RasterToPolygon"] = RasterTools.RasterToPolygon,
            ["management.CreateFileGDB"] = ManagementTools.CreateFileGDB,
            ["management.CreateFeatureclass"] = ManagementTools.CreateFeatureclass,
            ["management.AddField"] = ManagementTools.AddField,
            ["management.DeleteField"] = ManagementTools.DeleteField,
            ["management.Delete"] = ManagementTools.Delete,
            ["management.MultipartToSinglepart"] = VectorTools.MultipartToSinglepart,
            ["management.MinimumBoundingGeometry"] = VectorTools.MinimumBoundingGeometry,
            ["management.Clip"] = RasterTools.Clip,
            ["management.CreateRasterDataset"] = RasterTools.CreateRasterDataset,
            ["management.MosaicToNewRaster"] = RasterTools.MosaicToNewRaster,
            // These change only how things are drawn or found; the stand-in draws nothing.
            ["management.BuildPyramids"] = tool => { },
            ["management.AddSpatialIndex"] = tool => { },
            ["management.ApplySymbologyFromLayer"] = tool => { },
        };

        /// <summary>
        /// Turns the arguments into tool parameter strings: datasets become their paths, lists become
        /// ";"-separated values, numbers use the invariant culture, null becomes an empty string.
        /// </summary>
        public static IReadOnlyList<string> MakeValueArray(params object[] args)
        {
            if (args == null)
            {
                return new List<string> { string.Empty };
            }
            return args.Select(ValueText).ToList();
        }

        /// <summary>
        /// Runs a tool on the parameters (in the tool's own order), on the caller's thread, so the tool's
        /// reads and writes keep the caller's order. A tool that fails, an unknown tool, or a cancelled run
        /// give a failed result; no exception reaches the caller.
        /// </summary>
        public static Task<IGPResult> ExecuteToolAsync(string toolPath, IEnumerable<string> values,
            IEnumerable<KeyValuePair<string, string>> environments = null, CancellationToken? cancelToken = null,
            GPToolExecuteEventHandler callBack = null, GPExecuteToolFlags flags = GPExecuteToolFlags.Default)
        {
            var parameters = values?.ToList() ?? new List<string>();
            // The environments argument is never read here, so settings such as an output
            // coordinate system or overwrite output have no effect, unlike ArcGIS Pro, which
            // applies them to the run.
            var result = Run(toolPath, parameters, callBack, cancelToken ?? CancellationToken.None);
            // Of the flags only AddOutputsToMap acts in this stub; RefreshProjectItems,
            // AddToHistory and GPThread change nothing here, unlike ArcGIS Pro, where they refresh
            // project items, record the run in the history and choose the thread the tool runs on.
            if (!result.IsFailed && (flags & GPExecuteToolFlags.AddOutputsToMap) != 0 && AddOutputToMap != null)
            {
                foreach (var output in result.Values.Where(v => ItemFactory.Instance.CanGetDataset(ItemFactory.Instance.Create(v))))
                {
                    AddOutputToMap(output);
                }
            }
            return Task.FromResult<IGPResult>(result);
        }

        /// <summary>Set by the mapping part: shows an output dataset (by its path) in the active map unless a member there shows it already.</summary>
        internal static Action<string> AddOutputToMap { get; set; }

        private static GPResult Run(string toolPath, List<string> parameters, GPToolExecuteEventHandler callBack, CancellationToken cancelToken)
        {
            if (toolPath == null || !Tools.TryGetValue(toolPath, out var run))
            {
                return GPResult.Failure(toolPath, 000816, "The tool " + toolPath + " is not valid.");
            }
            var tool = new GPTool(toolPath, parameters, callBack, cancelToken);
            try
            {
                tool.Progress(0);
                run(tool);
                tool.Progress(100);
                return GPResult.Success(tool);
            }
            catch (OperationCanceledException)
            {
                return GPResult.Failure(toolPath, 000000, "The tool " + toolPath + " was cancelled.");
            }
            catch (Exception e)
            {
                return GPResult.Failure(toolPath, 999999, "ERROR 999999: " + toolPath + ": " + e.Message);
            }
        }

        private static string ValueText(object value)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case string text:
                    return text;
                case Dataset dataset:
                    return dataset.GetPath().LocalPath;
                case Uri uri:
                    return uri.IsFile ? uri.LocalPath : uri.ToString();
                case SpatialReference spatialReference:
                    return spatialReference.Wkid > 0 ? spatialReference.Wkid.ToString(CultureInfo.InvariantCulture) : spatialReference.Wkt ?? string.Empty;
                case Geometry geometry:
                    return geometry.ToString();
                case bool flag:
                    return flag ? "true" : "false";
                case IFormattable number:
                    return number.ToString(null, CultureInfo.InvariantCulture);
                case IEnumerable items:
                    return string.Join(";", items.Cast<object>().Select(ValueText));
                default:
                    return value.ToString();
            }
        }
    }

    internal sealed class GPMessage : IGPMessage
    {
        public GPMessage(int type, int errorCode, string text)
        {
            Type = type;
            ErrorCode = errorCode;
            Text = text;
        }

        public int Type { get; }

        public int ErrorCode { get; }

        public string Text { get; }

        public override string ToString() => Text;
    }

    internal sealed class GPResult : IGPResult
    {
        private const int InfoType = 0;
        private const int ErrorType = 2;

        private GPResult(bool failed, long errorCode, List<IGPMessage> messages, IReadOnlyList<string> values)
        {
            IsFailed = failed;
            ErrorCode = errorCode;
            Messages = messages;
            Values = values;
        }

        public bool IsFailed { get; }

        public long ErrorCode { get; }

        public IEnumerable<IGPMessage> Messages { get; }

        public IEnumerable<IGPMessage> ErrorMessages => Messages.Where(m => m.Type == ErrorType).ToList();

        public string ReturnValue => Values.FirstOrDefault() ?? string.Empty;

        public IReadOnlyList<string> Values { get; }

        public static GPResult Success(GPTool tool)
            => new GPResult(false, 0, new List<IGPMessage> { new GPMessage(InfoType, 0, "Succeeded " + tool.Name) }, tool.Outputs);

        public static GPResult Failure(string toolName, int code, string text)
            => new GPResult(true, code, new List<IGPMessage> { new GPMessage(ErrorType, code, text), new GPMessage(ErrorType, code, "Failed to execute (" + toolName + ").") }, new List<string>());
    }
}
