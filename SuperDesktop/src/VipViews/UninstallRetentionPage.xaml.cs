/*
 * Window that opens the Tips popup while the pointer is over an image and closes it when the
 * pointer leaves.
 */
using SuperDesktop.VipViewModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace SuperDesktop.VipViews
{
    /// <summary>
    /// UninstallRetentionPage.xaml 的交互逻辑
    /// </summary>
    public partial class UninstallRetentionPage : Window
    {
        public UninstallRetentionPage()
        {
            InitializeComponent();
        }

        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            // Tips stays open only as long as the pointer is over the image.
            Tips.IsOpen = true;
        }

        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            Tips.IsOpen = false;
        }
    }
}
