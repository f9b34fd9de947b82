/*
 * Window that only shows its XAML content and closes when its close button is clicked.
 */
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using System.Windows;

namespace SuperDesktop.VipViews.TaskPopupWindow
{
    /// <summary>
    /// TaskActivityRulesWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TaskActivityRulesWindow : Window
    {
        public TaskActivityRulesWindow()
        {
            InitializeComponent();
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
