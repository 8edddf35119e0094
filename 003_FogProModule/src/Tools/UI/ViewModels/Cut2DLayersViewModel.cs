/*
 * Holds the choices of a dialog that cuts 2D layers: five layer flags, whether to cut at a
 * distance from the cut boundaries, the distance itself, and whether multipart features are split.
 * Each setter notifies only on a real change. The five layer flags also notify OkEnabled, which is
 * true while at least one of them is set. OK and close set DialogResult and then call Close, which
 * the hosting code has to assign first.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using FogProModule.Common.UI;

namespace FogProModule.Tools.UI.ViewModels;

public class Cut2DLayersViewModel : INotifyPropertyChanged, IDialogResultViewModel, IHelpCommandViewModel
{
    /// <summary>
    /// Both cutting options start enabled and the distance starts at 10.0. Every layer flag starts
    /// false, so OkEnabled starts false until the user ticks a layer.
    /// </summary>
    private bool schneidenMitAbstandZuAusschneidegrenzen = true;
    private bool multipartFeaturesTeilen = true;
    private double? abstand = 10.00;

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string propName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
    }

    public bool? DialogResult { get; set; }

    private bool abflusshindernis2D;
    /// <summary>
    /// Raising OkEnabled here lets the view re-read the OK state, and the other four layer flags
    /// repeat this pattern.
    /// </summary>
    public bool Abflusshindernis2D
    {
        get => abflusshindernis2D;
        set
        {
            if (value != abflusshindernis2D)
            {
                abflusshindernis2D = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(OkEnabled));
            }
        }
    }

    private bool bruchkante;
    public bool Bruchkante
    {
        get => bruchkante;
        set
        {
            if (value != bruchkante)
            {
                bruchkante = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(OkEnabled));
            }
        }
    }

    private bool strassenablauf;
    public bool Strassenablauf
    {
        get => strassenablauf;
        set
        {
            if (value != strassenablauf)
            {
                strassenablauf = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(OkEnabled));
            }
        }
    }

    private bool gelaendeaenderung;
    public bool Gelaendeaenderung
    {
        get => gelaendeaenderung;
        set
        {
            if (value != gelaendeaenderung)
            {
                gelaendeaenderung = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(OkEnabled));
            }
        }
    }

    private bool detailgebiet;
    public bool Detailgebiet
    {
        get => detailgebiet;
        set
        {
            if (value != detailgebiet)
            {
                detailgebiet = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(OkEnabled));
            }
        }
    }

    public bool SchneidenMitAbstandZuAusschneidegrenzen
    {
        get => schneidenMitAbstandZuAusschneidegrenzen;
        set
        {
            if (value != schneidenMitAbstandZuAusschneidegrenzen)
            {
                schneidenMitAbstandZuAusschneidegrenzen = value;
                OnPropertyChanged();
            }
        }
    }

    public bool MultipartFeaturesTeilen
    {
        get => multipartFeaturesTeilen;
        set
        {
            if (value != multipartFeaturesTeilen)
            {
                multipartFeaturesTeilen = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Nullable, so an empty input can be stored. No range is enforced here, so zero or negative
    /// values pass through unchanged.
    /// </summary>
    public double? Abstand
    {
        get => abstand;
        set
        {
            if (value != abstand)
            {
                abstand = value;
                OnPropertyChanged();
            }
        }
    }

    #region Buttons

    // ok commnd
    public RelayCommand OkCommand => new RelayCommand(param => OnOkClick());

    /// <summary>
    /// For example, setting only Bruchkante gives true and clearing all five gives false. The two
    /// cutting options take no part in this.
    /// </summary>
    public bool OkEnabled
    {
        get
        {
            return Abflusshindernis2D ||
                   Bruchkante ||
                   Strassenablauf ||
                   Gelaendeaenderung ||
                   Detailgebiet;
        }
    }

    /// <summary>
    /// Close has to be assigned before this runs, because it is called directly.
    /// </summary>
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

    #region IHelpCommandViewModel Members

    public ICommand HelpCommand => new HelpCommand(FogProHelpIds.Objekte2DZuschneiden);

    #endregion
}
