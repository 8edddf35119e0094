/*
 * ParameterButton is the base for buttons that open a Windows Forms parameter dialog named by its
 * type. On each click it first asks ProjectRepository whether an action is allowed. It then awaits
 * the current project's synchronization check, and only after that builds an
 * OperationParameterdialog from the subclass's class name and operation name and executes it.
 * Subclasses only override those two properties. Any exception along the way is shown in a message
 * box and logged.
 */
using System;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using Evdania.Extran.Data.DataObjects;
using Evdania.HE_Editor.Core;
using FogProModule.Project;
using FogProModule.Project.ExtranOperations;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using FogProModule.Common;
using Evdania.IO.Logger;
using Evdania.Gui.Controls;
using ArcGIS.Desktop.Framework.Threading.Tasks;

namespace FogProModule.MenuItems
{
    internal abstract class ParameterButton : Button
    {
        /// <summary>
        /// The namespace-qualified type name of the form. The operation receives it as a string,
        /// not as a type.
        /// </summary>
        protected abstract string ParameterDialogClassName { get; }
        /// <summary>
        /// A localized title passed to OperationParameterdialog along with the class name.
        /// </summary>
        protected abstract string OperationName { get; }

        /// <summary>
        /// OnClick overrides a void method, so the try/catch inside it is the only handler for
        /// failures in the awaited steps.
        /// </summary>
        protected override async void OnClick()
        {
            try
            {
                // A refused action ends the click silently; any feedback must come from
                // ActionAllowed itself.
                if (!ProjectRepository.Instance.ActionAllowed())
                {
                    return;
                }

                // The label identifies this call site to the synchronization check. The check is
                // awaited so the dialog never opens before it completes or throws.
                await ProjectRepository.Instance.CurrentProject.CheckIfSynchronizationIsClean("Before OperationParameterdialog");
                // A new operation is built on each click, and the button keeps no reference to it.
                OperationParameterdialog op = new OperationParameterdialog(ProjectRepository.Instance.CurrentProject, ParameterDialogClassName, OperationName);
                await op.Execute();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Log.Message(ex);
            }
        }
    }

    internal class MenuParameterDialoge_Siedlungstyp : ParameterButton
    {
        /// <summary>
        /// Like every subclass below, this one only names the form type and title; the checks and
        /// error handling all come from ParameterButton.OnClick.
        /// </summary>
        protected override string ParameterDialogClassName => typeof(FrmTeileinzugsgebiet).FullName;
        protected override string OperationName => Properties.Resources.Dialog_Siedlungstyp;
    }

    internal class MenuParameterDialoge_Zeitmuster : ParameterButton
    {
        protected override string ParameterDialogClassName => typeof(FrmZeitmuster).FullName;
        protected override string OperationName => Properties.Resources.Dialog_Zeitmuster;
    }

    internal class MenuParameterDialoge_Profillisten : ParameterButton
    {
        protected override string ParameterDialogClassName => typeof(FrmProfilListe).FullName;
        protected override string OperationName => Properties.Resources.Dialog_Profillisten;
    }

    internal class MenuParameterDialoge_Regenreihe : ParameterButton
    {
        protected override string ParameterDialogClassName => typeof(FrmRegenreihe).FullName;
        protected override string OperationName => Properties.Resources.Dialog_Regenreihe;

    }

    internal class MenuParameterDialoge_Segmentklasse : ParameterButton
    {
        protected override string ParameterDialogClassName => typeof(FrmSegmentklasse).FullName;
        protected override string OperationName => Properties.Resources.Dialog_Regenreihe;

    }

    internal class MenuParameterDialoge_Bodenklasse2D : ParameterButton
    {
        protected override string ParameterDialogClassName => typeof(FrmBodenklasse2D).FullName;
        protected override string OperationName => Properties.Resources.Dialog_Bodenklasse_2D;
    }

    internal class MenuParameterDialoge_Modellgenerator : ParameterButton
    {
        protected override string ParameterDialogClassName => typeof(FrmModellgeneratorparametersatz).FullName;
        protected override string OperationName => Properties.Resources.Dialog_Modellgenerator;
    }

    internal class MenuParameterDialoge_Hystem : ParameterButton
    {
        protected override string ParameterDialogClassName => typeof(FrmHystemParametersatz).FullName;
        protected override string OperationName => Properties.Resources.Dialog_Hystem_Parametersatz;
    }

    internal class MenuParameterDialoge_Extran : ParameterButton
    {
        protected override string ParameterDialogClassName => typeof(FrmExtranParametersatz).FullName;
        protected override string OperationName => Properties.Resources.Dialog_Extran_Parametersatz;
    }

    internal class MenuParameterDialoge_Zebev : ParameterButton
    {
        protected override string ParameterDialogClassName => typeof(FrmZebevParametersatz).FullName;
        protected override string OperationName => Properties.Resources.Dialog_Zebev_Parametersatz;
    }

    internal class MenuParameterDialoge_Extran2D : ParameterButton
    {
        protected override string ParameterDialogClassName => typeof(FrmExtran2DParametersatz).FullName;
        protected override string OperationName => Properties.Resources.Dialog_Extran_2D_Parametersatz;
    }

    internal class MenuParameterDialoge_Regenraster : ParameterButton
    {
        protected override string ParameterDialogClassName => typeof(FrmRegenraster).FullName;
        /// <summary>
        /// The last of the parameter buttons; it follows the same pattern of form type plus
        /// localized title.
        /// </summary>
        protected override string OperationName => Properties.Resources.Dialog_Regenraster;
    }
}
