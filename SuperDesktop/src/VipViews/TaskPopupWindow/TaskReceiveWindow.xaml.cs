/*
 * Window centred over the home view that shows one task, with either the complete or the
 * unfinished border visible, and opens the task's web address.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using SuperDesktop.Helpers;
using SuperDesktop.Models;

namespace SuperDesktop.VipViews.TaskPopupWindow
{
    /// <summary>
    /// TaskReceiveWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TaskReceiveWindow : Window
    {
        public TaskCenterItem TaskInfo { get; set; }
        public TaskReceiveWindow(TaskCenterItem taskInfo, bool isComplete)
        {
            // Owner and start location are set before InitializeComponent; the task item is both
            // TaskInfo and the data context for the bindings.
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Owner = Program.CurrentApp.homeView;
            TaskInfo = taskInfo;
            InitializeComponent();
            this.DataContext = taskInfo;
            // Exactly one of the two borders is visible, chosen by isComplete.
            CompleteBd.Visibility = isComplete ? Visibility.Visible : Visibility.Collapsed;
            UnfinishedBd.Visibility = isComplete ? Visibility.Collapsed : Visibility.Visible;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void StartTaskButton_Click(object sender, RoutedEventArgs e)
        {
            // The start is reported before the address is checked, so it is reported even when
            // nothing opens.
            GeneralHelper.ReportQhTaskStimulateEvent("TaskReceiveView", "开始任务");
            // TaskContent is opened only if it is an absolute http or https URI.
            string url = TaskInfo.TaskContent;
            if (IsWebUrl(url))
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
        }

        private static bool IsWebUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
    }
}
