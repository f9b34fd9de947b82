/*
 * Window sized from the home view that starts a 30-second countdown on load and either closes or
 * closes and opens the VIP page.
 */
using SuperDesktop.Helpers;
using SuperDesktop.VipViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SuperDesktop.VipViews
{
    /// <summary>
    /// PreviewCountDownView.xaml 的交互逻辑
    /// </summary>
    public partial class PreviewCountDownView : Window
    {
        public PreviewCountDownView()
        {
            InitializeComponent();
            // The size is 16 smaller than the home view's size at construction, e.g. 1200×800
            // gives 1184×784; later resizes are not followed.
            Width = Program.CurrentApp.homeView.ActualWidth - 16;
            Height = Program.CurrentApp.homeView.ActualHeight - 16;
            Loaded += PreviewCountDownView_Loaded;
        }

        /// <summary>
        /// The cast requires the DataContext to be a PreviewCountDownViewModel by load time, else
        /// an InvalidCastException is thrown.
        /// </summary>
        private void PreviewCountDownView_Loaded(object sender, RoutedEventArgs e)
        {
            ((PreviewCountDownViewModel)DataContext).RemainingSeconds = 30;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OpenVipButton_Click(object sender, RoutedEventArgs e)
        {
            // The view's own name is passed as the source of the VIP request.
            Close();
            VIPManagHelper.OpenDefaultVIP("PreviewCountDownView");
        }
    }
}
