// Stand-in for the maker's settings window (WPF): a plain window titled "Einstellungen" naming the page it opens on.
using System.Windows;
using System.Windows.Controls;
using Evdania.HE_Editor.Core.Windows.ViewModels;

namespace Evdania.HE_Editor.Core.Windows.Views
{
    public class EinstellungenView : Window
    {
        public EinstellungenView(EinstellungenViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = viewModel;
            Title = $"Einstellungen – {viewModel.StartPage}";
            Width = 420;
            Height = 140;
            Content = new TextBlock
            {
                Margin = new Thickness(12),
                TextWrapping = TextWrapping.Wrap,
                Text = $"Einstellungen, Seite {viewModel.StartPage}: das Fenster des Herstellers ist hier nicht vorhanden."
            };
        }

        public EinstellungenViewModel ViewModel { get; }
    }
}
