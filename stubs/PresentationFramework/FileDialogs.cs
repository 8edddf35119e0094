// Stands in for WPF's file dialogs (Microsoft.Win32.OpenFileDialog) on Linux: no window can be shown, so a dialog is cancelled and picks no file.
namespace Microsoft.Win32
{
    public abstract class CommonDialog
    {
        /// <summary>A modal dialog answers cancel here, as the host's dialogs do without a test's answer.</summary>
        public bool? ShowDialog() => false;
    }

    public abstract class CommonItemDialog : CommonDialog
    {
        public string Title { get; set; }
    }

    public abstract class FileDialog : CommonItemDialog
    {
        public string Filter { get; set; }

        /// <summary>The file picked; empty, as no dialog picks one here.</summary>
        public string FileName { get; set; } = string.Empty;
    }

    public sealed class OpenFileDialog : FileDialog
    {
    }
}
