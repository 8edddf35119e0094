// Stands in for the C1 SuperTooltip popup event types (they hide the Windows Forms ones of the same name).
namespace C1.Win.SuperTooltip
{
    using System;
    using System.Windows.Forms;

    public delegate void PopupEventHandler(object sender, PopupEventArgs e);

    /// <summary>
    /// Tells which control a tip is about to be shown for.
    /// </summary>
    public class PopupEventArgs : EventArgs
    {
        public PopupEventArgs(Control control)
        {
            Control = control;
        }

        public Control Control { get; }
    }
}
