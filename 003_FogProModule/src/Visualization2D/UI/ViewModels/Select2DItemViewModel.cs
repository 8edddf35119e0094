/*
 * Base view model for a dialog that picks a 2D model or a 2D result from the project's 2D
 * workspace. InitItemListAsync must be called to fill ItemList; it lists the subfolders ending in
 * ".model" or ".result", names each by its folder name without that ending, and keeps those that
 * IsToBeConsidered accepts. Subclasses can filter items and add a leading "none" entry. Only the
 * Model and Result types are accepted, and they set the title, label and help topic.
 */
using FogProModule.Common.UI;
using FogProModule.Project;
using FogProModule.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework.Threading.Tasks;

namespace FogProModule.Visualization2D.UI.ViewModels;

public class Select2DItemViewModel : SelectionViewModel<Item2D>
{
    private readonly Item2DType _itemType;

    readonly HashSet<Item2DType> _supportedTypes =
    [
        Item2DType.Model,
        Item2DType.Result
    ];


    public Select2DItemViewModel(Item2DType itemType)
    {
        // Any type other than Model or Result throws at construction.
        if (!_supportedTypes.Contains(itemType)) throw new ArgumentException("Unsupported type in itemType ");

        _itemType = itemType;
        DialogTitle = itemType == Item2DType.Model ? Resources.Modell2Danzeigen : Resources.Ergebnis2Danzeigen;
        LabelText = itemType == Item2DType.Model ? Resources.Auswahl2DModell : Resources.Auswahl2DErgebnis;
        HelpCommand = itemType == Item2DType.Model ? new HelpCommand(FogProHelpIds.Modell2DAnzeigen) : new HelpCommand(FogProHelpIds.Ergebnis2DAnzeigen);
    }

    protected virtual bool AddItemForNone => false;

    public async Task InitItemListAsync()
    {
        await QueuedTask.Run(InitItemList);
    }

    protected virtual bool IsToBeConsidered(Item2D item)
    {
        return true;
    }

    private void InitItemList()
    {
        var workspace2DFolder = ProjectRepository.Instance.CurrentProject.Workspace2D;
        var ending = _itemType == Item2DType.Model ? ".model" : ".result";
        var endingLength = ending.Length;
        var items = new List<UiHelper<Item2D>>();
        if (AddItemForNone)
            items.Add(new UiHelper<Item2D>(null, Resources.Keines));
        foreach (var subfolder in Directory.GetDirectories(workspace2DFolder, $"*{ending}"))
        {
            var subfolderInfo = new DirectoryInfo(subfolder);
            // Removes the ending by length, so "Run1.result" gives "Run1".
            var name = subfolderInfo.Name.Substring(0, subfolderInfo.Name.Length - endingLength);
            var item2D = new Item2D(_itemType, name, subfolder);
            if (IsToBeConsidered(item2D))
                items.Add(new UiHelper<Item2D>(item2D, item2D.Name));
        }

        ItemList = items;
    }
}
