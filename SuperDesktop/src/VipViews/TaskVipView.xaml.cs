/*
 * Window that shows its XAML content and closes on its close button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.VipViewModel;

namespace SuperDesktop.VipViews
{
    /// <summary>
    /// TaskVipView.xaml 的交互逻辑
    /// </summary>
    public partial class TaskVipView : Window
    {
        public TaskVipView()
        {
            InitializeComponent();
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
