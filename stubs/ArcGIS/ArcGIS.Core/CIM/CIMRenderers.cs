// Stands in for the CIM renderer, symbol and raster colorizer classes of the ArcGIS Pro SDK (ArcGIS.Core.CIM): plain data holders.
namespace ArcGIS.Core.CIM
{
    public enum ClassificationMethod
    {
        Manual = 0,
        EqualInterval = 1,
        DefinedInterval = 2,
        Quantile = 3,
        NaturalBreaks = 4,
    }

    public abstract class CIMSymbol : CIMObject
    {
    }

    public abstract class CIMMultiLayerSymbol : CIMSymbol
    {
    }

    public class CIMPolygonSymbol : CIMMultiLayerSymbol
    {
        public CIMColor FillColor { get; set; }

        public CIMStroke Outline { get; set; }
    }

    public class CIMStroke : CIMObject
    {
        public CIMColor Color { get; set; }

        public double Width { get; set; }
    }

    public class CIMSymbolReference : CIMObject
    {
        public CIMSymbol Symbol { get; set; }
    }

    public abstract class CIMRenderer : CIMObject
    {
    }

    public class CIMSimpleRenderer : CIMRenderer
    {
        public CIMSymbolReference Symbol { get; set; }
    }

    public class CIMClassBreak : CIMObject
    {
        public double UpperBound { get; set; }

        public string Label { get; set; }

        public CIMSymbolReference Symbol { get; set; }
    }

    public class CIMClassBreaksRenderer : CIMRenderer
    {
        public string Field { get; set; }

        public string Heading { get; set; }

        public ClassificationMethod ClassificationMethod { get; set; }

        public double MinimumBreak { get; set; }

        public CIMClassBreak[] Breaks { get; set; } = new CIMClassBreak[0];

        public bool UseDefaultSymbol { get; set; }

        public CIMSymbolReference DefaultSymbol { get; set; }

        public CIMVisualVariable[] VisualVariables { get; set; }
    }

    public class CIMUniqueValueClass : CIMObject
    {
        public string Label { get; set; }

        public CIMSymbolReference Symbol { get; set; }
    }

    public class CIMUniqueValueGroup : CIMObject
    {
        public string Heading { get; set; }

        public CIMUniqueValueClass[] Classes { get; set; } = new CIMUniqueValueClass[0];
    }

    public class CIMUniqueValueRenderer : CIMRenderer
    {
        public string[] Fields { get; set; } = new string[0];

        public CIMUniqueValueGroup[] Groups { get; set; } = new CIMUniqueValueGroup[0];

        public bool UseDefaultSymbol { get; set; }

        public CIMSymbolReference DefaultSymbol { get; set; }
    }

    public class CIMChartRenderer : CIMRenderer
    {
        public string[] FieldNames { get; set; } = new string[0];
    }

    public abstract class CIMVisualVariable : CIMObject
    {
    }

    public class CIMVisualVariableInfo : CIMObject
    {
        /// <summary>An Arcade-style expression such as "[Field]".</summary>
        public string Expression { get; set; }
    }

    public class CIMRotationVisualVariable : CIMVisualVariable
    {
        public CIMVisualVariableInfo VisualVariableInfoZ { get; set; }
    }

    public abstract class CIMRasterColorizer : CIMObject
    {
    }

    public class CIMRasterClassBreak : CIMObject
    {
        public double UpperBound { get; set; }

        public string Label { get; set; }

        public CIMColor Color { get; set; }
    }

    public class CIMRasterClassifyColorizer : CIMRasterColorizer
    {
        public string Field { get; set; }

        public ClassificationMethod ClassificationMethod { get; set; }

        public CIMRasterClassBreak[] ClassBreaks { get; set; } = new CIMRasterClassBreak[0];

        public CIMColor NoDataColor { get; set; }
    }
}
