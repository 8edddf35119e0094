// Stand-in for the view model of the maker's settings window: it holds the page the window opens on.
namespace Evdania.HE_Editor.Core.Windows.ViewModels
{
    /// <summary>The settings window's data: the page it opens on.</summary>
    public class EinstellungenViewModel
    {
        /// <summary>The pages of the settings window that the program opens directly.</summary>
        public enum EinstellungsPage
        {
            Emails,
            Netzansicht
        }

        public EinstellungenViewModel(EinstellungsPage startPage)
        {
            StartPage = startPage;
        }

        public EinstellungsPage StartPage { get; }
    }
}
