/*
 * Code-behind for a tip window that only builds its XAML layout in the constructor. The
 * close-button click and Loaded handlers are wired to it but take no action, and the class keeps
 * no state.
 */
using Netpower.AppBase;
using Netpower.AppBase.Pay;
using Netpower.Qh360Sdk;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using QRCoder;
using QRCoder.Xaml;
using SharpVectors;
using SharpVectors.Converters;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SuperDesktop.Views
{
    /// <summary>
    /// NewWallPaperTipWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NewWallPaperTipWindow : Window
    {
        public NewWallPaperTipWindow()
        {
            // Builds the visual tree declared in the window's XAML.
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
           
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
           

        }
    }
}
