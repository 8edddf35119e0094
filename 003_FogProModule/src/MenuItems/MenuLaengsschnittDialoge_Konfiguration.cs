/*
 * Supplies FrmEvdaniaLaengsschnittConfiguration and its localized title to ParameterButton, which
 * runs the action check, the synchronization check and the dialog operation.
 */
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using Evdania.IO.Logger;
using FogProModule.Project;
using FogProModule.Project.ExtranOperations;
using Evdania.HE_Editor.Core;

namespace FogProModule.MenuItems
{
    internal class MenuLaengsschnittDialoge_Konfiguration : ParameterButton
    {
        protected override string ParameterDialogClassName => typeof(FrmEvdaniaLaengsschnittConfiguration).FullName;
        protected override string OperationName => Properties.Resources.Dialog_Laengsschnittkonfiguration;
    }
}
