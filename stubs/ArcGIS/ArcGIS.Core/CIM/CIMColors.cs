// Stands in for the CIM colour and colour ramp classes of the ArcGIS Pro SDK (ArcGIS.Core.CIM.CIMColor, CIMRGBColor, CIMColorRamp, CIMLinearContinuousColorRamp, CIMMultipartColorRamp): plain data holders.
namespace ArcGIS.Core.CIM
{
    public abstract class CIMObject
    {
        /// <summary>A deep copy, as the host keeps its own copy of a definition it is given (CIM objects, arrays and lists are copied).</summary>
        internal CIMObject Copy() => (CIMObject)CopyValue(this);

        private static object CopyValue(object value)
        {
            switch (value)
            {
                case CIMObject cim:
                    var copy = System.Activator.CreateInstance(cim.GetType(), true);
                    foreach (var property in cim.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
                    {
                        if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                        {
                            property.SetValue(copy, CopyValue(property.GetValue(cim)));
                        }
                    }
                    return copy;
                case System.Array array:
                    var arrayCopy = (System.Array)array.Clone();
                    for (int i = 0; i < arrayCopy.Length; i++)
                    {
                        arrayCopy.SetValue(CopyValue(array.GetValue(i)), i);
                    }
                    return arrayCopy;
                case System.Collections.IList list when value.GetType().IsGenericType:
                    var listCopy = (System.Collections.IList)System.Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                    {
                        listCopy.Add(CopyValue(item));
                    }
                    return listCopy;
                default:
                    return value;
            }
        }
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
