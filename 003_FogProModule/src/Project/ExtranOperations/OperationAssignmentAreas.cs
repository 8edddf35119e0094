/*
 * Runs the editor's automatic assignment of single areas, chosen by area content, inside the
 * inherited Execute, which supplies the undo point, a visible progress bar and the history entry
 * named by GetOperationName.
 */
using Evdania.HE_Editor.Core;
using static Evdania.HE_Editor.Core.FlaechenAutomZuordnen;

namespace FogProModule.Project.ExtranOperations
{
    internal class OperationAssignmentAreas : BaseOperation
    {
        public OperationAssignmentAreas(FogProProject project) : base(project)
        {
        }

        protected override bool ShowProgressBar => true;

        protected override void ExecuteInnerOperation()
        {
            EditorManager.Manager.FlaechenAutomZuweisen(EFlaechenZuweisenTyp.NachFlaecheninhalt, null);
        }

        protected override string GetOperationName()
        {
            return Properties.Resources.EinzelflaechenAutomZuordnen;
        }
    }
}
