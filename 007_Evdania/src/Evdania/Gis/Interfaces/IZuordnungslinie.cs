using System.Collections.Generic;
using System.ComponentModel;
using NetTopologySuite.Geometries;

namespace Evdania.Gis.Interfaces
{
    /// <summary>
    /// An assignment line: from an assigned object (Id, start point) to the object it is
    /// assigned to (IdEndpunkt, end point).
    /// </summary>
    public interface IZuordnungslinie : INotifyPropertyChanged
    {
        int Id { get; }
        int IdEndpunkt { get; }
        MultiLineString Geometry { get; }
        bool IsValid { get; }
        string NameStartpunkt { get; }
        string TypStartpunkt { get; }
        string NameEndpunkt { get; }
        string TypEndpunkt { get; }
        string Abflussparameter { get; }
        int FlaechenTyp { get; }
        bool Visible { get; }
    }

    /// <summary>Decides whether an assignment line is shown.</summary>
    public delegate bool GetVisibleFunc(IZuordnungslinie zuordnungslinie);

    /// <summary>The map layer that shows the assignment lines.</summary>
    public interface IZuordnungslinieLayer
    {
        void ApplyScheme();
        void ApplyFilter(GetVisibleFunc func);
        void Clear();
        void Delete(List<int> liste);
        void Add(IZuordnungslinie zl);
        void Refresh();
        bool IgnoreApplyScheme { get; set; }
        bool LegendItemVisible { get; set; }
        bool IsVisible { get; set; }
    }
}
