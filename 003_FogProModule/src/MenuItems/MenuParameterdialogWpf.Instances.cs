/*
 * Each ParameterWpfButton subclass fixes one data-object type, so the base class opens
 * EditorManager's WPF dialog for that type and keeps at most one window per button. Two plain
 * buttons follow: one creates a new project, and one exports the current project's Hystem-Extran
 * model database. Both show and log any exception.
 */
using FogProModule.Project.ExtranOperations;
using Evdania.Extran.Data.DataObjects;
using System;

namespace FogProModule.MenuItems
{
    /// <summary>
    /// The body is empty because the behaviour, including the default no-op PreAction, comes from
    /// the base class.
    /// </summary>
    internal class ButtonShowGroup : ParameterWpfButton<GruppeDO>
    {
    }

    internal class MenuParameterDialoge_Stoffgroesse : ParameterWpfButton<StoffgroesseDO>
    {
    }

    internal class MenuParameterDialoge_Strassen : ParameterWpfButton<StrasseDO>
    {
    }

    internal class MenuParameterDialoge_Regeln : ParameterWpfButton<RegelDO>
    {
    }

    internal class MenuParameterDialoge_Verdunstung : ParameterWpfButton<VerdunstungDO>
    {
    }

    internal class MenuParameterDialoge_Abflussparameter : ParameterWpfButton<AbflussParameterDO>
    {
    }

    internal class MenuParameterDialoge_Bodenklasse : ParameterWpfButton<BodenklasseDO>
    {
    }

    internal class MenuParameterDialoge_KostraDwd : ParameterWpfButton<KostraDO>
    {
    }

    internal class MenuParameterDialoge_Risikoklasse : ParameterWpfButton<RisikoklasseDO>
    {
    }

    internal class MenuParameterDialoge_DGM : ParameterWpfButton<GelaendemodellRasterDO>
    {
    }

    internal class NewProjectButton : ArcGIS.Desktop.Framework.Contracts.Button
    {

        protected async override void OnClick()
        {
            try
            {
                // Awaited inside the try, so a failure while creating the project reaches the
                // message and log handler.
                await Project.ProjectRepository.Instance.CreateNewProject();
            }
            catch (Exception ex)
            {
                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show(ex.Message);
                Evdania.IO.Logger.Log.Message(ex);
            }
        }
    }

    internal class SaveAsIdbmButton : ArcGIS.Desktop.Framework.Contracts.Button
    {

        protected async override void OnClick()
        {
            try
            {
                // Exports whichever project is current at click time.
                await Project.ProjectRepository.Instance.CurrentProject.ExportHystemExtranModelDatabase();
            }
            catch (Exception ex)
            {
                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show(ex.Message);
                Evdania.IO.Logger.Log.Message(ex);
            }

        }
    }
}
