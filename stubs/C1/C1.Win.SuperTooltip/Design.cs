// Stands in for the C1 design-time types named by attributes of C1SuperErrorProvider (not used at run time).
namespace C1.Win.SuperTooltip
{
    using System.ComponentModel.Design;
    using System.Drawing.Design;

    /// <summary>Designer of C1SuperErrorProvider.</summary>
    public class C1SuperErrorProviderDesigner : ComponentDesigner
    {
    }

    /// <summary>Property editor for multi-line text.</summary>
    public class MultilineTextEditor : UITypeEditor
    {
    }
}
