/*
 * Code-behind for a tip control that only builds its XAML layout; it holds no state and defines no
 * handlers.
 */
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.ViewModels;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;

namespace SuperDesktop.Views
{
    /// <summary>
    /// OsTypeTip.xaml 的交互逻辑
    /// </summary>
    public partial class OsTypeTip : UserControl
    {
        public OsTypeTip()
        {
            InitializeComponent();
        }
    }
}
