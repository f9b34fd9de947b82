/*
 * Code-behind for the clock widget, bound to the clock view model held in App.Config. Resize and
 * move drag events are passed to that view model, and a menu click closes the popup and toggles
 * the clicked item's check state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SuperDesktop.Helpers;
using SuperDesktop.ViewModels;

namespace SuperDesktop.Views
{
    /// <summary>
    /// ClockView.xaml 的交互逻辑
    /// </summary>
    public sealed partial class ClockView : UserControl
    {
        /// <summary>
        /// 初始化 <see cref="ClockView"/>。
        /// </summary>
        public ClockView()
        {
            InitializeComponent();
            DataContext = App.Config.Clock;
        }

        /// <summary>
        /// This is read on each access, so it follows whatever Clock object App.Config holds at
        /// that moment rather than a copy taken at construction.
        /// </summary>
        private ClockViewModel ViewModel => App.Config.Clock;

        private void ResizeView(object sender, DragDeltaEventArgs e)
        {
            ViewModel.ResizeView(sender, e);
        }

        private void MoveView(object sender, DragDeltaEventArgs e)
        {
            ViewModel.MoveView(sender, e);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            menuPopop.IsOpen = false;
            MenuItem menuItem = (MenuItem)sender;
            menuItem.IsChecked = !menuItem.IsChecked;
        }
    }
}
