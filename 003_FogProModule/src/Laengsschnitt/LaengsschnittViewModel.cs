/*
 * Drives the dock pane that shows one longitudinal section. Show finds the pane, loads a section,
 * catalogue, data system and map into it through Init, and activates it. Init makes a new creator,
 * which draws the section whenever the view calls DrawLaengsschnitt, and subscribes to map
 * selection changes. Elements selected on the map or in the section are kept in
 * SelectedElementsOnMap, and a flag stops the map events caused by the pane's own selection from
 * rebuilding that list. Static helpers look the pane up by its id so other code can read the
 * section, its elements or the current selection.
 */
using ArcGIS.Core.Events;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using CommunityToolkit.Mvvm.Input;
using FogProModule.Common.Collections;
using FogProModule.Laengsschnitt.Export;
using FogProModule.Project;
using FogProModule.Project.ObjectDialog;
using static FogProModule.Laengsschnitt.FogProLaengsschnittOwner;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using Evdania.Gui.Controls;
using Evdania.Gui.Controls.Actions;
using Evdania.IO.Logger;
using FogProModule.Laengsschnitt.Drawing;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace FogProModule.Laengsschnitt
{

    public class LaengsschnittViewModel : DockPane
    {
        /// <summary>
        /// Id under which every static helper here finds the pane through DockPaneManager.Find.
        /// </summary>
        private const string _dockPaneId = "FogProModule_Laengsschnitt_Pane1";

        /// <summary>
        /// Der Längsschnitt
        /// </summary>
        public GipsLaengsschnittDO Laengsschnitt { get; private set; }

        /// <summary>
        /// Das Katalog-Control
        /// </summary>
        public Katalogdefinition Katalog { get; private set; }

        /// <summary>
        /// Das ExtranSystem kapselt den Datenzugriff
        /// </summary>
        private ExtranSystem ExtranSystem { get; set; }

        private FogProMap Map { get; set; }

        public ICommand ObjektdialogCommand { get; }

        private ArcGIS.Core.Events.SubscriptionToken _subscriptionToken;

        public ICommand SelectElementsCommand { get; }

        /// <summary>
        /// Filled both from map selection changes and from SelectElements; the static helpers hand
        /// out a copy of it when it is not empty.
        /// </summary>
        public RangeObservableCollection<ElementDO> SelectedElementsOnMap { get; }

        /// <summary>
        /// Lays out the drawing of the shown section; made anew by Init for each section.
        /// </summary>
        private EvdaniaLaengsschnittCreator _creator;

        [SuppressMessage("Performance", "CA1822:Member als statisch markieren", Justification = ".")]
        protected LaengsschnittViewModel()
        {
            ObjektdialogCommand = new RelayCommand<string>(Objektdialog);
            SelectElementsCommand = new AsyncRelayCommand<IReadOnlyCollection<EvdaniaObjektDO>>(SelectElements);
            SelectedElementsOnMap = new RangeObservableCollection<ElementDO>();
        }

        /// <summary>
        /// Set while SelectElements changes the map selection, so the map events this raises are
        /// ignored.
        /// </summary>
        private bool _isChangingMapSelection;
        private async void MapSelectionChanged(MapSelectionChangedEventArgs args)
        {
            try
            {
                if (_isChangingMapSelection)
                {
                    return;
                }

                var linkIds = await Map.GetSelectedLinkIds();
                var nodeIds = await Map.GetSelectedNodeIds();

                // The list is cleared before refilling so it only holds the current map selection;
                // when nothing of the section is selected, it stays empty.
                SelectedElementsOnMap.Clear();

                var newElements = new List<ElementDO>();

                foreach (var element in GetLaengsschnittElemente())
                {
                    // Links and nodes are matched by one combined test: an element of the section
                    // counts as selected when its Id is among either set of ids.
                    if (linkIds.Contains(element.Id) || nodeIds.Contains(element.Id))
                    {
                        newElements.Add(element);
                    }
                }

                if (newElements.Any())
                {
                    SelectedElementsOnMap.AddRange(newElements);
                }
            }
            catch (Exception ex)
            {
                // Because this method is async void, its failures are logged here, as an exception
                // would reach no caller.
                Logger.Log.Message(ex);
            }
        }

        private async Task SelectElements(IReadOnlyCollection<EvdaniaObjektDO> elements)
        {
            try
            {
                // The pane's list keeps only ElementDO objects, while the map receives all passed
                // objects cast to ModellObjektDO; an object that cannot be cast makes Cast throw,
                // and the failure is logged.
                SelectedElementsOnMap.Clear();
                SelectedElementsOnMap.AddRange(elements.OfType<ElementDO>());

                _isChangingMapSelection = true;
                await ProjectRepository.Instance.CurrentProject.FogProMap.ClearSelection();
                await ProjectRepository.Instance.CurrentProject.FogProMap.SelectElements(elements.Cast<ModellObjektDO>().ToList());
            }
            catch (Exception ex)
            {
                Logger.Log.Message(ex);
            }
            finally
            {
                // Reset in finally, so later map selection changes are picked up even when
                // selecting failed.
                _isChangingMapSelection = false;
            }
        }

        /// <summary>
        /// Expects a type name, ';' and an object name, e.g. "TypeA;N1" giving type "TypeA" and
        /// name "N1". The object is looked up by name and kept only if its runtime type name equals
        /// the given type. Text without ';' makes the second index throw.
        /// </summary>
        private void Objektdialog(string typeAndName)
        {
            var typeName = typeAndName.Split(";")[0];
            var name = typeAndName.Split(";")[1];
            OperationNonModalObjectDialog.ShowObjectDialog(ExtranSystem.GetByNameCondition<BusinessEntity>(name, businessEntity => businessEntity.GetType().Name == typeName, false));
        }

        internal static void Show(LaengsschnittArgs laengsschnittArgs)
        {
            var pane = FrameworkApplication.DockPaneManager.Find(_dockPaneId);

            var lsView = new LaengsschnittCanvas();
            _ = lsView.Laengsschnitt;

            (pane as LaengsschnittViewModel)?.Init(laengsschnittArgs);

            if (pane == null)
            {
                return;
            }

            pane.Activate();
        }

        /// <summary>
        /// Returns the selected elements, or all elements of the section when none are selected;
        /// returns null when the pane is hidden or of another type, or when no section is loaded.
        /// </summary>
        internal static List<ElementDO> GetSelectedLaengsschnittElementeOrAll()
        {
            var pane = FrameworkApplication.DockPaneManager.Find(_dockPaneId);

            if (!pane.IsVisible)
            {
                return null;
            }

            if (pane is LaengsschnittViewModel laengsschnittViewModel)
            {
                if (laengsschnittViewModel.SelectedElementsOnMap.Any())
                {
                    return laengsschnittViewModel.SelectedElementsOnMap.ToList();
                }

                return laengsschnittViewModel.GetLaengsschnittElemente();
            }

            return null;
        }

        /// <summary>
        /// Returns null, not an empty list, when nothing is selected or the pane is hidden.
        /// </summary>
        internal static List<ElementDO> GetSelectedLaengsschnittElemente()
        {
            var pane = FrameworkApplication.DockPaneManager.Find(_dockPaneId);

            if (!pane.IsVisible)
            {
                return null;
            }

            if (pane is LaengsschnittViewModel laengsschnittViewModel && laengsschnittViewModel.SelectedElementsOnMap.Any())
            {
                return laengsschnittViewModel.SelectedElementsOnMap.ToList();
            }

            return null;
        }

        internal static List<ElementDO> GetAllLaengsschnittElemente()
        {
            var pane = FrameworkApplication.DockPaneManager.Find(_dockPaneId);

            if (!pane.IsVisible)
            {
                return null;
            }

            if (pane is LaengsschnittViewModel laengsschnittViewModel)
            {
                return laengsschnittViewModel.GetLaengsschnittElemente();
            }

            return null;
        }

        internal static bool HasSelection()
        {
            var pane = FrameworkApplication.DockPaneManager.Find(_dockPaneId);

            if (!pane.IsVisible)
            {
                return false;
            }

            if (pane is LaengsschnittViewModel laengsschnittViewModel && laengsschnittViewModel.SelectedElementsOnMap.Any())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike the helpers above, this one does not check whether the pane is visible.
        /// </summary>
        internal static GipsLaengsschnittDO GetLaengsschnitt()
        {
            if (FrameworkApplication.DockPaneManager.Find(_dockPaneId) is LaengsschnittViewModel laengsschnittViewModel)
            {
                return laengsschnittViewModel.Laengsschnitt;
            }

            return null;
        }

        private List<ElementDO> GetLaengsschnittElemente()
        {
            if (Laengsschnitt != null)
            {
                // Each call builds a new wrapper around the current section and data system to
                // supply the elements.
                return new GipsLaengsschnittDOWrapper(Laengsschnitt, ExtranSystem).ElementRefs;
            }

            return null;
        }

        /// <summary>
        /// Draws the shown section into the adapter (the view's canvas), fitted to the available
        /// size; false when the drawing fails (the failure is logged).
        /// </summary>
        internal async Task<bool> DrawLaengsschnitt(IEvdaniaLaengsschnittDrawingAdapter adapter, double availableWidth, double availableHeight)
        {
            try
            {
                // The view passes a new adapter on every redraw, so it is attached before each
                // draw; _creator exists only after Init.
                _creator.AttachAdapter(adapter);
                return await _creator.CreateLaengsschnitt(availableWidth, availableHeight);
            }
            catch (Exception ex)
            {
                Logger.Log.Message(ex);
                return false;
            }
        }

        private void Init(LaengsschnittArgs laengsschnittArgs)
        {
            // Bindings first see no section and then the new one; the view ignores the null
            // notification and redraws only on the second.
            Laengsschnitt = null;
            NotifyPropertyChanged(nameof(Laengsschnitt));

            // Each argument is required: a missing one throws ArgumentNullException naming it, and
            // members assigned before it keep their new values.
            Laengsschnitt = laengsschnittArgs.Laengsschnitt ?? throw new ArgumentNullException("Laengsschnitt");
            Katalog = laengsschnittArgs.Katalog ?? throw new ArgumentNullException("Katalog");
            ExtranSystem = laengsschnittArgs.ExtranSystem ?? throw new ArgumentNullException("ExtranSystem");
            Map = laengsschnittArgs.Map ?? throw new ArgumentNullException("Map");
            // The creator reads the results through the shared accessor, which must be set before
            // the first creator is made.
            EvdaniaLaengsschnittCreator.ResultAccessor ??= new GrpcLaengsschnittResultAccessor();
            // A new creator per section uses the section and catalogue set just above. It must
            // exist before the notification below, because the view draws through it on that
            // notification.
            _creator = new EvdaniaLaengsschnittCreator(Laengsschnitt, Katalog);
            NotifyPropertyChanged(nameof(Laengsschnitt));
            NotifyPropertyChanged(nameof(Katalog));
            // From here on, map selection changes refill SelectedElementsOnMap through
            // MapSelectionChanged.
            _subscriptionToken = MapSelectionChangedEvent.Subscribe(args => { MapSelectionChanged(args); }, false);
        }
    }

}
