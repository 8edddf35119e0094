/*
 * Runs OperationAssignmentAreas on the current project when the button is clicked and
 * ProjectRepository allows the action. The button only builds the operation and awaits Execute.
 * Any exception is reported in a message box and written to the log.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using FogProModule.Laengsschnitt;
using FogProModule.Project;
using FogProModule.Project.ExtranOperations;
using FogProModule.Properties;
using FogProModule.Tools;
using Evdania.Extran.Data.DataObjects;
using Evdania.Gis.Base;
using Evdania.HE_Editor.Core;
using Evdania.HE_Editor.Core.Windows.Views;
using Evdania.IO;
using System;
using System.Net.NetworkInformation;

namespace FogProModule.MenuItems
{
    internal class ButtonAssignmentAreas : Button
    {
        protected override async void OnClick()
        {
            try
            {
                if (!ProjectRepository.Instance.ActionAllowed())
                {
                    return;
                }

                FogProModule.Project.ExtranOperations.OperationAssignmentAreas operation =
                    new FogProModule.Project.ExtranOperations.OperationAssignmentAreas(ProjectRepository.Instance.CurrentProject);

                // Awaiting here keeps exceptions thrown by the operation inside this try block, so
                // they reach the message box and the log.
                await operation.Execute();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
                Logger.Log.Message(exception);
            }
        }
    }
}
