/*
 * Code-behind for a window that toggles between two panels, can be dragged with the left mouse
 * button and disposes its DataContext on close.
 */
using Newtonsoft.Json;
using SuperDesktop.Helpers;
using SuperDesktop.Properties;
using SuperDesktop.VipViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace SuperDesktop.VipViews
{
    /// <summary>
    /// NewVipWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NewVipWindow : Window
    {
        public NewVipWindow()
        {
            InitializeComponent();
        }

        private void VIPShow_Click(object sender, RoutedEventArgs e)
        {
            VIPShow.Visibility = Visibility.Visible;
            AskMan.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Besides swapping panels, it checks AskManButton so the toggle matches the panel even
        /// when another control opened it.
        /// </summary>
        private void AskMan_Click(object sender, RoutedEventArgs e)
        {
            AskMan.Visibility = Visibility.Visible;
            VIPShow.Visibility = Visibility.Collapsed;
            if (AskManButton.IsChecked == false)
            {
                AskManButton.IsChecked = true;
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                base.OnMouseLeftButtonDown(e);
                // DragMove throws InvalidOperationException when the left button is no longer
                // pressed; that case is ignored.
                this.DragMove();
            }
            catch (InvalidOperationException)
            {
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // The DataContext is disposed only if it implements IDisposable.
            IDisposable disposable = this.DataContext as IDisposable;
            disposable?.Dispose();
            base.OnClosed(e);
        }
    }
}
