using FogProModule.Common;
using FogProModule.Common.UI;
using Evdania.ProgramManagement;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FogProModule.Tools.UI.ViewModels
{
    public class AboutDialogViewModel : INotifyPropertyChanged
    {
        #region Constructors

        public AboutDialogViewModel()
        {
            this.CopyRight = AssemblyHelper.Copyright;
            this.Version = AssemblyHelper.VersionString;

            var aufrufendeProgrammHelper = LizenzManager.Instance;

            // Kunde is read only after ValidateLicence has run on the same licence manager
            // instance.
            aufrufendeProgrammHelper.ValidateLicence(false);
            this.LizenNummer = aufrufendeProgrammHelper.Kunde;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// These are set only in the constructor and raise no change notification, so their values
        /// must be final before the view binds.
        /// </summary>
        public string CopyRight { get; private set; }
        public string Version { get; private set; }
        public string LizenNummer { get; private set; }

        /// <summary>
        /// Assigned by the owning view; OnOkClick calls it without a null check, so it must be set
        /// before OK is used.
        /// </summary>
        public Action Close { get; set; }

        #endregion Properties

        #region Commands

        /// <summary>
        /// A new command is built on every read; it holds no state of its own.
        /// </summary>
        public RelayCommand MouseDoubleClickCommand
        {
            get
            {
                return new RelayCommand(param => this.OnLogoClick());
            }
        }

        /// <summary>
        /// OnLogoClick
        /// </summary>
        private void OnLogoClick()
        {
            LizenzManager.Instance.ShowLizenzViewer();
        }

        public RelayCommand OkCommand
        {
            get
            {
                return new RelayCommand(param => this.OnOkClick());
            }
        }

        /// <summary>
        /// OK is always enabled; the dialog has nothing to validate.
        /// </summary>
        public bool OkEnabled { get { return true; } }


        private void OnOkClick()
        {
            this.Close();
        }

        #endregion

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
    }
}
