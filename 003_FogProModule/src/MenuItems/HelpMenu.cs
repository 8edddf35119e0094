/*
 * Each class is an ArcGIS Pro ribbon button whose OnClick runs one help-menu action: opening the
 * help at its table of contents, opening the German PDF documentation, starting the LizenzManager
 * assistant, extracting sample data, checking for updates, showing the About dialog, or opening
 * the problem-report form. The buttons share no fields with each other. The update button writes
 * the program name and assembly version into the shared EvdaniaHub in its constructor, so both
 * values are set before its first click. Only the About and problem-report buttons catch
 * exceptions; they show the message and log it.
 */
using System;
using Evdania.Gui.Controls;
using Evdania.HE_Editor.Core;
using ArcGIS.Desktop.Framework.Dialogs;
using System.IO;
using System.Diagnostics;
using Evdania.ProgramManagement;
using Evdania.IO.Logger;
using FogProModule.Project;
using System.Windows.Forms;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;

namespace FogProModule.MenuItems
{
    internal class MenuHelpDialoge_Hilfe : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            // Opens the table-of-contents view with the Willkommen topic as the start page.
            EvdaniaHelp.ShowHelp(HelpNavigator.TableOfContents, EvdaniaHelpTopicId_HystemExtran.Willkommen);
        }

    }

    internal class MenuHelpDialoge_HilfePdf : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            // The documentation path is requested for language "de" only; if that file doesn't
            // exist, the click does nothing and shows no message.
            var filepath = InstallationPath.GetDocumentationFilePath("de");
            if (File.Exists(filepath))
            {
                // UseShellExecute = true makes the operating system open the PDF with its
                // associated viewer instead of trying to run the file as a program.
                var startInfo = new ProcessStartInfo(filepath) { UseShellExecute = true };

                if (!string.IsNullOrEmpty(filepath))
                {
                    var process = Process.Start(startInfo);
                }

            }
        }
    }

    internal class MenuHelpDialoge_Lizenassistent : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            LizenzManager.Instance.StartAssistent(new LizenzAssistentImplementation());
        }
    }

    internal class MenuHelpDialoge_Beispielkopieren : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            // Extraction is refused while the open project's database lies directly in a folder
            // named after a sample archive. For example, archive "X.zip" under destination D gives
            // D\X, and a project database at D\X\model.db matches. The check is an exact string
            // comparison.
            var project = ProjectRepository.Instance.CurrentProject;
            if (project != null)
            {
                var projectDirectory = Path.GetDirectoryName(project.DatabasePath);
                foreach (var archive in Common.Utils.SampleDataExtractor.SampleDataArchives)
                {
                    var archiveDirectoryName = Path.Combine(Common.Utils.SampleDataExtractor.DestinationPath, Path.GetFileNameWithoutExtension(archive));
                    if (projectDirectory == archiveDirectoryName)
                    {
                        MessageBox.Show(Properties.Resources.ProjektErstSchliessen, Properties.Resources.Information);
                        return;
                    }
                }
            }
            // Reached when no project is open, or when the open project is outside every sample
            // folder.
            Common.Utils.SampleDataExtractor.Extract(true);
        }
    }

    internal class MenuHelpDialoge_UpdateSuchen : ArcGIS.Desktop.Framework.Contracts.Button
    {
        public MenuHelpDialoge_UpdateSuchen()
        {
         
            // The quotes are part of the stored string. This runs when the button is constructed,
            // not on each click.
            ProjectRepository.EvdaniaHub.Programm = "\"FOG Pro\"";
            // Reports the version of the assembly this button is compiled into.
            ProjectRepository.EvdaniaHub.Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        }


        protected override void OnClick()
        {
            EvdaniaHub_SearchUpdateCliExitCodes exitCode = ProjectRepository.EvdaniaHub.CheckForUpdates(true, true);
            // A null message means the exit code has no text to show, and the click then ends
            // silently.
            var message = ProjectRepository.EvdaniaHub.Message(exitCode);
            if (message != null)
            {
                MessageBox.Show(message, Properties.Resources.Information);
            }
        }


    }



    internal class MenuHelpDialoge_InfoAbout : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            try
            {
                var dialogViewModel = new Tools.UI.ViewModels.AboutDialogViewModel();
                new Tools.UI.Views.AboutDialogView(dialogViewModel).ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Log.Message(ex);
            }
        }
    }

    internal class MenuHelpDialoge_Problembericht : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            try
            {
                // The form receives the current log file name, so a report can refer to that file.
                var dlg = new FrmProblembericht(Log.Filename, true);
                dlg.Icon = EditorManager.Manager.Icon;
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Log.Message(ex);
            }
        }


    }
}
