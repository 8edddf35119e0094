/*
 * Adapts the completed-edit event arguments by turning each of the three change sets into a
 * dictionary from wrapped table to object IDs. Each read of Creates, Deletes or Modifies rebuilds
 * its dictionary from the selection set, creating fresh table proxies every time.
 */
using System.Collections.Generic;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Editing.Events;
using ArcGIS.Desktop.Mapping;
using FogProModule.Common;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Proxies;

internal class EditCompletedEventArgsProxy : IEditCompletedEventArgs
{
    private readonly EditCompletedEventArgs _args;

    public EditCompletedType CompletedType => _args.CompletedType;
    public Dictionary<ITable, List<long>> Creates => GetDictionaryFromSelectionSet(_args.Creates);
    public Dictionary<ITable, List<long>> Deletes => GetDictionaryFromSelectionSet(_args.Deletes);
    public Dictionary<ITable, List<long>> Modifies => GetDictionaryFromSelectionSet(_args.Modifies);
    public EditCompletedEventArgsProxy(EditCompletedEventArgs args)
    {
        _args = args;
    }

    private Dictionary<ITable, List<long>> GetDictionaryFromSelectionSet(SelectionSet selectionSet)
    {
        Dictionary<ITable, List<long>> dictionary = new();
        // Each map member becomes one key: a feature layer maps to its origin feature class, and a
        // standalone table maps to its table.
        foreach (KeyValuePair<MapMember, List<long>> kvp in selectionSet.ToDictionary())
        {
            MapMember mapMember = kvp.Key;
            ITable table = GetTable(mapMember);
            dictionary[table] = kvp.Value;
        }

        return dictionary;
    }

    private ITable GetTable(MapMember mapMember)
    {
        Table innerTable = null;
        switch (mapMember)
        {
            case FeatureLayer featureLayer:
                innerTable = featureLayer.GetOriginFeatureClass();
                break;
            case StandaloneTable standaloneTable:
                innerTable = standaloneTable.GetTable();
                break;
        }

        // The origin feature class is wrapped here as a plain TableProxy, not a FeatureClassProxy.
        return new TableProxy(innerTable);
    }
}
