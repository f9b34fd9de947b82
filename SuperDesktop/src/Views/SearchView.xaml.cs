/*
 * Code-behind for the search window. On load it places itself on the primary screen. It copies the
 * hovered list entry into SearchViewModel.CurrentItem and hides when deactivated if
 * App.Config.SearchAutoHide is set.
 */
using SuperDesktop.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SuperDesktop.Views
{
    /// <summary>
    /// SearchView.xaml 的交互逻辑
    /// </summary>
    public partial class SearchView : Window
    {
        public SearchView()
        {
            InitializeComponent();
            Loaded += SearchView_Loaded;
        }

        private void SearchView_Loaded(object sender, RoutedEventArgs e)
        {
            // 窗口在主屏幕上水平居中，垂直位于上部四分之一处
            double parentWidth = SystemParameters.PrimaryScreenWidth;
            double parentHeight = SystemParameters.PrimaryScreenHeight;
            double windowWidth = Width;
            double windowHeight = Height;
            // Example: on a 1920x1080 screen a 600x400 window gets Left 660 and Top 270 - 200 =
            // 70.
            double left = (parentWidth - windowWidth) / 2;
            double top = (parentHeight / 4) - (windowHeight / 2);

            Left = left;
            Top = top;
            // The handler is attached here, so deactivation before the first Loaded does not hide
            // the window.
            Deactivated += window_Deactivated;
        }

        private void ListBoxItem_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is ListBoxItem listBoxItem && listBoxItem.DataContext is QueryEngine.FileAndDirectoryEntry chosenEntry)
            {
                // 获取视图模型
                if (DataContext is SearchViewModel viewModel)
                {

                    viewModel.CurrentItem = chosenEntry;
                }
            }
        }
        private void window_Deactivated(object sender, EventArgs e)
        {
            // The setting is read at each deactivation, so changing it takes effect without
            // re-subscribing.
            if (App.Config.SearchAutoHide)
            {
                this.Hide();
            }
        }
    }
}
