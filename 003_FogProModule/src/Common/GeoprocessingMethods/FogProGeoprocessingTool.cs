/*
 * Base class for running one geoprocessing tool and opening its output dataset. A subclass
 * supplies the tool name and parameters. The constructor stores the output geodatabase, name and
 * full path and prepares a 100-step progressor, and Execute then runs the tool, forwards progress,
 * logs and throws on failure, and opens the result by name.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core.Geoprocessing;
using FogProModule.Common.ProgressBars;
using System.Collections.Generic;

namespace FogProModule.Common.GeoprocessingMethods
{
    internal abstract class FogProGeoprocessingTool<T> where T : Dataset
    {
        protected readonly Geodatabase _gdb;
        protected readonly string _name;
        private readonly IFogProProgressor _progressor;
        protected readonly string _outputPath;

        protected abstract IReadOnlyList<string> GetParameters();

        protected abstract string ToolName { get; }

        protected FogProGeoprocessingTool(Geodatabase outputGeodatabase, string outputName, IFogProProgressor? progressor = null)
        {
            // A missing progressor becomes a DummyProgressor, so Callback never needs a null
            // check.
            progressor ??= new DummyProgressor();
            _gdb = outputGeodatabase;
            _name = outputName;
            _outputPath = Path.Combine(outputGeodatabase.GetPath().LocalPath, outputName);
            _progressor = progressor;
            _progressor.PrepareOwnTask(100);
        }

        public async Task<T> Execute(GPExecuteToolFlags? flags = null)
        {
            GPExecuteToolFlags executeFlags = flags ?? GeneralGeoprocessingFlags.Default;
            // Parameters are built here rather than in the constructor, so the subclass fields
            // assigned after the base constructor are already set.
            var parameters = GetParameters();
            var environment = GetEnvironment();
            GPToolExecuteEventHandler callback = Callback;

            var result = await Geoprocessing.ExecuteToolAsync(ToolName, parameters, environment, null, callback, executeFlags);

            var errorMessage = string.Empty;
            IGPMessage firstError = result.ErrorMessages.FirstOrDefault();
            if (firstError != null)
            {
                errorMessage = firstError.Text;
            }

            if (result.IsFailed)
            {
                foreach (var message in result.ErrorMessages)
                {
                    Evdania.IO.Logger.Log.Message(
                        $"Geoprocessing Error: Code = {message.ErrorCode}: {message.Text}");
                }

                // The text of the first error, if any, is appended directly after " failed".
                throw new Exception(ToolName + " failed" + errorMessage);
            }

            return _gdb.OpenDataset<T>(_name);
        }

        protected virtual IReadOnlyList<KeyValuePair<string, string>> GetEnvironment()
        {
            // Null leaves the environment settings at the framework's defaults, and subclasses can
            // override this to supply their own.
            return null;
        }

        private void Callback(string eventName, object o)
        {
            if (eventName == "OnProgressPos")
            {
                var progressValue = (int)o;
                if (progressValue > 0)
                {
                    _progressor.SetPosition(progressValue);
                }
            }
        }

        protected string GetWrappedPath(Dataset dataset)
        {
            return $"\"{dataset.GetPath()}\""
                .Replace("file:///", string.Empty)
                .Replace("/", "\\");
        }
    }
}
