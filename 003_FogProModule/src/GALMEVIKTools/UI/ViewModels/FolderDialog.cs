using ArcGIS.Desktop.Catalog;

namespace FogProModule.GALMEVIKTools.UI.ViewModels;

/// <summary>
/// Lets the user pick one folder or geodatabase through the host's browse dialog.
/// </summary>
internal static class FolderDialog
{
    /// <summary>
    /// Returns the path picked, or null when the dialog was cancelled.
    /// </summary>
    public static string SelectFolder(string initialLocation, string filterId = ItemFilters.Folders)
    {
        OpenItemDialog dialog = new()
        {
            MultiSelect = false,
            InitialLocation = initialLocation,
            BrowseFilter = BrowseProjectFilter.GetFilter(filterId),
        };

        if (dialog.ShowDialog() != true || !dialog.Items.Any())
        {
            return null;
        }

        return dialog.Items.First().Path;
    }
}
