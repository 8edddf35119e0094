/*
 * Exposes a nullable dialog result together with an OK command and a flag saying whether OK is
 * enabled.
 */
namespace FogProModule.Common.UI
{
    public interface IDialogResultViewModel
    {
        bool? DialogResult { get; }

        RelayCommand OkCommand { get; }

        bool OkEnabled { get; }
    }
}
