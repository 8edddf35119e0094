// Stands in for the CIM colour and colour ramp classes of the ArcGIS Pro SDK (ArcGIS.Core.CIM.CIMColor, CIMRGBColor, CIMColorRamp, CIMLinearContinuousColorRamp, CIMMultipartColorRamp): plain data holders.
namespace ArcGIS.Core.CIM
{
    public abstract class CIMObject
    {
    }

    public abstract class CIMColor : CIMObject
    {
        /// <summary>Opacity in percent (0 transparent, 100 opaque).</summary>
        public double Alpha { get; set; } = 100;

        public static CIMColor CreateRGBColor(double r, double g, double b, double alpha = 100)
            => new CIMRGBColor { R = r, G = g, B = b, Alpha = alpha };
    }

    public class CIMRGBColor : CIMColor
    {
        public double R { get; set; }

        public double G { get; set; }

        public double B { get; set; }
    }

    public abstract class CIMColorRamp : CIMObject
    {
    }

    public class CIMLinearContinuousColorRamp : CIMColorRamp
    {
        public CIMColor FromColor { get; set; }

        public CIMColor ToColor { get; set; }
    }

    public class CIMMultipartColorRamp : CIMColorRamp
    {
        public CIMColorRamp[] ColorRamps { get; set; }
    }
}
