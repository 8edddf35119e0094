/*
 * Holds the two options of a dialog that inherits catchment area assignments: whether existing
 * assignments are overwritten, and whether only the selected areas are processed. The second
 * option depends on the object IDs passed to the constructor. OK and close set DialogResult before
 * calling Close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using FogProModule.Common.UI;

namespace FogProModule.Tools.UI.ViewModels;

public class EinzugsflaechenZuordnungVererbenViewModel : INotifyPropertyChanged, IDialogResultViewModel, IHelpCommandViewModel
{
    private readonly List<long> _oids;
    private bool _bestehendeZuordnungUeberschreiben;
    private bool _nurAusgewaehlteEinzugsflaechen = true;

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string propName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
    }

    public bool? DialogResult { get; set; }

    public EinzugsflaechenZuordnungVererbenViewModel(List<long> oids)
    {
        _oids = oids;
    }

    /// <summary>
    /// False for a null or empty ID list.
    /// </summary>
    public bool HasSelection => _oids != null && _oids.Any();

    public bool NurAusgewaehlteEinzugsflaechen
    {
        // Without a selection the getter reports false whatever was stored, so the stored default
        // of true only takes effect when IDs were passed.
        get
        {
            if (!HasSelection)
            {
                return false;
            }
            return _nurAusgewaehlteEinzugsflaechen;
        }
        set
        {
            // The setter raises a notification even when the value is unchanged.
            _nurAusgewaehlteEinzugsflaechen = value;
            OnPropertyChanged();
        }
    }

    public bool BestehendeZuordnungueberschreiben
    {
        get => _bestehendeZuordnungUeberschreiben;
        set
        {
            _bestehendeZuordnungUeberschreiben = value;
            OnPropertyChanged();
        }
    }

    #region Buttons

    // ok command
    public RelayCommand OkCommand => new RelayCommand(param => OnOkClick());

    public bool OkEnabled => true;

    private void OnOkClick()
    {
        DialogResult = true;
        Close();
    }

    // close/cancel command
    public RelayCommand CloseCommand => new RelayCommand(param => OnClose());

    private void OnClose()
    {
        DialogResult = false;
        Close();
    }

    public Action Close { get; set; }

    #endregion

    public ICommand HelpCommand => new HelpCommand("9709");
}
