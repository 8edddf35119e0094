// Stands in for ArcGIS.Desktop.Framework.Contracts.Tool, the DAML tool plug-in that the host makes the current tool.
using System.Threading.Tasks;

namespace ArcGIS.Desktop.Framework.Contracts
{
    public abstract class Tool : PlugIn
    {
        /// <summary>Called by FrameworkApplication.SetCurrentToolAsync when this tool becomes the current tool.</summary>
        protected internal virtual Task OnToolActivateAsync(bool hasMapViewChanged) => Task.CompletedTask;

        /// <summary>Called by FrameworkApplication.SetCurrentToolAsync when another tool replaces this one.</summary>
        protected internal virtual Task OnToolDeactivateAsync(bool hasMapViewChanged) => Task.CompletedTask;

        /// <summary>Clicking a tool makes it the current tool.</summary>
        internal override async void Click(object parameter)
        {
            await FrameworkApplication.SetCurrentToolAsync(ID);
        }
    }
}
