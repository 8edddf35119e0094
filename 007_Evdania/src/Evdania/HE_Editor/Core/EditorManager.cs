using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using Evdania.Gui.Controls;

namespace Evdania.HE_Editor.Core
{
    /// <summary>
    /// The editor core of one running program: the open system, the catalogue of object types,
    /// the list of open windows and the dialogs. The dialogs themselves are not part of the core:
    /// a window library registers them (DialogFactory, WpfDialogFactory, ObjectDialogFactory).
    /// </summary>
    public class EditorManager
    {
        private Katalogdefinition _katalog;
        private readonly Dictionary<Type, object> _viewModelContexts = new Dictionary<Type, object>();

        public static EditorManager Manager { get; } = new EditorManager();

        private EditorManager()
        {
            BusinessEntity.ModalDialogRequested += ShowModalObjectDialog;
        }

        public static EditorManager GetInstance() => Manager;

        /// <summary>The main window (network view).</summary>
        public static IFrmEditorMain MainWindow { get; set; }

        public ExtranSystem ExtranSystem { get; set; }

        public IFogProExportProvider FogProExportProvider { get; set; }

        /// <summary>What the program does around the simulations the editor starts.</summary>
        public IEvdaniaSimulationCustomActions SimulationCustomActions { get; set; }

        /// <summary>Custom actions of the object dialogs (set by the program).</summary>
        public object ObjectDialogCustomActionsFactory { get; set; }

        /// <summary>The list of open non-modal windows.</summary>
        public Fensterliste fensterListe { get; } = new Fensterliste();

        public Icon Icon { get; set; }

        /// <summary>Creates a dialog form by its full type name.</summary>
        public Func<string, Form> DialogFactory { get; set; }

        /// <summary>Creates the list dialog (WPF) of an entity type.</summary>
        public Func<Type, Window> WpfDialogFactory { get; set; }

        /// <summary>Creates the object dialog of an entity (a Form or a WPF Window).</summary>
        public Func<BusinessEntity, object> ObjectDialogFactory { get; set; }

        /// <summary>The catalogue of the types stored in the model database.</summary>
        public Katalogdefinition Katalog
        {
            get
            {
                if (_katalog == null)
                {
                    _katalog = new Katalogdefinition(
                        typeof(BusinessEntity).Assembly.GetTypes()
                            .Where(t => typeof(BusinessEntity).IsAssignableFrom(t) && !t.IsAbstract)
                            .Select(t => (type: t, table: BusinessEntity.GetTableName(t)))
                            .Where(x => x.table != null)
                            .OrderBy(x => x.type.Name)
                            .Select(x => new KatalogdefinitionTabelle(x.type.Name, ExtranSystem.DefaultNamePrefix(x.type), x.table)));
                }
                return _katalog;
            }
        }

        /// <summary>
        /// Prepares the editor for the system in ExtranSystem: windows of the previous system are
        /// closed and the contexts are cleared.
        /// </summary>
        public void InitializeExtranSystem()
        {
            fensterListe.CloseAllWindowsNoValidation(false);
            _viewModelContexts.Clear();
        }

        /// <summary>An extra context handed to the dialogs of that entity type.</summary>
        public void AddAdditionalViewModelContext(Type type, object context)
        {
            _viewModelContexts[type] = context;
        }

        public object GetAdditionalViewModelContext(Type type)
        {
            return _viewModelContexts.TryGetValue(type, out object context) ? context : null;
        }

        /// <summary>Assigns the single areas automatically (see FlaechenAutomZuordnen).</summary>
        public int FlaechenAutomZuweisen(FlaechenAutomZuordnen.EFlaechenZuweisenTyp typ, List<FlaecheDO> flaechen)
        {
            if (ExtranSystem == null)
            {
                throw new InvalidOperationException("Kein Modell geöffnet.");
            }
            return new FlaechenAutomZuordnen(ExtranSystem).Zuweisen(typ, flaechen);
        }

