/*
 * Holds the options and the OK or cancel result of a dialog: whether to limit the run to the
 * passed OIDs and whether to overwrite existing values. OK and cancel set DialogResult, then call
 * the Close delegate that the view must assign beforehand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using FogProModule.Common.UI;

namespace FogProModule.Tools.UI.ViewModels;

public class BefestigungsgradAktualisierenViewModel : INotifyPropertyChanged, IDialogResultViewModel, IHelpCommandViewModel
{
    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string propName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
    }

    // Liste der ausgewählten Einzugsflächen-OIDs 
    private readonly List<long> _oids;

    public BefestigungsgradAktualisierenViewModel(List<long> oids)
    {
        _oids = oids;
    }

    /// <summary>
    /// False for a null or empty list.
    /// </summary>
    public bool HasSelection => _oids != null && _oids.Any();

    public bool? DialogResult { get; set; }

    private bool _nurAusgewaehlteEinzugsflaechen = true;

    public bool NurAusgewaehlteEinzugsflaechen
    {
        // Reads false whenever there is no selection, whatever was stored; the stored value starts
        // as true.
        get => HasSelection && _nurAusgewaehlteEinzugsflaechen;
        set
        {
            // No equality check, so PropertyChanged is raised on every assignment.
            _nurAusgewaehlteEinzugsflaechen = value;
            OnPropertyChanged(nameof(NurAusgewaehlteEinzugsflaechen));
        }
    }

    private bool _bestehendeBefestigungsgradeUeberschreiben;

    public bool BestehendeBefestigungsgradeUeberschreiben
    {
        get => _bestehendeBefestigungsgradeUeberschreiben;
        set
        {
            _bestehendeBefestigungsgradeUeberschreiben = value;
            OnPropertyChanged(nameof(BestehendeBefestigungsgradeUeberschreiben));
        }
    }

    public RelayCommand OkCommand => new RelayCommand(_ => { this.OnOkClick(); });
    public bool OkEnabled => true;

    private void OnOkClick()
    {
        // Set before Close so the result is in place when the dialog closes.
        this.DialogResult = true;
        this.Close();
    }

    public RelayCommand CloseCommand => new RelayCommand(_ => { this.OnClose(); });

    private void OnClose()
    {
        this.DialogResult = false;
        this.Close();
    }

    /// <summary>
    /// Must be assigned by the view before either command runs.
    /// </summary>
    public Action Close { get; set; }
    public ICommand HelpCommand => new HelpCommand("9709");
}
