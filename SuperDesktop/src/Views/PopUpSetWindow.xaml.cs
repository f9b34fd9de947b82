/*
 * Code-behind for a settings window that only builds its XAML-defined content in the constructor.
 * It keeps no state of its own and handles no events in code.
 */
using Microsoft.Win32;
using Netpower.Common.Win32;
using SuperDesktop.PInvoke;
using SuperDesktop.ViewModels;
using System.Windows;
using System.Windows.Automation;
using SuperDesktop.Models;
using SuperDesktop.Helpers;

using System.Windows.Interop;
using Netpower.Common;
using System.Windows.Threading;
using SuperDesktop.Controls;

namespace SuperDesktop.Views
{
    /// <summary>
    /// popupsetWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PopUpSetWindow : Window
    {
        public PopUpSetWindow()
        {
            InitializeComponent(); 
        }

    }

}
