/*
 * Code-behind for a window that, once loaded, collapses LogoutBlock on the Microsoft store
 * platform variants and opens clicked hyperlinks through the shell.
 */
using Netpower.AppBase;
using Netpower.Models.App;
using SuperDesktop.NetpowerTools;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace SuperDesktop.VipViews
{
    public partial class DefaultVipView : Window
    {
        public DefaultVipView()
        {
            InitializeComponent();
            Loaded += DefaultVipView_Loaded;
        }

        private void DefaultVipView_Loaded(object sender, RoutedEventArgs e)
        {
            //微软商店版隐藏退出当前用户按钮
            if (AppManager.Current.AppInfo?.Platform == PublishPlatform.Microsoft
                || AppManager.Current.AppInfo?.Platform == PublishPlatform.MicrosoftX64
                || AppManager.Current.AppInfo?.Platform == PublishPlatform.MicrosoftAmd64
                || AppManager.Current.AppInfo?.Platform == PublishPlatform.MicrosoftArm64
                || AppManager.Current.AppInfo?.Platform == PublishPlatform.MicrosoftX86)
            {
                LogoutBlock.Visibility = Visibility.Collapsed;
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // A URL cannot be started as a process without UseShellExecute; with it, the shell
            // passes the address to its default handler.
            Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });

        }
    }
}
