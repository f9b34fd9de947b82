/*
 * Code-behind for a XAML user control that only loads its component.
 */
using System.Windows.Controls;

namespace SuperDesktop.UserControls
{
    public partial class Qh360AccountEntry : UserControl
    {
        public Qh360AccountEntry()
        {
            InitializeComponent();
        }
    }
}
