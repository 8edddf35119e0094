/*
 * A ribbon gallery base that fills itself from the DAML category named by the group key and runs
 * the clicked item's command. Each component element becomes an FPGalleryItem, and items are
 * ordered by their numeric sequence attribute. Failures are shown in a message box and logged, and
 * neither the fill nor the click handling stops because of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using Evdania.IO;

namespace FogProModule.Common.UI;

internal abstract class FPGallery : Gallery
{
    protected FPGallery(string groupKey)
    {
        Fill(groupKey);
        // Makes OnClick fire even when the clicked item is already selected, so clicking it again
        // runs the command again.
        AlwaysFireOnClick = true;
    }

    protected void Fill(string groupkey)
    {
        var items = new List<FPGalleryItem>();
        foreach (var ce in Categories.GetComponentElements(groupkey))
        {
            try
            {
                var plugin = FrameworkApplication.GetPlugInWrapper(ce.ID, true);
                if (plugin is null)
                {
                    continue;
                }

                // A missing or non-numeric sequence attribute counts as 0. OrderBy is stable, so
                // items with equal sequences keep their category order.
                int sequence = 0;
                if (int.TryParse(ce.ReadAttribute("sequence"), out var result))
                {
                    sequence = result;
                }

                items.Add(new FPGalleryItem(sequence, plugin));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Logger.Log.Message(ex);
            }
        }

        foreach (var galleryItem in items.OrderBy(gi => gi.Sequence))
        {
            Add(galleryItem);
        }
    }

    // handle item click
    protected override void OnClick(GalleryItem item)
    {
        // Clicks on items of any other type are ignored.
        if (item is not FPGalleryItem galleryItem)
        {
            return;
        }

        try
        {
            galleryItem.Execute();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
            Logger.Log.Message("GalleryItem " + galleryItem.Caption);
            Logger.Log.Message(ex);
        }
    }
}
