/*
 * Opens the editor's settings window modally on the page given to the constructor, under a fixed
 * operation name from the resources.
 */
using Evdania.HE_Editor.Core.Windows.ViewModels;
using Evdania.HE_Editor.Core.Windows.Views;

namespace FogProModule.Project.ExtranOperations
{
    /// <summary>
    /// Shows the editor's settings window, opened on the given page.
    /// </summary>
    internal class OperationEinstellungen : BaseOperation
    {
        private readonly EinstellungenViewModel.EinstellungsPage _page;

        public OperationEinstellungen(FogProProject project, EinstellungenViewModel.EinstellungsPage page) : base(project)
        {
            _page = page;
        }

        protected override bool ShowProgressBar => false;

        protected override void ExecuteInnerOperation()
        {
            // A new view model is built on each run from the stored page, so every call opens on
            // that page; ShowDialog blocks until the window is closed.
            new EinstellungenView(new EinstellungenViewModel(_page)).ShowDialog();
        }

        protected override string GetOperationName()
        {
            return Properties.Resources.Einstellungsdialog;
        }
    }
}
