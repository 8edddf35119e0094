/*
 * Backs the bulk rename dialog, where the user picks one of seven entity types shown with resource
 * labels and a .txt mapping file chosen through a file dialog. OK is enabled only while the path
 * names an existing file. Pressing it sets DialogResult to true and calls the CloseAction the view
 * assigns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using FogProModule.Common.UI;
using FogProModule.Tools.UI;
using FogProModule.Tools.UI.ViewModels;
using Evdania.Extran.Data.DataObjects;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace FogProModule.BulkRename.UI.ViewModels;

internal partial class BulkRenameViewModel : ViewModelBase, IDialogResultViewModel, IHelpCommandViewModel
{
    /// <summary>
    /// The toolkit's source generator creates the public SelectedType property, with change
    /// notification, from this field.
    /// </summary>
    [ObservableProperty]
    private Type _selectedType;
    private string _mappingFilePath;
    /// <summary>
    /// Type-and-label pairs for the type selector, filled once in the constructor; they are the
    /// same seven types BulkRenameTool.Rename dispatches on.
    /// </summary>
    public List<UiHelper<Type>> SupportedTypes { get; } = new();

    public BulkRenameViewModel()
    {
        DefineSupportedTypes();
        // Starts on the first listed type so the dialog opens with a selection.
        SelectedType = typeof(KnotenDO);
    }

    private void DefineSupportedTypes()
    {
        SupportedTypes.Add(new UiHelper<Type>(typeof(KnotenDO), Properties.Resources.Schachtelemente));
        SupportedTypes.Add(new UiHelper<Type>(typeof(KanteDO), Properties.Resources.Transportelemente));
        SupportedTypes.Add(new UiHelper<Type>(typeof(StrassenablaufDO), Properties.Resources.Strassenablaeufe));
        SupportedTypes.Add(new UiHelper<Type>(typeof(RegenwasserbehandlungDO),
            Properties.Resources.Regenwasserbehandlungen));
        SupportedTypes.Add(new UiHelper<Type>(typeof(EinzeleinleiterDO), Properties.Resources.EinzeleinleiterPlural));
        SupportedTypes.Add(new UiHelper<Type>(typeof(GipsEinzugsflaecheDO),
            Properties.Resources.Modellierungsflaechen));
        SupportedTypes.Add(new UiHelper<Type>(typeof(FlaecheDO), Properties.Resources.Einzelflaechen));
    }

    [RelayCommand]
    private void SearchFile()
    {
        using CommonOpenFileDialog dialog = new();
        CommonFileDialogFilter filter = new(Properties.Resources.Textdateien, "*.txt");
        dialog.Filters.Add(filter);

        // Cancelling leaves the previous path untouched.
        CommonFileDialogResult result = dialog.ShowDialog();
        if (result == CommonFileDialogResult.Ok)
        {
            MappingFilePath = dialog.FileName;
        }
    }

    public string MappingFilePath
    {
        get => _mappingFilePath;
        set
        {
            // Skipping an unchanged value avoids raising needless notifications.
            if (value == _mappingFilePath)
            {
                return;
            }

            _mappingFilePath = value;
            OnPropertyChanged(nameof(MappingFilePath));
            // OkEnabled is derived from the path, so its change is raised too. File.Exists is only
            // checked when the binding rereads it, so a file deleted afterwards keeps OK enabled
            // until the path changes.
            OnPropertyChanged(nameof(OkEnabled));
        }
    }

    public bool OkEnabled => MappingFilePath != null && File.Exists(MappingFilePath);

    /// <summary>
    /// Each read builds a new command, and its handler ignores the parameter.
    /// </summary>
    public FogProModule.Common.UI.RelayCommand OkCommand => new(param => { OnOkClick(); });

    private void OnOkClick()
    {
        DialogResult = true;
        // If no view has set CloseAction, only DialogResult changes.
        CloseAction?.Invoke();
    }

    public ICommand HelpCommand => new HelpCommand(FogProHelpIds.Massenumbenennung);
}
