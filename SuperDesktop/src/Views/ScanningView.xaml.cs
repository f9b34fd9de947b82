/*
 * Code-behind for a scanning view that only builds its XAML-defined content; all other behavior is
 * absent from this class.
 */
using System.Windows;
using System.Windows.Controls;
using SuperDesktop.Helpers;
using SuperDesktop.ViewModels;
using SuperDesktop.Models;
using Newtonsoft.Json.Linq;

namespace SuperDesktop.Views
{
    /// <summary>
    /// ScanningView.xaml 的交互逻辑
    /// </summary>
    public sealed partial class ScanningView
        : UserControl
    {
        public ScanningView()
        {
            this.InitializeComponent();
        }
    }
}
