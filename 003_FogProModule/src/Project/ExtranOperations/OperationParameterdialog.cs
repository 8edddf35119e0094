namespace FogProModule.Project.ExtranOperations
{
    /// <summary>
    /// Shows one of the editor's parameter dialogs, given by the full type name of its form.
    /// </summary>
    internal class OperationParameterdialog : BaseOperation
    {
        private readonly string _dialogTypeName;
        private readonly string _operationName;

        public OperationParameterdialog(FogProProject project, string dialogTypeName, string operationName) : base(project)
        {
            _dialogTypeName = dialogTypeName;
            _operationName = operationName;
        }

        protected override bool ShowProgressBar => true;

        protected override void ExecuteInnerOperation()
        {
            ShowDialog(_dialogTypeName);
        }

        protected override string GetOperationName()
        {
            return _operationName;
        }
    }
}
