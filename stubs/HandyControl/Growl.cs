// Stand-in for HandyControl's Growl (HandyControl.Controls): a short notice at the top right of
// the work area that closes itself after a few seconds.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace HandyControl.Controls
{
    public static class Growl
    {
        public static void Success(string message, string token = "") => Show(message, Brushes.SeaGreen);

        public static void Warning(string message, string token = "") => Show(message, Brushes.DarkOrange);

        private static void Show(string message, Brush background)
        {
            var window = new Window
            {
                WindowStyle = WindowStyle.None, AllowsTransparency = true, Background = Brushes.Transparent, Topmost = true,
                ShowInTaskbar = false, ShowActivated = false, SizeToContent = SizeToContent.WidthAndHeight,
                Content = new Border
                {
                    Background = background, CornerRadius = new CornerRadius(4), Padding = new Thickness(16, 10, 16, 10),
                    Child = new TextBlock { Text = message, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap, MaxWidth = 320 }
                }
            };
            window.Loaded += (s, e) =>
            {
                window.Left = SystemParameters.WorkArea.Right - window.ActualWidth - 10;
                window.Top = SystemParameters.WorkArea.Top + 10;
            };
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            timer.Tick += (s, e) => { timer.Stop(); window.Close(); };
            window.Show();
            timer.Start();
        }
    }
}
