// Stands in for WPF's System.Windows.Controls.Canvas on Linux: the base of the maker's section canvas, which the Längsschnitt pane creates.
namespace System.Windows.Controls
{
    /// <summary>
    /// A drawing surface without a screen: it holds nothing and shows nothing, so that a control
    /// derived from it can be created where WPF is missing.
    /// </summary>
    public class Canvas
    {
    }
}
