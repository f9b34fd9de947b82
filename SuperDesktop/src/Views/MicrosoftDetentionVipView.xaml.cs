/*
 * Window whose code-behind only loads its XAML-defined content.
 */
using System.Windows;

namespace SuperDesktop.Views
{
    public partial class MicrosoftDetentionVipView : Window
    {
        public MicrosoftDetentionVipView()
        {
            InitializeComponent();
        }
    }
}
