// Stands in for ArcGIS.Desktop.Core.UnitFormats.DisplayUnitFormat of the ArcGIS Pro SDK: a unit a map shows its locations in.
namespace ArcGIS.Desktop.Core.UnitFormats
{
    public class DisplayUnitFormat
    {
        public DisplayUnitFormat(string unitName, int unitCode)
        {
            UnitName = unitName;
            UnitCode = unitCode;
        }

        public string UnitName { get; }

        /// <summary>The well-known id of the unit (9001 is meters).</summary>
        public int UnitCode { get; }

        public override string ToString() => UnitName;
    }
}
