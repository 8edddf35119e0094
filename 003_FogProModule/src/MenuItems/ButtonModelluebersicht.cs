/*
 * Opens the model overview form for the current project's ExtranSystem. It does this through a
 * private BaseOperation subclass that the button builds and awaits after the ActionAllowed check.
 * The operation asks for no progress bar and takes its name from the Modelluebersicht resource.
 */
using System;
using ArcGIS.Desktop.Framework.Contracts;
using Evdania.HE_Editor.Core;
using ArcGIS.Desktop.Framework.Dialogs;
using FogProModule.Properties;
using Evdania.Business.Framework;
using ArcGIS.Desktop.Mapping;
using FogProModule.Project.ExtranOperations;
using FogProModule.Project;
using Evdania.IO;

namespace FogProModule.MenuItems
{
    internal class ButtonModelluebersicht : Button
    {
        protected override async void OnClick()
        {
            try
            {
                if (!ProjectRepository.Instance.ActionAllowed())
                {
                    return;
                }

                OperationModelluebersicht operation =
                    new OperationModelluebersicht(ProjectRepository.Instance.CurrentProject);

                await operation.Execute();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Logger.Log.Message(ex);
            }
        }

        private class OperationModelluebersicht : BaseOperation
        {
            public OperationModelluebersicht(FogProProject project) : base(project)
            {
            }

            /// <summary>
            /// Returns false, so the base operation is told not to show a progress bar.
            /// </summary>
            protected override bool ShowProgressBar => false;

            protected override void ExecuteInnerOperation()
            {
                // Without a current project or ExtranSystem, the operation does nothing.
                if (ProjectRepository.Instance.CurrentProject?.ExtranSystem != null)
                {
                    // The form takes its icon from EditorManager.Manager and appears in the
                    // taskbar.
                    FrmUebersicht frmUebersicht =
                        new FrmUebersicht(ProjectRepository.Instance.CurrentProject.ExtranSystem)
                        {
                            ShowIcon = true,
                            Icon = EditorManager.Manager.Icon,
                            ShowInTaskbar = true
                        };

                    // ShowDialog blocks until the form is closed.
                    frmUebersicht.ShowDialog();
                }
            }

            protected override string GetOperationName()
            {
                return Resources.Modelluebersicht;
            }
        }
    }
}
