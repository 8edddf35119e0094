using System;
using System.Runtime.InteropServices;

using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows;

namespace FogProModule.MenuItems
{
  /// <summary>
  /// Klasse kann die ENTER-Taste aus einem anderem Fenster an ein WindowsForms-Formular weiterleiten.
  /// </summary>
  internal sealed class PerDialogEnterForwarder : IDisposable
  {
    private readonly Form _form;

    [DllImport("user32.dll")]
    private static extern IntPtr GetFocus(); // WPF-Fenster haben HwndSource als PresentationSource. Quelle: https://learn.microsoft.com/en-us/dotnet/desktop/wpf/advanced/wpf-windows-and-messages

    /// <summary>
    /// Hooks every message of the UI thread, not just this form's, until the form is closed.
    /// </summary>
    internal PerDialogEnterForwarder(Form form)
    {
      _form = form;
      ComponentDispatcher.ThreadPreprocessMessage += OnMsg;
      _form.FormClosed += (_, __) => Dispose();
    }

    private void OnMsg(ref MSG msg, ref bool handled)
    {
      // Only Enter key-downs that nobody has handled yet matter. Everything else passes through
      // untouched.
      if (handled || msg.message != 0x0100 /*WM_KEYDOWN*/ || msg.wParam != 0x000D /*VK_RETURN*/)
        return;

      // Nur behandeln, wenn *irgendein* Control in unserem Form Fokus hat
      IntPtr hwnd = GetFocus();
      // Zero means no window of this thread currently has focus.
      if (hwnd == IntPtr.Zero)
        return;

      Control ctl = Control.FromHandle(hwnd);
      // Focus in any other window, including another Windows Forms form, is left alone.
      if (ctl is null || ctl.FindForm() != _form)
        return;

      IButtonControl acceptButton = _form?.AcceptButton;
      // Without an accept button, Enter stays unhandled and reaches the other windows.
      if (acceptButton != null)
      {
        acceptButton.PerformClick(); // löst exakt denselben Click + DialogResult aus, als hätte der Nutzer den Button geklickt
        handled = true; // verhindert, dass ENTER bis zum Hauptfenster durchsickert
      }
    }

    public void Dispose()
    {
      ComponentDispatcher.ThreadPreprocessMessage -= OnMsg;
      _form.FormClosed -= (_, __) => Dispose();
    }
  }
}
