using Evdania.HE_Editor.Core;
using System.Windows.Forms;

namespace FogProModule.Project.ExtranOperations
{
    /// <summary>
    /// Shows the editor's assistant for the lump-sum concept of rainwater treatment; like the other
    /// assistants, the operation is named after the assistant's title.
    /// </summary>
    internal class OperationPauschalkonzeptAssistentenDialog : BaseOperation
    {
        /// <summary>
        /// The form is created by the editor from its full type name.
        /// </summary>
        private const string DialogTypeName = "Evdania.HE_Editor.Core.FrmPauschalKonzeptAssistent";

        private string _operationName;

        public OperationPauschalkonzeptAssistentenDialog(FogProProject project) : base(project)
        {
        }

        protected override bool ShowProgressBar => true;

        protected override void ExecuteInnerOperation()
        {
            using (Form form = EditorManager.Manager.CreateDialog(DialogTypeName))
            {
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
