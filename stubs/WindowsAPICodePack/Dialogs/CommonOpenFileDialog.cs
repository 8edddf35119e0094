// Stand-in for the Windows API Code Pack's common open-file dialog: it hands on to the Windows Forms OpenFileDialog.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>The result of a common file dialog.</summary>
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    /// <summary>A file type offered by the dialog: a display name and its extensions ("*.txt" or "txt", several separated by ',' or ';').</summary>
    public class CommonFileDialogFilter
    {
        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            DisplayName = displayName;
            Extensions = new Collection<string>(extensionList
                .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(e => e.Trim().TrimStart('*').TrimStart('.'))
                .Where(e => e.Length > 0)
                .ToList());
        }

        private string DisplayName { get; }

        private Collection<string> Extensions { get; }

        /// <summary>The filter in the form of the Windows Forms dialogs, e.g. "Text (*.txt)|*.txt".</summary>
        internal string ToFormsFilter()
        {
            string patterns = Extensions.Count == 0 ? "*.*" : string.Join(";", Extensions.Select(e => "*." + e));
            return $"{DisplayName} ({patterns})|{patterns}";
        }
    }

    /// <summary>Lets the user choose one existing file.</summary>
    public class CommonOpenFileDialog : IDisposable
    {
        public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();

        /// <summary>The chosen file; set when ShowDialog returned Ok.</summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.CheckFileExists = true;
                dialog.Multiselect = false;
                if (Filters.Count > 0)
                {
                    dialog.Filter = string.Join("|", Filters.Select(f => f.ToFormsFilter()));
                }
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return CommonFileDialogResult.Cancel;
                }
                FileName = dialog.FileName;
                return CommonFileDialogResult.Ok;
            }
        }

        public void Dispose()
        {
        }
    }
}
