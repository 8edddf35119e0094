/*
 * AssistentButton is a template for assistant buttons. On each click it asks the subclass to build
 * a BaseOperation for the current project, awaits its Execute, and then calls the AfterOperation
 * hook, which is empty by default. Each concrete button only chooses which assistant form
 * OperationAssistentendialog opens. The exception is Pauschalkonzept, which uses its own operation
 * class. Exceptions from building the operation, executing it or running the hook are shown in a
 * message box and logged.
 */
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using Evdania.HE_Editor.Core;
using Evdania.IO.Logger;
using System;
using FogProModule.Project;
using FogProModule.Project.ExtranOperations;

namespace FogProModule.MenuItems
{
    internal abstract class AssistentButton : Button
    {
        /// <summary>
        /// Called once per click. It receives the project that is current at click time and must
        /// return a fresh operation.
        /// </summary>
        protected abstract BaseOperation Operation(FogProProject project);

        /// <summary>
        /// OnClick overrides a void method, so exceptions after an await cannot reach any caller.
        /// The catch below is the only place they are handled.
        /// </summary>
        protected override async void OnClick()
        {
            try
            {
                var operation = Operation(ProjectRepository.Instance.CurrentProject);
                await operation.Execute();
                // CurrentProject is read again after the await. If the current project changes
                // while the operation runs, the hook receives the new project, not the one the
                // operation was built with.
                AfterOperation(operation, ProjectRepository.Instance.CurrentProject);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Log.Message(ex);
            }
        }

        /// <summary>
        /// No subclass overrides this hook, so every assistant currently ends after Execute.
        /// </summary>
        protected virtual void AfterOperation(BaseOperation operation, FogProProject project)
        {
        }
    }

    internal class MenuAssistentenDialoge_Abflussparameter : AssistentButton
    {
        protected override BaseOperation Operation(FogProProject project)
        {
            // Each button passes only the form type, so adding an assistant means adding a
            // subclass that names another form.
            return new OperationAssistentendialog<FrmAbflussParameterAssistent>(project);
        }
    }

    internal class MenuAssistentenDialoge_Abflusskonzentrationsparameter : AssistentButton
    {
        protected override BaseOperation Operation(FogProProject project)
        {
            return new OperationAssistentendialog<FrmAbflussKonzParameterAssistent>(project);
        }
    }

    internal class MenuAssistentenDialoge_Bodenklassen : AssistentButton
    {
        protected override BaseOperation Operation(FogProProject project)
        {
            return new OperationAssistentendialog<FrmBodenklassenAssistent>(project);
        }
    }

    internal class MenuAssistentenDialoge_Modellregen : AssistentButton
    {
        protected override BaseOperation Operation(FogProProject project)
        {
            return new OperationAssistentendialog<Evdania.Regen.Assistent.FrmMainAssistent>(project);
        }
    }

    internal class MenuAssistentenDialoge_Risikoklassen : AssistentButton
    {
        protected override BaseOperation Operation(FogProProject project)
        {
            return new OperationAssistentendialog<Evdania.HE_Editor.Core.Assistenten.FrmRisikoklassenAssistent>(project);
        }
    }

    internal class MenuAssistentenDialoge_Verdunstung : AssistentButton
    {
        protected override BaseOperation Operation(FogProProject project)
        {
            return new OperationAssistentendialog<FrmVerdunstungsAssistent>(project);
        }
    }

    internal class MenuAssistentenDialoge_Zeitmuster : AssistentButton
    {
        protected override BaseOperation Operation(FogProProject project)
        {
            return new OperationAssistentendialog<FrmZeitmusterAssistent>(project);
        }
    }

    internal class MenuAssistentenDialoge_TWEinzugsgebiete : AssistentButton
    {
        protected override BaseOperation Operation(FogProProject project)
        {
            return new OperationAssistentendialog<Evdania.HE_Editor.Core.Assistenten.FrmEinzugsgebietAssistent>(project);
        }
    }

    internal class MenuAssistentenDialoge_Einzeleinleiter : AssistentButton
    {
        protected override BaseOperation Operation(FogProProject project)
        {
            return new OperationAssistentendialog<Evdania.HE_Editor.Core.Assistenten.FrmEinleiterAssistent>(project);
        }
    }

    internal class MenuAssistentenDialoge_Individualkonzept : AssistentButton
    {
        protected override BaseOperation Operation(FogProProject project)
        {
            return new OperationAssistentendialog<FrmIndividualKonzeptAssistent>(project);
        }
    }

    internal class MenuAssistentenDialoge_Einzugsgebiete : AssistentButton
    {
        protected override BaseOperation Operation(FogProProject project)
        {
            return new OperationAssistentendialog<Evdania.HE_Editor.Core.Assistenten.FrmSubGraphAssistent>(project);
        }
    }

    internal class MenuAssistentenDialoge_Pauschalkonzept : AssistentButton
    {
        protected override BaseOperation Operation(FogProProject project)
        {
            // The only button that uses a dedicated operation class instead of the generic
            // OperationAssistentendialog.
            return new OperationPauschalkonzeptAssistentenDialog(project);
        }
    }
}
