using System.Windows;
using System.Windows.Controls;
using FogProModule.Laengsschnitt.Drawing;
using FogProModule.Laengsschnitt.Export;
using FogProModule.Project;
using Evdania.Gui.Controls;

namespace FogProModule.Laengsschnitt
{
    /// <summary>
    /// Interaction logic for LaengsschnittView.xaml
    /// </summary>
    public partial class LaengsschnittView : UserControl
    {


        /// <summary>
        /// Code-behind only; data and commands are provided by LaengsschnittViewModel.
        /// </summary>
        public LaengsschnittView()
        {
            InitializeComponent();
        }




    }
}
