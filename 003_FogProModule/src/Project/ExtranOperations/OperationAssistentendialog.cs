/*
 * Runs one of the editor's assistant forms, chosen by the type argument, as a modal dialog; the
 * form is created, its title kept as the operation name, and the form is disposed once the dialog
 * returns.
 */
using Evdania.HE_Editor.Core;
using System.Windows.Forms;

namespace FogProModule.Project.ExtranOperations
{
    /// <summary>
    /// Shows one of the editor's assistants; the operation is named after the assistant's title.
    /// </summary>
    internal class OperationAssistentendialog<TForm> : BaseOperation where TForm : Form, new()
    {
        private string _operationName;

        public OperationAssistentendialog(FogProProject project) : base(project)
        {
        }

        protected override bool ShowProgressBar => true;

        protected override void ExecuteInnerOperation()
        {
            using (TForm form = new TForm())
            {
                // The title is read only here, so GetOperationName returns null until the
                // operation has run.
                _operationName = form.Text;
                EditorManager.Manager.ShowModalDialog(form);
            }
        }

        protected override string GetOperationName()
        {
            return _operationName;
        }
    }
}
