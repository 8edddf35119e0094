/*
 * Code-behind for the pane's user control; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace FogProModule.ManualAssignment.UI.Views
{
    public partial class ManualAssignmentUserControl : UserControl
    {
        public ManualAssignmentUserControl()
        {
            InitializeComponent();
        }
    }
}
