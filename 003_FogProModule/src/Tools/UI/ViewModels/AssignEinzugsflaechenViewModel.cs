/*
 * Holds the options a WPF dialog binds to for the catchment-area assignment: a choice between two
 * methods, a distance, a splitting mode, three water-type filters, several restriction flags, the
 * selected area ids and a group name with its list of choices. Paired radio-button properties
 * share one backing field, so one flag is always the negation of the other. OK and Close both run
 * CloseAction, but only OK sets DialogResult to true, so the caller reads DialogResult after the
 * window closes to tell a confirmation from a cancel.
 */
using FogProModule.Common.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace FogProModule.Tools.UI.ViewModels
{
    public class AssignEinzugsflaechenViewModel : INotifyPropertyChanged, IHelpCommandViewModel, IAssigCatchmentAreasProperties
    {
        #region Properties

        /// <summary>
        /// MethodDistance and MethodThiessen share this field: false, the default, means the
        /// Thiessen method is selected.
        /// </summary>
        private bool _methodDistance = false;
        public bool MethodDistance
        {
            get { return _methodDistance; }
            set
            {
                // Assigns and notifies without an equality check, and raises both names so that
                // both bound radio buttons refresh together.
                _methodDistance = value;
                this.OnPropertyChanged("MethodDistance");
                this.OnPropertyChanged("MethodThiessen");
            }
        }
        public bool MethodThiessen
        {
            // Always the opposite of MethodDistance; setting it routes through that setter, which
            // raises both notifications.
            get { return !_methodDistance; }
            set
            {
                this.MethodDistance = !value;
            }
        }

        private double _distance = 0;
        public double Distance
        {
            get { return _distance; }
            set
            {
                // SetField has already raised PropertyChanged for "Distance" through
                // CallerMemberName, so listeners get that name twice per real change and nothing
                // when the value is unchanged; the other SetField-based properties behave the same
                // way.
                if (SetField(ref _distance, value))
                {
                    OnPropertyChanged("Distance");
                }
            }
        }

        /// <summary>
        /// Same pairing as the method flags: false, the default, means AlleFlaechenTeilen reads
        /// true.
        /// </summary>
        private bool _geschnitteneFlaechenTeilen = false;
        public bool GeschnitteneFlaechenTeilen
        {
            get { return _geschnitteneFlaechenTeilen; }
            set
            {
                _geschnitteneFlaechenTeilen = value;
                this.OnPropertyChanged("GeschnitteneFlaechenTeilen");
                this.OnPropertyChanged("AlleFlaechenTeilen");
            }
        }
        public bool AlleFlaechenTeilen
        {
            get { return !GeschnitteneFlaechenTeilen; }
            set
            {
                this.GeschnitteneFlaechenTeilen = !value;
            }
        }

        private bool _regenwasser = true;
        public bool Regenwasser
        {
            get { return _regenwasser; }
            set
            {
                if (SetField(ref _regenwasser, value))
                {
                    OnPropertyChanged("Regenwasser");
                }
            }
        }

        private bool _schmutzwasser = true;
        public bool Schmutzwasser
        {
            get { return _schmutzwasser; }
            set
            {
                if (SetField(ref _schmutzwasser, value))
                {
                    OnPropertyChanged("Schmutzwasser");
                }
            }
        }

        private bool _mischwasser = true;
        /// <summary>
        /// The property name and its notification string are both spelled "Mischwaser", so bindings
        /// must use that spelling.
        /// </summary>
        public bool Mischwaser
        {
            get { return _mischwasser; }
            set
            {
                if (SetField(ref _mischwasser, value))
                {
                    OnPropertyChanged("Mischwaser");
                }
            }
        }

        private bool _nurUnzugeordnete = true;
        public bool NurUnzugeordnete
        {
            get { return _nurUnzugeordnete; }
            set
            {
                if (SetField(ref _nurUnzugeordnete, value))
                {
                    OnPropertyChanged("NurUnzugeordnete");
                }
            }
        }

        private bool _transporthaltungenIgnorieren = true;
        public bool TransporthaltungenIgnorieren
        {
            get { return _transporthaltungenIgnorieren; }
            set
            {
                if (SetField(ref _transporthaltungenIgnorieren, value))
                {
                    OnPropertyChanged("TransporthaltungenIgnorieren");
                }
            }
        }


        /// <summary>
        /// Starts as an empty list, but the setter stores whatever it is given, including null.
        /// </summary>
        private List<int> _ausgewaehlteEinzugsflaechen = new List<int>();
        public List<int> AusgewaehlteEinzugsflaechen
        {
            get { return _ausgewaehlteEinzugsflaechen; }
            // Raises no notification for the list itself; instead it drives the "only selected
            // areas" option. For example, assigning {3, 7} enables the option and leaves its
            // checked state alone, while assigning null or an empty list unchecks it and then
            // disables it.
            set
            {
                this._ausgewaehlteEinzugsflaechen = value;
                if (this._ausgewaehlteEinzugsflaechen != null && this._ausgewaehlteEinzugsflaechen.Count > 0)
                {
                    NurAusgewaehlteEinzugsflaechenEnabled = true;
                }
                else
                {
                    NurAusgewaehlteEinzugsflaechen = false;
                    NurAusgewaehlteEinzugsflaechenEnabled = false;
                }
            }
        }

        /// <summary>
        /// Defaults to true although the list starts empty; it only becomes false once the
        /// AusgewaehlteEinzugsflaechen setter receives null or an empty list.
        /// </summary>
        private bool _nurAusgewaehlteEinzugsflaechen = true;
        public bool NurAusgewaehlteEinzugsflaechen
        {
            get { return _nurAusgewaehlteEinzugsflaechen; }
            set
            {
                if (SetField(ref _nurAusgewaehlteEinzugsflaechen, value))
                {
                    OnPropertyChanged("NurAusgewaehlteEinzugsflaechen");
                }
            }
        }

        private bool _nurAusgewaehlteEinzugsflaechenEnabled = true;
        public bool NurAusgewaehlteEinzugsflaechenEnabled
        {
            get { return _nurAusgewaehlteEinzugsflaechenEnabled; }
            set
            {
                if (SetField(ref _nurAusgewaehlteEinzugsflaechenEnabled, value))
                {
                    OnPropertyChanged("NurAusgewaehlteEinzugsflaechenEnabled");
                }
            }
        }

        #region Zuweisung Gruppenname

        /// <summary>
        /// Starts as null, which the Gruppen setter replaces with "" on the first assignment of a
        /// list.
        /// </summary>
        private string _gruppe;
        public string Gruppe
        {
            get { return _gruppe; }
            set
            {
                if (SetField(ref _gruppe, value))
                {
                    OnPropertyChanged("Gruppe");
                }
            }
        }

        private List<string> _gruppen;
        public List<string> Gruppen
        {
            get { return _gruppen; }
            // The value must not be null, because Contains would throw. The caller's own list gets
            // an empty entry appended, so the choices always include a blank group.
            set
            {
                if (!value.Contains(""))
                    value.Add("");

                // List equality is by reference, so assigning the same instance again raises no
                // notification, even if an empty entry was just added to it.
                if (SetField(ref _gruppen, value))
                {
                    OnPropertyChanged("Gruppen");
                }

                // Runs even when SetField returned false. For example, with Gruppe "B" and a new
                // list {"A"}, the list becomes {"A", ""} and Gruppe is reset to ""; with {"A",
                // "B"}, Gruppe stays "B".
                if (!_gruppen.Contains(_gruppe))
                    Gruppe = "";
            }
        }
        #endregion


        /// <summary>
        /// Null until OK is pressed, and it stays null when the window is closed through
        /// CloseCommand.
        /// </summary>
        public bool? DialogResult { get; private set; }
        public Action CloseAction { get; set; }

        #endregion Properties


        #region Commands

        public RelayCommand OkCommand
        {
            get
            {
                // Each read creates a new RelayCommand without a CanExecute condition.
                return new RelayCommand(param => this.OnOkClick());
            }
        }

        public bool OkEnabled { get { return true; } }

        private void OnOkClick()
        {
            // Set before CloseAction runs, so code triggered by the closing already sees true.
            this.DialogResult = true;
            CloseAction?.Invoke();
        }

        public RelayCommand CloseCommand
        {
            get
            {
                return new RelayCommand(param => this.OnClose());
            }
        }

        private void OnClose()
        {
            // Leaves DialogResult unchanged, so the caller sees the dialog as not confirmed.
            CloseAction?.Invoke();
        }

        #endregion Commands

        #region INotifyPropertyChanged

        /// <summary>
        /// Multicast event for property change notifications.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Checks if a property already matches a desired value.  Sets the property and
        /// notifies listeners only when necessary.
        /// </summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="field">Reference to a property with both getter and setter.</param>
        /// <param name="value">Desired value for the property.</param>
        /// <param name="propertyName">Name of the property used to notify listeners.  This
        /// value is optional and can be provided automatically when invoked from compilers that
        /// support CallerMemberName.</param>
        /// <returns>True if the value was changed, false if the existing value matched the
        /// desired value.</returns>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Uses value equality for double, bool and string, and reference equality for the
            // lists.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Notifies listeners that a property value has changed.
        /// </summary>
        /// <param name="propertyName">Name of the property used to notify listeners.  This
        /// value is optional and can be provided automatically when invoked from compilers
        /// that support <see cref="CallerMemberNameAttribute"/>.</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Each read creates a new HelpCommand with this dialog's help id.
        /// </summary>
        public ICommand HelpCommand => new HelpCommand(FogProHelpIds.AssignEinzugsflaechen);
    }
}
