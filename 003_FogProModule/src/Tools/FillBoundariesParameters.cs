/*
 * Immutable set of values, fixed once in the constructor and exposed through get-only properties:
 * an area type to fill, an EFlaechentyp, a minimum area, a comment and a selection-only flag.
 */
using Evdania.Extran.Data.DataObjects;
using FogProModule.Tools.UI.ViewModels;

namespace FogProModule.Tools
{
    public class FillBoundariesParameters
    {
        public FillBoundariesParameters(EAreaTypeToFill areaTypeToFill, EFlaechentyp flaechentyp, double minimumArea, string comment, bool applyOnSelectionOnly)
        {
            Flaechentyp = flaechentyp;
            AreaTypeToFill = areaTypeToFill;
            MinimumArea = minimumArea;
            Comment = comment;
            ApplyOnSelectionOnly = applyOnSelectionOnly;
        }
        public EAreaTypeToFill AreaTypeToFill { get; }
        public EFlaechentyp Flaechentyp { get; }
        public double MinimumArea { get; }
        public string Comment { get; }  
        public bool ApplyOnSelectionOnly { get; } 
    }
}
