/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace SuperDesktop.Views
{
    /// <summary>
    /// TipView.xaml 的交互逻辑
    /// </summary>
    public partial class TipView : UserControl
    {
        public TipView()
        {
            InitializeComponent();
        }
    }
}
