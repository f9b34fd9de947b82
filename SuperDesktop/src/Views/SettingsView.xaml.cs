/*
 * Code-behind for the settings panel. On load it picks the starting tab, hides the search options
 * on the Windows publish platform and runs the view model's loaded command. Selecting certain tabs
 * triggers view model checks. Wheel events from grids are passed to the enclosing ScrollViewer.
 * The search checkbox sends FileSearchParameter JSON lines through Program.CurrentApp.PipeWriter.
 * Checkbox handlers that save or apply settings skip work until IsLoaded, so the initial binding
 * does not trigger them.
 */
using Netpower.AppBase.Account;
using static SuperDesktop.ViewModels.SettingsViewModel;
using SuperDesktop.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Netpower.AppBase;
namespace SuperDesktop.Views
{
    /// <summary>
    /// 设置面板的用户控件。
    /// </summary>
    public sealed partial class SettingsView : UserControl
    {
        /// <summary>
        /// One-shot flag: if it is set before load, the next Loaded selects tab 4 and clears it.
        /// </summary>
        public bool IsScoreLoaded { get; set; }

        /// <summary>
        /// 初始化用户控件。
        /// </summary>
        public SettingsView()
        {
            InitializeComponent();
            Loaded += SettingsView_Loaded; //加载完成事件
        }

        private void DataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the event handled stops the grid from using the wheel. A new MouseWheelEvent
            // with the same device, timestamp and delta is raised on the ancestor ScrollViewer, so
            // the surrounding page scrolls instead.
            e.Handled = true;
            var scrollviewer = VisualTreeHelperEx.FindVisualParent<ScrollViewer>((DependencyObject)sender);
            scrollviewer.RaiseEvent(new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
                RoutedEvent = UIElement.MouseWheelEvent
            });
        }
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SettingsViewModel viewModel = (SettingsViewModel)this.DataContext;
            // The index comes from tabControl rather than the event args, so the handler always
            // acts on the current tab. Only tabs 0 and 2 run anything.
            switch (tabControl.SelectedIndex)
            {
                case 0:  //当前选项卡为“常规”时
                    viewModel.CheckAutoStart();
                    break;
                case 2:
                    viewModel.CalcWallpaperCachesSize();
                    break;
            }
        }

        private void checkBoxSearch_Checked(object sender, RoutedEventArgs e)
        {
            // A message is sent only while search is visible. IsSetSearchAutoHide marks the
            // message as an auto-hide change carrying the new value. A null PipeWriter skips the
            // write, and Flush pushes the line out immediately.
            if (App.Config.SearchVisible)
            {
                string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(new Common.FileSearchParameter() { SearchAutoHide = true, IsSetSearchAutoHide = true });
                Program.CurrentApp.PipeWriter?.WriteLine(jsonString);
                Program.CurrentApp.PipeWriter?.Flush();
            }
        }

        private void checkBoxSearch_Unchecked(object sender, RoutedEventArgs e)
        {
            if (App.Config.SearchVisible)
            {
                // Mirrors the Checked handler, but sends SearchAutoHide false.
                string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(new Common.FileSearchParameter() { SearchAutoHide = false, IsSetSearchAutoHide = true });
                Program.CurrentApp.PipeWriter?.WriteLine(jsonString);
                Program.CurrentApp.PipeWriter?.Flush();
            }

        }
        private void DynamicWallpaperPlaybackSettingCheckBox_OnChanged(object sender, RoutedEventArgs e)
        {
            if (!this.IsLoaded) return;
            // The configuration is saved before the playback setting is applied.
            Program.CurrentApp?.publicSaveConfig();
            Program.CurrentApp?.ApplyDynamicWallpaperPlaybackSetting();
        }

        private void DynamicWallpaperAutoPauseSettingCheckBox_OnChanged(object sender, RoutedEventArgs e)
        {
            if (!this.IsLoaded) return;
            // Unlike the playback handler, this applies the setting without saving the
            // configuration.
            Program.CurrentApp?.ApplyDynamicWallpaperAutoPauseSetting();
        }

        private void StartWithoutOpenMainCheckBox_OnChanged(object sender, RoutedEventArgs e)
        {
            if (!this.IsLoaded) return;
            Program.CurrentApp?.publicSaveConfig();
        }

        /// <summary>
        /// toggle按钮失去焦点
        /// </summary>
        private void MyToggleButton_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is ToggleButton button)
            {
                // Losing focus always unchecks the button.
                button.IsChecked = false;
            }
        }
        private void ToggleButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking Space handled keeps the toggle button from treating it as a click. Instead,
            // the key event args go to KeyboadHotKeyCommand.
            if (e.Key == Key.Space)
            {
                e.Handled = true; // 标记事件已处理，避免其他空格相关快捷键
                // 执行空格操作（如自定义控制逻辑）
                (DataContext as ViewModels.SettingsViewModel).KeyboadHotKeyCommand.Execute(e);
            }
        }
        private void TabItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the about window with the current account and the app's homeView.
            AboutEx.OpenAboutWindowV2(AppManager.Current.Account, Program.CurrentApp.homeView);
        }

        private void TabItem_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            //综合报障
            Netpower.AppBase.AppManager.Current.OpenFeedbackWindow(Program.CurrentApp.homeView);
        }

        private void SettingsView_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsScoreLoaded)
            {
                tabControl.SelectedIndex = 4;
                // Clearing the flag means later loads fall back to tab 0.
                IsScoreLoaded = false;
            }
            else
            {
                tabControl.SelectedIndex = 0;
            }
            var app = Netpower.AppBase.AppManager.Current.AppInfo;
            // A null AppInfo makes this false, so the search controls stay visible.
            if (app?.Platform == Netpower.Models.App.PublishPlatform.Windows)
            {
                this.textBlockSearch.Visibility = System.Windows.Visibility.Collapsed;
                checkBoxSearch.Visibility = System.Windows.Visibility.Collapsed;
                this.Search.Visibility = System.Windows.Visibility.Collapsed;
            }
            (DataContext as SettingsViewModel).LoadedCommnad.Execute(null);
        }
    }
}
