namespace FogProModule.Project.ExtranOperations
{
    /// <summary>
    /// Shows the editor's dialog that assigns one value to an attribute of many objects at once.
    /// </summary>
    internal class OperationMehrfachzuweisung : BaseOperation
    {
        /// <summary>
        /// The form is created by the editor from its full type name.
        /// </summary>
        private const string DialogTypeName = "Evdania.HE_Editor.Core.FrmMehrfachzuweisung";

        public OperationMehrfachzuweisung(FogProProject project) : base(project)
        {
        }

        protected override bool ShowProgressBar => true;

        protected override void ExecuteInnerOperation()
        {
            ShowDialog(DialogTypeName);
        }

        protected override string GetOperationName()
        {
            return Properties.Resources.Mehrfachzuweisung;
        }
    }
}
