/*
 * An operation that opens the FrmGruppe dialog through the base class's ShowDialog, with a
 * progress bar, and takes its name from the Gruppendialog resource.
 */
using Evdania.HE_Editor.Core;

namespace FogProModule.Project.ExtranOperations;

internal class OperationGruppenDialog : BaseOperation
{
    protected override bool ShowProgressBar => true;
    
    public OperationGruppenDialog(FogProProject project) : base(project)
    {
    }

    protected override void ExecuteInnerOperation()
    {
        ShowDialog(typeof(FrmGruppe).FullName);
    }

    protected override string GetOperationName()
    {
        return Properties.Resources.Gruppendialog;
    }
}
