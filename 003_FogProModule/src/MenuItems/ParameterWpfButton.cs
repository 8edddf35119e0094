/*
 * Base for buttons that open a single WPF editor window for data type T. Each click runs the
 * action and synchronization checks. If no window exists yet, the click awaits PreAction, opens
 * the window through EditorManager and stores it. Later clicks restore and activate the stored
 * window instead. The Closed handler clears the stored reference, so the next click opens a fresh
 * window.
 */
using System;
using System.Windows;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using Evdania.Extran.Data.DataObjects;
using Evdania.HE_Editor.Core;
using Evdania.IO.Logger;
using evdania.Gui.Wpf.Windows;
using FogProModule.Project;
using Evdania.Business.Framework;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;

namespace FogProModule.MenuItems
{
    internal abstract class ParameterWpfButton<T> : Button where T : EvdaniaObjektDO
    {
        /// <summary>
        /// Null means this button currently has no open window. Each button instance holds its own
        /// window.
        /// </summary>
        private Window _dialog;

        protected virtual System.Threading.Tasks.Task PreAction() => System.Threading.Tasks.Task.CompletedTask;

        protected override async void OnClick()
        {
            try
            {
                if (!ProjectRepository.Instance.ActionAllowed())
                {
                    return;
                }

                await ProjectRepository.Instance.CurrentProject.CheckIfSynchronizationIsClean("Before Parameterdialog WPF");

                // The permission and synchronization checks also run before an existing window is
                // brought back.
                if (_dialog is not null)
                {
                    // A minimized window would stay minimized after Activate, so it is first
                    // restored to Normal.
                    if (_dialog.WindowState == WindowState.Minimized)
                    {
                        _dialog.WindowState = WindowState.Normal;
                    }
                    _dialog.Visibility = Visibility.Visible;
                    _dialog.Activate();
                    return;
                }

                await PreAction();
                _dialog = EditorManager.Manager.ShowWpfDialog<T>();
                // The handler is attached only after ShowWpfDialog returns. If that call throws,
                // _dialog stays null and the next click tries again.
                _dialog.Closed += DialogOnClosed;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Log.Message(ex);
            }
        }

        private void DialogOnClosed(object sender, EventArgs e)
        {
            // Detaching the handler and clearing the field let the next click create a new window.
            _dialog.Closed -= DialogOnClosed;
            _dialog = null;
        }
    }
}
