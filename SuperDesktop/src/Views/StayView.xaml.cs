using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using SuperDesktop.ViewModels;

namespace SuperDesktop.Views
{
    /// <summary>
    /// 立即购买页面
    /// </summary>
    public sealed partial class StayView : Window
    {
        public StayView()
        {
            InitializeComponent();
        }
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link through the shell, which hands the URL to the default browser.
            Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
        }

        protected override void OnClosed(EventArgs e)
        {
            // Closing the window ends its view model's lifetime.
            if (DataContext is IDisposable disposable)
            {
                disposable.Dispose();
            }
            base.OnClosed(e);
        }
    }
}
