// Stand-in for HandyControl's Dialog (HandyControl.Controls): shows a view as a dialog in a
// borderless window owned by the active window; a view that is itself a Window is shown as it is.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace HandyControl.Controls
{
    public class Dialog : ContentControl
    {
        private Window host;

        internal event EventHandler Closed;

        public static Dialog Show<T>(string token = "") where T : new() => Show(new T(), token);

        /// <summary>The token names the dialog's host; here the host is always the active window.</summary>
        public static Dialog Show(object content, string token = "")
        {
            var dialog = new Dialog { Content = content };
            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow;
            dialog.host = content as Window ?? new Window
            {
                Content = dialog, WindowStyle = WindowStyle.None, AllowsTransparency = true, Background = null,
                ShowInTaskbar = false, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            if (owner != null && owner != dialog.host && owner.IsLoaded) dialog.host.Owner = owner;
            dialog.host.Closed += (s, e) => dialog.Closed?.Invoke(dialog, EventArgs.Empty);
            dialog.host.Show();
            return dialog;
        }

        internal void Close() => host.Close();
    }
}
