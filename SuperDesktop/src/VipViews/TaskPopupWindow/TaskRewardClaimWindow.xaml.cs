/*
 * Window that lists task reward records in a grid and hides the no-record text when there is at
 * least one record.
 */
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using System.Collections.ObjectModel;
using System.Windows;

namespace SuperDesktop.VipViews.TaskPopupWindow
{
    /// <summary>
    /// TaskRewardClaimWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TaskRewardClaimWindow : Window
    {
        public TaskRewardClaimWindow(ObservableCollection<TaskRewardRecord> taskRewardRecords)
        {
            InitializeComponent();
            // ItemsSource is set before the null check, so a null collection simply leaves the
            // grid empty.
            RewardRecordDG.ItemsSource = taskRewardRecords;
            // For a null or empty collection the no-record text keeps its XAML visibility.
            if (taskRewardRecords is not null && taskRewardRecords.Count != 0)
            {
                NoRecordTextBlock.Visibility = Visibility.Collapsed;
            }
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
