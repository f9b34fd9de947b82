/*
 * Code-behind for a XAML window whose hyperlinks open their target address through the shell's
 * default handler.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace SuperDesktop.VipViews
{
    public partial class CloseAppRetentionView : Window
    {
        public CloseAppRetentionView()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
        }
    }
}
