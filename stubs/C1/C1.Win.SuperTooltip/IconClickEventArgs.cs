// Stands in for the C1 SuperTooltip icon click event types.
namespace C1.Win.SuperTooltip
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public delegate void IconClickEventHandler(object sender, IconClickEventArgs e);

    /// <summary>
    /// Describes a mouse click on an error icon.
    /// </summary>
    public class IconClickEventArgs : EventArgs
    {
        public IconClickEventArgs(Control control, string error, MouseButtons button, int clicks, Point location)
        {
            Control = control;
            Error = error;
            Button = button;
            Clicks = clicks;
            Location = location;
        }

        /// <summary>The control the error belongs to.</summary>
        public Control Control { get; }

        /// <summary>The error text shown by the icon.</summary>
        public string Error { get; }

        public MouseButtons Button { get; }

        public int Clicks { get; }

        /// <summary>Where the click happened, in screen coordinates.</summary>
        public Point Location { get; }
    }
}
