/*
 * Collects the elements that should receive elevation values, lets the user choose source, target,
 * terrain raster and relation in a dialog, and runs AssignElevationValuesTool with those choices.
 * The elements come from the Laengsschnitt selection when the helper returns one, and otherwise
 * from the map selection gathered by GetSelectedIdsByTypeMap. Either way the result is a
 * dictionary from element type to selected IDs. The tool runs only if the dialog is confirmed, and
 * the count it returns is reported through ShowResultMessage.
 */
using System;
using System.Collections.Generic;
using ArcGIS.Desktop.Framework.Contracts;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework.Dialogs;
using FogProModule.Laengsschnitt;
using FogProModule.Properties;
using FogProModule.Project;
using FogProModule.Tools;
using FogProModule.Tools.UI.ViewModels;
using FogProModule.Tools.UI.Views;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using Evdania.IO;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.CIM;
using FogProModule.GALMEVIKTools;
using System.Windows.Documents;
using Evdania.Gis.Base;
using Evdania.HE_Editor.Core;

namespace FogProModule.MenuItems
{
    internal class ButtonAssignElevationValues : Button
    {
        protected override async void OnClick()
        {
            try
            {
                // When the repository refuses the action, the click ends without opening any
                // dialog.
                if (!ProjectRepository.Instance.ActionAllowed())
                {
                    return;
                }

                Dictionary<Type, HashSet<int>> selectedIdsByType = LaengsschnittAuswahlHelper.GetSelectedIdsByTypeLongitudinalSection();
                // A null result from the Laengsschnitt helper means the map selection is used
                // instead. A non-null but empty dictionary is kept and leads to the message below.
                selectedIdsByType ??= await GetSelectedIdsByTypeMap();

                if (!selectedIdsByType.Any())
                {
                    MessageBox.Show(Resources.KeinLaengsschnittUndKeineGeeigneteAuswahlAufDerKarte);
                    return;
                }

                HashSet<GelaendemodellRasterDO> dgmRasters = ProjectRepository.Instance.CurrentProject.ExtranSystem.GetList<GelaendemodellRasterDO>().ToHashSet();
                // The dialog receives only the types that have selected elements, plus every
                // terrain raster of the current project.
                AssignElevationValuesToolViewModel viewModel = new AssignElevationValuesToolViewModel(selectedIdsByType.Keys.ToHashSet(), dgmRasters);
                new AssignElevationValuesToolView(viewModel).ShowDialog();

                if (viewModel.DialogResult == true)
                {
                    // OnlyChangeMissingValues is inverted into OverwriteExistingValues, so leaving
                    // it unticked lets existing values be replaced. The awaited count is what the
                    // result message reports.
                    int count = await new AssignElevationValuesTool(ProjectRepository.Instance.CurrentProject)
                    {
                        SelectedIdsByType = selectedIdsByType,
                        OverwriteExistingValues = !viewModel.OnlyChangeMissingValues,
                        TargetPropertyType = viewModel.SelectedTargetProperty,
                        SourcePropertyType = viewModel.SelectedSourceProperty,
                        DgmRaster = viewModel.SelectedDgmRaster,
                        RelationType = viewModel.SelectedRelationType,
                        Distance = viewModel.Distance
                    }.ExecuteAsync();

                    ShowResultMessage(count);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Logger.Log.Message(ex);
            }
        }

        /// <summary>
        /// Picks the message by count. 0 gives the none-set text and 1 gives the singular text. Any
        /// other value is inserted into the template, so 7 yields the formatted text with 7.
        /// </summary>
        private void ShowResultMessage(int count)
        {
            if (count == 0)
            {
                MessageBox.Show(Resources.EsWurdenKeineWerteGesetzt);
            }
            else if (count == 1)
            {
                MessageBox.Show(Resources.EsWurdeEinWertGesetzt);
            }
            else
            {
                MessageBox.Show(string.Format(Resources.EsWurdenAnzahlWerteGesetztTemplate, count));
            }
        }

        /// <summary>
        /// Queries the map once per listed element type, in list order, using the type's Name as
        /// the class name. Only types with at least one selected ID are kept. With nothing
        /// selected, the result is an empty dictionary, not null.
        /// </summary>
        private async Task<Dictionary<Type, HashSet<int>>> GetSelectedIdsByTypeMap()
        {
            List<Type> elementTypes = new List<Type>()
            {
                typeof(SchachtDO),
                typeof(AuslassDO),
                typeof(SpeicherschachtDO),
                typeof(VersickerungselementDO),
                typeof(RohrDO),
                typeof(HReglerDO),
                typeof(QReglerDO),
                typeof(SchieberDO),
                typeof(GrundSeitenauslassDO),
                typeof(WehrDO)
            };

            FogProMap map = ProjectRepository.Instance.CurrentProject.FogProMap;
            Dictionary<Type, HashSet<int>> result = new Dictionary<Type, HashSet<int>>();

            foreach (Type type in elementTypes)
            {
                List<string> classNames = new List<string>() { type.Name };
                HashSet<int> selection = await map.GetSelectedIds(classNames);

                if (selection.Any())
                {
                    result.Add(type, selection);
                }
            }

            return result;
        }
    }
}
