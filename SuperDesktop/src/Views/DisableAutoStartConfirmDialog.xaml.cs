/*
 * Code-behind for a confirmation dialog. It only loads its XAML and moves the window through
 * DragMove from a mouse-button handler wired in the markup.
 */
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace SuperDesktop.Views
{
    /// <summary>
    /// DisableAutoStartConfirmDialog.xaml 的交互逻辑
    /// </summary>
    public partial class DisableAutoStartConfirmDialog : Window
    {
        public DisableAutoStartConfirmDialog()
        {
            InitializeComponent();
        }

        private void DragMoveWindow(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
