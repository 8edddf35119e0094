/*
 * Clips an input raster to the shapes of a feature class and writes the result as a new raster
 * using the management.Clip geoprocessing tool. ClipAsync builds a single-use Clip object that
 * holds the arguments. Its Execute runs the tool, with Callback forwarding progress positions to
 * the progressor. If the tool fails, its error texts are gathered into one exception message.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core.Geoprocessing;
using FogProModule.Common.ProgressBars;
using System.Text;

namespace FogProModule.Common.GeoprocessingMethods
{
    internal static class ManagementRaster
    {
        public static async Task ClipAsync(string inputRasterPath, FeatureClass clipFeatureClass, string outputRasterPath, object noDataValue, IFogProProgressor? p = null)
        {
            var t = new Clip(inputRasterPath, clipFeatureClass, outputRasterPath, noDataValue, p);
            await t.Execute();
        }

        private class Clip
        {
            private readonly string _inputRasterPath;
            private readonly FeatureClass _clipFeatureClass;
            private readonly string _outputRasterPath;
            private readonly object _noDataValue;
            private readonly IFogProProgressor _progressor;

            public Clip(string inputRasterPath, FeatureClass clipFeatureClass, string outputRasterPath, object noDataValue, IFogProProgressor? progressor)
            {
                // A missing progressor is replaced with a DummyProgressor so that Callback never
                // has to check for null.
                if (progressor == null) progressor = new DummyProgressor();
                _inputRasterPath = inputRasterPath;
                _clipFeatureClass = clipFeatureClass;
                _outputRasterPath = outputRasterPath;
                _noDataValue = noDataValue;
                _progressor = progressor;
                // Sets a range of 100 steps; the positions the tool reports through Callback are
                // applied directly against this range.
                _progressor.PrepareOwnTask(100L);
            }

            public async Task Execute(GPExecuteToolFlags? flags = null)
            {
                // A null flags argument falls back to GeneralGeoprocessingFlags.Default.
                var executeFlags = flags ?? GeneralGeoprocessingFlags.Default;
                var parameters = GetParameters();
                var toolName = "management.Clip";
                var result = await Geoprocessing.ExecuteToolAsync(toolName, parameters, null, CancellationToken.None, Callback, executeFlags);
                if (result.IsFailed)
                {
                    var sb = new StringBuilder();
                    sb.AppendLine($"{toolName} failed");
                    sb.AppendLine();
                    foreach (IGPMessage message in result.ErrorMessages)
                    {
                        sb.AppendLine(message.Text);
                    }

                    throw new Exception(sb.ToString());
                }
            }

            private IReadOnlyList<string> GetParameters()
            {
                // Arguments are positional. "#" leaves the clip rectangle at its default, so the
                // template features set the extent. "ClippingGeometry" cuts to the feature shapes
                // rather than just their extent.
                return Geoprocessing.MakeValueArray(
                    _inputRasterPath,
                    "#",
                    _outputRasterPath,
                    _clipFeatureClass,
                    _noDataValue,
                    "ClippingGeometry",
                    "NO_MAINTAIN_EXTENT");
            }

            private void Callback(string eventName, object o)
            {
                // Only progress-position events are handled; message and other events are ignored.
                if (eventName == "OnProgressPos")
                {
                    // Assumes the event payload is an int. Zero or negative positions are skipped,
                    // so the bar never moves backwards to 0.
                    var progress = (int)o;
                    if (progress > 0)
                    {
                        _progressor.SetPosition(progress);
                    }
                }
            }
        }

    }

}
