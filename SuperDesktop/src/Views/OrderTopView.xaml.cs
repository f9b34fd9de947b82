/*
 * Code-behind for an order header view whose only logic opens any hyperlink the user clicks in the
 * system's default handler for that URL.
 */
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.ViewModels;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;

namespace SuperDesktop.Views
{
    /// <summary>
    /// OrderTopView.xaml 的交互逻辑
    /// </summary>
    public partial class OrderTopView : UserControl
    {
        public OrderTopView()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // UseShellExecute must be true so the URL is opened by the shell rather than started
            // as an executable.
            Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
        }
    }
}
