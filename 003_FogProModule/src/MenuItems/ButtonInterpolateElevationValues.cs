/*
 * Interpolates elevation values along the current Laengsschnitt. It requires at least one
 * Laengsschnitt element type and lets the user pick the mode, target property and pipe-slope
 * options. It then builds an InterpolateElevationsTool for either the selected or all
 * Laengsschnitt elements. Before executing, the tool's validation results are shown for
 * confirmation. A result at or above ENotAllowedToExecute stops the run even after the user
 * confirms.
 */
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using FogProModule.Common.UI.ViewModels;
using FogProModule.Common.UI.Views;
using FogProModule.Laengsschnitt;
using FogProModule.Project;
using FogProModule.Tools.UI.ViewModels;
using FogProModule.Tools.UI.Views;
using FogProModule.Tools;
using Evdania.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using FogProModule.Properties;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.MenuItems
{
    internal class ButtonInterpolateElevationValues : Button
    {
        protected override async void OnClick()
        {
            try
            {
                if (!ProjectRepository.Instance.ActionAllowed())
                {
                    return;
                }

                HashSet<Type> laengsschnittElementTypes = LaengsschnittAuswahlHelper.GetAllLaengsschnittElementTypes();

                // An empty type set is reported with the KeinLaengsschnitt message and ends the
                // click.
                if (!laengsschnittElementTypes.Any())
                {
                    MessageBox.Show(Resources.KeinLaengsschnitt);
                    return;
                }

                // The dialog also learns whether the Laengsschnitt view currently has a selection.
                InterpolateElevationValuesToolViewModel viewModel = new InterpolateElevationValuesToolViewModel(laengsschnittElementTypes, LaengsschnittViewModel.HasSelection());
                new InterpolateElevationValuesView(viewModel).ShowDialog();

                if (viewModel.DialogResult == true)
                {
                    // The dialog's ApplyOnlyOnSelectedElements choice picks between the selected
                    // and all Laengsschnitt elements. Duplicates are dropped when the list is
                    // converted to a set below.
                    List<ElementDO> elements = viewModel.ApplyOnlyOnSelectedElements ? 
                        LaengsschnittViewModel.GetSelectedLaengsschnittElemente() : 
                        LaengsschnittViewModel.GetAllLaengsschnittElemente();

                    InterpolateElevationsTool tool = new InterpolateElevationsTool(ProjectRepository.Instance.CurrentProject)
                    {
                        ElementsToProcess = elements.ToHashSet(),
                        Laengsschnittpfad = LaengsschnittViewModel.GetLaengsschnitt().Pfad,
                        InterpolationMode = viewModel.SelectedMode,
                        TargetProperty = viewModel.SelectedTargetProperty,
                        ApplyPipeSlopeAlsoToNodes = viewModel.ApplyPipeSlopeAlsoToNodes,
                        PipeSlopeInPercent = viewModel.PipeSlopeInPercent,
                        PipeSlopeOrientationLeftToRight = viewModel.PipeSlopeOrientationLeftToRight,
                    };

                    // Validation runs before ExecuteAsync. An empty list skips the confirmation
                    // dialog entirely.
                    List<ValidateResult> validationResults = tool.ValidateExecution();

                    if (validationResults.Any() && !AskUserToContinue(validationResults))
                    {
                        return;
                    }

                    // Even after the user continues, any result whose Typ is ENotAllowedToExecute
                    // or a higher enum value blocks execution. Lower types only needed the user's
                    // confirmation.
                    if (validationResults.Any(e => e.Typ >= EValidateResult.ENotAllowedToExecute))
                    {
                        return;
                    }

                    await tool.ExecuteAsync();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Logger.Log.Message(ex);
            }
        }

        /// <summary>
        /// Shows all validation results in a modal dialog and returns true only when it closes with
        /// an explicit true result.
        /// </summary>
        private bool AskUserToContinue(List<ValidateResult> validationResults)
        {
            ValidationResultsViewModel viewModel = new ValidationResultsViewModel(validationResults);
            new ValidationResultsView(viewModel).ShowDialog();

            return viewModel.DialogResult == true;
        }
    }
}
