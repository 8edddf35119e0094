/*
 * Validates the whole object model of the project's system and then shows the validator's result
 * list in a modal window, under a fixed operation name.
 */
using FogProModule.Common.UI.ViewModels;
using FogProModule.Common.UI.Views;

namespace FogProModule.Project.ExtranOperations
{
    /// <summary>
    /// Checks the whole object model and shows its messages (errors and warnings).
    /// </summary>
    internal class OperationMeldungen : BaseOperation
    {
        public OperationMeldungen(FogProProject project) : base(project)
        {
        }

        protected override bool ShowProgressBar => false;

        protected override void ExecuteInnerOperation()
        {
            ExtranSystem system = _project.ExtranSystem;
            // The validation runs before the result list is read, so the view is given the
            // messages of this check.
            system.ValidateAll();

            ValidationResultsViewModel viewModel = new ValidationResultsViewModel(system.Validator.ResultList);
            new ValidationResultsView(viewModel).ShowDialog();
        }

        protected override string GetOperationName()
        {
            return Properties.Resources.Meldungen;
        }
    }
}
