/*
 * Closes object dialogs, either only the WinForms ones or all of them.
 */
namespace FogProModule.Synchronization
{
    internal interface IObjectDialogHandler
    {
        void CloseWinFormsDialogsOnly();

        void CloseAllObjectDialogs();
    }
}
