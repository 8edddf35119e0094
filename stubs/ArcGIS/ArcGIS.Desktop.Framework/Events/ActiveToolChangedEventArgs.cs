// Stands in for ArcGIS.Desktop.Framework.Events: the arguments of a change of the current tool (FrameworkApplication.ActiveToolChanged).
namespace ArcGIS.Desktop.Framework.Events
{
    public sealed class ActiveToolChangedEventArgs : System.EventArgs
    {
        public ActiveToolChangedEventArgs(string previousID, string currentID)
        {
            PreviousID = previousID;
            CurrentID = currentID;
        }

        public string PreviousID { get; }

        public string CurrentID { get; }
    }
}
