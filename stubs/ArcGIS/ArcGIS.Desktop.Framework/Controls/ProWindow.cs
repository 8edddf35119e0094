// Stands in for ArcGIS.Desktop.Framework.Controls.ProWindow, the host-styled WPF window that add-in dialogs derive from.
namespace ArcGIS.Desktop.Framework.Controls
{
    public class ProWindow : System.Windows.Window
    {
    }
}
