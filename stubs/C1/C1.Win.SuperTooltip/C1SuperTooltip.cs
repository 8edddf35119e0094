// Stands in for the C1 C1SuperTooltip component; the Windows Forms ToolTip does the showing.
namespace C1.Win.SuperTooltip
{
    using System.ComponentModel;
    using System.Windows.Forms;

    /// <summary>
    /// Shows a text tip when the pointer rests on a control.
    /// </summary>
    public class C1SuperTooltip : Component
    {
        private readonly ToolTip _tip = new ToolTip();

        public C1SuperTooltip()
        {
            _tip.ShowAlways = true;
            _tip.Popup += (sender, e) => OnPopup(new PopupEventArgs(e.AssociatedControl));
        }

        public C1SuperTooltip(IContainer container) : this()
        {
            container.Add(this);
        }

        /// <summary>
        /// Occurs before the tip of a control is shown.
        /// </summary>
        public event PopupEventHandler Popup;

        /// <summary>
        /// Sets the tip text of a control; null or an empty text removes it.
        /// </summary>
        public void SetToolTip(Control control, string text)
        {
            _tip.SetToolTip(control, string.IsNullOrEmpty(text) ? null : text);
        }

        protected virtual void OnPopup(PopupEventArgs e)
        {
            Popup?.Invoke(this, e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _tip.Dispose();
            base.Dispose(disposing);
        }
    }
}
