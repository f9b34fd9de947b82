/*
 * Window centred over the home view that lists task center items and opens a task's web address in
 * the default browser after reporting the start.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using SuperDesktop.Helpers;
using SuperDesktop.Models;

namespace SuperDesktop.VipViews.TaskPopupWindow
{
    /// <summary>
    /// TaskCenterListWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TaskCenterListWindow : Window
    {
        public TaskCenterListWindow(ObservableCollection<TaskCenterItem> TaskCenterList)
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Owner = Program.CurrentApp.homeView;
            // With an empty list the list and placeholder keep their XAML visibility and no
            // ItemsSource is set.
            if (TaskCenterList.Count != 0)
            {
                TaskCenterLb.Visibility = Visibility.Visible;
                DataTb.Visibility = Visibility.Collapsed;
                TaskCenterLb.ItemsSource = TaskCenterList;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void StartTaskButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must be a non-blank string holding an absolute http or https URI;
            // otherwise nothing happens and no event is reported.
            if (sender is Button button && button.Tag is string url && !string.IsNullOrWhiteSpace(url) && IsWebUrl(url))
            {
                GeneralHelper.ReportQhTaskStimulateEvent("TaskCenterView", "开始任务");
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
        }

        private static bool IsWebUrl(string url)
        {
            // A relative path or a URI with another scheme, such as file or mailto, returns false.
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
    }
}
