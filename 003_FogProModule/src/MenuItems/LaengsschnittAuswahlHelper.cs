using System.Collections.Generic;
using System.Linq;

using Evdania.Extran.Data.DataObjects;
using FogProModule.Laengsschnitt;

namespace FogProModule.MenuItems
{
  /// <summary>
  /// Klasse, die Längsschnitt-Auswahlen des Benutzers in entsprechende Klasseninstanzen übersetzt.
  /// </summary>
  internal class LaengsschnittAuswahlHelper
  {
    /// <summary>
    /// Erzeugt eine Dictionary, die für jeden Typ in IDs enthält.
    /// </summary>
    /// <remarks>
    /// Die Methode holt sich die ausgewählten Längsschnittelemente. Dann wird die Liste
    /// nach "reinem" Typ sortiert. Das Dictionary hat somit Elemente dieser Form:
    /// Key = Reintyp der Elemente, Value = IDs der gewählten Längsschnittelemente, die ein Objekt dieses "Reintyps" sind.
    /// </remarks>
    public static Dictionary<System.Type, HashSet<int>> GetSelectedIdsByTypeLongitudinalSection()
    {
      // Ausgewählte Längsschnittelemente holen
      List<ElementDO> laengsschnittElemente =
        LaengsschnittViewModel.GetSelectedLaengsschnittElementeOrAll();
      // Null is passed on as null, not as an empty dictionary, so callers have to check for it.
      if (laengsschnittElemente == null)
        return null;
      
      // Objekt zusammensetzen
      var auswahlIdsByType = new Dictionary<System.Type, HashSet<int>>();
      foreach (var elementDo in laengsschnittElemente)
      {
        // Keys are runtime types, so a subclass gets its own entry apart from its base type.
        System.Type elementType = elementDo.GetType();
        if (!auswahlIdsByType.ContainsKey(elementType))
        {
          auswahlIdsByType[elementType] = new HashSet<int>();
        }

        // The set drops repeated ids. If the same element is listed twice, it yields one entry.
        auswahlIdsByType[elementType].Add(elementDo.Id);
      }

      return auswahlIdsByType;
    }
    
    /// <summary>
    /// Sammelt alle DO-Typen der Längsschnittelemente ohne IDs.
    /// </summary>
    public static HashSet<System.Type> GetAllLaengsschnittElementTypes()
    {
      List<ElementDO> allElements = LaengsschnittViewModel.GetAllLaengsschnittElemente();
      // Unlike the id lookup above, null here gives an empty set, so callers never see null.
      if (allElements == null)
        return new HashSet<System.Type>();

      return allElements.Select(e => e.GetType())
        .ToHashSet();
    }
  }
}
