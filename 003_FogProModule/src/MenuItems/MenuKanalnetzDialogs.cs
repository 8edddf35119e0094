/*
 * Two ParameterButton subclasses supply FrmProfil and FrmGerinne as the dialog class and a
 * localized operation name; ParameterButton handles everything else.
 */
using ArcGIS.Desktop.Framework.Contracts;
using Evdania.HE_Editor.Core;

namespace FogProModule.MenuItems
{
    internal class MenuKanalnetzDialoge_Sonderprofil : ParameterButton
    {
        /// <summary>
        /// FullName gives the namespace-qualified name, so a renamed or moved form keeps the string
        /// correct.
        /// </summary>
        protected override string ParameterDialogClassName => typeof(FrmProfil).FullName;
        protected override string OperationName => Properties.Resources.Dialog_Sonderprofil;
    }

    internal class MenuKanalnetzDialoge_Gerinne : ParameterButton
    {
        protected override string ParameterDialogClassName => typeof(FrmGerinne).FullName;
        protected override string OperationName => Properties.Resources.Dialog_Gerinne;
    }
}
