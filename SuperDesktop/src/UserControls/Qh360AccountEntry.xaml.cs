/*
 * Code-behind for a XAML user control that only loads its component.
 */
using System.Windows.Controls;

namespace SuperDesktop.UserControls
{
    /// <summary>
    /// Qh360AccountEntry.xaml 的交互逻辑
    /// </summary>
    public partial class Qh360AccountEntry : UserControl
    {
        public Qh360AccountEntry()
        {
            // InitializeComponent builds the control from its XAML markup; it must run before any
            // element declared there is used.
            InitializeComponent();
        }
    }
}
