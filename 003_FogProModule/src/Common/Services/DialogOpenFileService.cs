/*
 * Asks the user for a file through a Windows Forms open dialog using Filter. It returns the chosen
 * path, or an empty string when the dialog is cancelled.
 */
using System.Windows.Forms;

namespace FogProModule.Common.Services;

internal class DialogOpenFileService : IOpenFileService
{
  public string Filter { get; set; }

  public string DetermineFile()
  {
    OpenFileDialog openFileDialog = new OpenFileDialog();
    openFileDialog.Filter = Filter;
    if (openFileDialog.ShowDialog() == DialogResult.OK)
    {
      return openFileDialog.FileName;
    }

    return string.Empty;
  }
}