        public Form CreateDialog(string typeName)
        {
            if (DialogFactory != null)
            {
                return DialogFactory(typeName);
            }
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(typeName, false))
                .FirstOrDefault(t => t != null && typeof(Form).IsAssignableFrom(t))
                ?? throw new InvalidOperationException($"Dialog {typeName} ist nicht vorhanden.");
            return (Form)Activator.CreateInstance(type);
        }

        public DialogResult ShowModalDialog(Form form)
        {
            if (Icon != null)
            {
                form.Icon = Icon;
            }
            return form.ShowDialog(MainWindow as IWin32Window);
        }

        public Window ShowWpfDialog<T>() where T : BusinessEntity
        {
            Window window = (WpfDialogFactory ?? throw new InvalidOperationException("Kein Dialog für " + typeof(T).Name + " registriert."))(typeof(T));
            window.Show();
            return window;
        }

        /// <summary>Shows the object dialog of the entity and waits until it is closed.</summary>
        public void ShowModalObjectDialog(BusinessEntity entity)
        {
            object dialog = (ObjectDialogFactory ?? throw new InvalidOperationException("Kein Objektdialog registriert."))(entity);
            switch (dialog)
            {
                case Form form:
                    using (form)
                    {
                        ShowModalDialog(form);
                    }
                    break;
                case Window window:
                    window.ShowDialog();
                    break;
            }
        }

        public object ShowObjectDialog(BusinessEntity entity)
        {
            object dialog = (ObjectDialogFactory ?? throw new InvalidOperationException("Kein Objektdialog registriert."))(entity);
            switch (dialog)
            {
                case Form form:
                    fensterListe.ShowFensterlistenDialog(form);
                    break;
                case Window window:
                    window.Show();
                    break;
            }
            return dialog;
        }
    }

    /// <summary>
    /// The open non-modal windows of the editor; they are closed together, e.g. when the project
    /// closes.
    /// </summary>
    public class Fensterliste
    {
        // Held as objects, so that an empty list never loads Windows Forms (the list is asked on
        // every project close, also where no window can be shown).
        private readonly List<object> _forms = new List<object>();

        public IReadOnlyList<Form> Fenster => _forms.Cast<Form>().ToList();

        /// <summary>Shows the form non-modally and keeps it in the list until it closes.</summary>
        public void ShowFensterlistenDialog(Form form)
        {
            if (!_forms.Contains(form))
            {
                _forms.Add(form);
                form.FormClosed += (s, e) => _forms.Remove(form);
            }
            form.Show();
        }

        /// <summary>True if every open window may be closed (none refuses its closing).</summary>
        public bool CanCloseAllWindows()
        {
            return _forms.OfType<ICanClose>().All(canClose => canClose.CanClose());
        }

        /// <summary>Closes all windows; with validation each may refuse (then it stays open).</summary>
        public void CloseAllWindows(bool validate)
        {
            if (_forms.Count > 0)
            {
                CloseForms(validate, false, false);
            }
        }

        /// <summary>Closes all windows without asking them; with dispose they are disposed too.</summary>
        public void CloseAllWindowsNoValidation(bool dispose)
        {
            if (_forms.Count > 0)
            {
                CloseForms(false, dispose, true);
            }
        }

        private void CloseForms(bool validate, bool dispose, bool clear)
        {
            foreach (Form form in _forms.ToList())
            {
                if (validate && form is ICanClose canClose && !canClose.CanClose())
                {
                    continue;
                }
                form.Close();
                if (dispose)
                {
                    form.Dispose();
                }
            }
            if (clear)
            {
                _forms.Clear();
            }
        }
    }

    /// <summary>A window that may refuse to be closed (e.g. with unsaved input).</summary>
    public interface ICanClose
    {
        bool CanClose();
    }

    /// <summary>The longitudinal section context handed to the dialogs of GipsLaengsschnittDO.</summary>
    public class LaengsschnittContext
    {
        public IEvdaniaLaengsschnittNetzansicht LaengsschnittNetzansicht { get; set; }

        public Evdania.Gui.Controls.ILaengsschnittResultManager LaengsschnittResultManager { get; set; }
    }
}
