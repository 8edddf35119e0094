/*
 * View model for a dialog with one on/off option and one distance value. The distance is bound
 * both as a number and as text, and the text form formats and parses with the current culture. OK
 * sets DialogResult to true and calls CloseAction, while Close only calls CloseAction and leaves
 * DialogResult null. The caller reads DialogResult after the dialog closes to tell the two
 * outcomes apart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using FogProModule.Common.UI;
using Evdania.IO.Logger;
using System.Globalization;

namespace FogProModule.SelectionTools.UI.ViewModels
{
    public class SelectNodesWithinBoundaryViewModel : INotifyPropertyChanged, IHelpCommandViewModel
    {
        #region fields

        private bool _considerStorages;
        private double _distanceFromBoundary;

        #endregion

        #region c'tors
        public SelectNodesWithinBoundaryViewModel()
        {
            // The pattern shows at most two decimals and drops trailing zeros, so 3.14159 shows as
            // 3.14 and 2.0 as 2.
            _stringFormat = "{0:0.##}";
        }
        #endregion

        #region properties
        public bool ConsiderStorages
        {
            get => _considerStorages;
            set
            {
                _considerStorages = value;
                OnPropertyChanged();
            }
        }
        
        public double DistanceFromBoundary
        {
            get { return _distanceFromBoundary; }
            set 
            { 
                _distanceFromBoundary = value;
                OnPropertyChanged();
            }
        }

        readonly string _stringFormat;

        public string DistanceFromBoundaryText
        {
            get 
            {
                return string.Format(_stringFormat, _distanceFromBoundary);
            }
            set
            {
                try
                {
                    // Parsing follows the current culture, as string.Format does in the getter, so
                    // under a German culture 1,5 reads as one and a half. A null value gives 0,
                    // and on unparsable input the message is shown and logged while the previous
                    // distance is kept.
                    _distanceFromBoundary = Convert.ToDouble(value, CultureInfo.CurrentCulture);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                    Evdania.IO.Logger.Log.Message(ex);
                }
            }
        }
        #endregion

        #region Dialog Result
        public bool? DialogResult { get; private set; }
        
        /// <summary>
        /// Set by the view to close its window; when it is unset, both commands close nothing.
        /// </summary>
        public Action CloseAction { get; set; }

        #region OK

        public RelayCommand OkCommand
        {
            // A new command object is created on each read of the property.
            get => new RelayCommand(param => OnOkClick());
        }

        public bool OkEnabled
        {
            get
            {
                return true;
            }
        }

        void OnOkClick()
        {
            DialogResult = true;
            CloseAction?.Invoke();
        }
        #endregion

        #region CLOSE

        public RelayCommand CloseCommand
        {
            get => new RelayCommand(param => OnClose());
        }

        void OnClose()
        {
            CloseAction?.Invoke();
        }

        #endregion
        #endregion
        
        #region Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Returns false and raises nothing when the value is unchanged, or true after storing
            // it and notifying.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        #endregion
        
        public ICommand HelpCommand
        { 
          // Opens help at the help topic id for this dialog.
          get => new HelpCommand(FogProHelpIds.SchaechteAuswaehlen);
        }
    }
}
