/*
 * View model for a list in which the user picks one of the given business entities, each shown as
 * type and name. FlashCommand highlights the selected entity on the map without waiting for it.
 * ItemDoubleClickCommand accepts the choice by setting DialogResult and calling CloseAction, which
 * the view supplies. Both commands do nothing while no item is selected, and both swallow any
 * exception thrown inside them.
 */
using FogProModule.Common.UI;
using FogProModule.Project;
using Evdania.Business.Framework;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace FogProModule.ObjectDialog.ViewModels
{
    internal class ObjectListChoiceViewModel : SelectionViewModel<BusinessEntity>
    {
        private readonly FogProMap _map;

        public ObjectListChoiceViewModel(FogProMap map, List<BusinessEntity> entities)
        {
            _map = map;
            // Each entity is wrapped once here, at construction.
            ItemList = entities.Select(entity => GetUiHelper(entity)).ToList();
        }

        private UiHelper<BusinessEntity> GetUiHelper(BusinessEntity entity)
        {
            // The display text joins Objektart and Name with a space, e.g. Name S12 shows as the
            // Objektart, a space, then S12.
            string displayName = $"{entity.Objektart} {entity.Name}";
            return new UiHelper<BusinessEntity>(entity, displayName);
        }

        public RelayCommand FlashCommand
        {
            get
            {
                return new RelayCommand((o) =>
                {
                    try
                    {
                        if (SelectedItem != null)
                        {
#pragma warning disable CS4014 // Da auf diesen Aufruf nicht gewartet wird, wird die Ausführung der aktuellen Methode fortgesetzt, bevor der Aufruf abgeschlossen ist. Erwägen Sie die Verwendung des Operators "await" für das Ergebnis des Aufrufs.
                            // This runs on a thread-pool task and is not awaited, so the command
                            // returns at once. An error from FlashObject is not caught by the
                            // surrounding catch.
                            Task.Run(async () => await _map.FlashObject(SelectedItem.Id));
#pragma warning restore CS4014 // Da auf diesen Aufruf nicht gewartet wird, wird die Ausführung der aktuellen Methode fortgesetzt, bevor der Aufruf abgeschlossen ist. Erwägen Sie die Verwendung des Operators "await" für das Ergebnis des Aufrufs.
                        }
                    }
                    catch { }
                });
            }
        }

        public RelayCommand ItemDoubleClickCommand
        {
            get
            {
                return new RelayCommand((o) =>
                {
                    try
                    {
                        if (SelectedItem != null)
                        {
                            // DialogResult is set before closing so the opener can see that a
                            // choice was accepted.
                            DialogResult = true;
                            CloseAction?.Invoke();
                        }
                    }
                    catch { }
                });
            }
        }
    }
}
