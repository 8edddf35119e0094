using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;

namespace FogProModule.Common.UI;

/// <summary>
/// Gallery entry wrapping a DAML plug-in. The caption is empty and the large image comes from the
/// plug-in.
/// </summary>
internal class FPGalleryItem : GalleryItem
{
    // create gallery item using a plugin wrapper (e.g. DAML button)
    internal FPGalleryItem(int sequence, IPlugInWrapper plugin) : base("")
    {
        PlugInWrapper = plugin;
        Sequence = sequence;
        // load the large image
        IconLarge = PlugInWrapper.LargeImage;
    }
    public IPlugInWrapper PlugInWrapper { get; private set; }
    public int Sequence { get; private set; }

    // execute the plugin wrapper
    internal void Execute()
    {
        // A plug-in that is not relevant is skipped without a message. Otherwise its command runs
        // with a null parameter.
        if (PlugInWrapper.IsRelevant)
            ((System.Windows.Input.ICommand)PlugInWrapper).Execute(null);
    }
}
