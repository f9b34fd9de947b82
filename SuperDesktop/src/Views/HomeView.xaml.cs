/*
 * Code-behind for the main window. On Loaded it shows the OS tip on Windows 7 and may reorder the
 * tabs before running the view model's load command. It then polls every 100 ms until no skin
 * update is running, and on first run opens an owned carousel window. Closing is cancelled and
 * handed to HomeViewModel.Close, while Window_Closing also ends a helper process by name. Other
 * handlers set the title for certain publish platforms, drag the window, and open test and
 * membership windows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Netpower.AppBase;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Netpower.AppBase.Data;
using Netpower.AppBase.Microsoft;
using SuperDesktop.Contracts;
using SuperDesktop.Helpers;
using SuperDesktop.Helpers.Manage;
using SuperDesktop.Models;
using SuperDesktop.ViewModels;
using SuperDesktop.VipViewModel;
using SuperDesktop.VipViews;

namespace SuperDesktop.Views
{
    /// <summary>
    /// HomeView.xaml 的交互逻辑
    /// </summary>
    public partial class HomeView
    {
        /// <summary>
        /// One test window is kept and reused; Test_Click builds a new one only when WindowHelper
        /// reports that this one no longer exists.
        /// </summary>
        private AIProactivePromptTestWindow aiPromptTestWindow;

        public HomeView()
        {
            InitializeComponent();
            Loaded += async (sender, args) =>
            {
                if (App.Config.OsType == OsType.Win7)
                {
                    // The tip is shown only when the DataContext is a HomeViewModel.
                    if (DataContext is HomeViewModel homeViewModel)
                    {
                        homeViewModel.OsTipViewModel.Visibility=Visibility.Visible;    
                    }
                }

                //多窗口：提前完成布局，避免延迟后才变更
                ApplyDesktopTabOrder(TabControl);
                ((HomeViewModel)DataContext).LoadeCommand.Execute(null);

                // Because of the await, the poll runs on the UI thread without blocking it. It has
                // no timeout and exits only once SkinUpdating is false, either right away when
                // this is not the first run, or after showing the carousel once.
                while (true)
                {
                    await Task.Delay(100);
                    if (!MainViewModel.Instance.Arrange.SkinUpdating )
                    {
                        if (!AppManager.Current.IsFirstRun)
                        {
                            break;
                        }
                        GeneralHelper.ReportPageLoadEvent("分区轮播窗口");
                        var coverSwitchover = new DistrictExhibitionWindow();
                        // Setting the owner keeps the carousel above this window and closes it
                        // along with this window.
                        coverSwitchover.Owner = this;
                        coverSwitchover.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        coverSwitchover.Show();
                        break;
                    }
                }
            };
        }


        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // This event never lets the window close; the request is passed to the view model's
            // Close instead.
            e.Cancel = true;
            var vm = (HomeViewModel)DataContext;
            vm.Close();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // Only the listed publish platforms get a different window title and app name text;
            // all others keep what the XAML sets.
            if (App.Config.DataServicesPlatform == Netpower.Models.App.PublishPlatform.BrivoRix ||
                App.Config.DataServicesPlatform == Netpower.Models.App.PublishPlatform.BrivoRix2)
            {
                this.Title = "幂果超级桌面";
                this.AppNameTxt.Text = "幂果超级桌面";
            }
            else if (App.Config.DataServicesPlatform == Netpower.Models.App.PublishPlatform.BrivoRix3)
            {
                this.Title = "超级桌面-belmeria(360专版)";
                this.AppNameTxt.Text = "超级桌面-belmeria(360专版)";
            }
        }

        private void DragMoveWindow(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left mouse button to be held down, so this must be wired to a
            // left-button-down event.
            this.DragMove();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The process name is fileSearchPath without its directory or extension; for example,
            // a path ending in tool.exe gives "tool". That process is closed only if it is
            // running.
            if (Program.CurrentApp.IsProgramRunning(System.IO.Path.GetFileNameWithoutExtension(Program.CurrentApp.fileSearchPath)))
            {
                Program.CurrentApp.CloseProcessByFileName(System.IO.Path.GetFileNameWithoutExtension(Program.CurrentApp.fileSearchPath));
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            AppManager.Current.Account.User!.IsVip = true;
            AppManager.Current.Account.User.VipExpiredTime =
                    new DateTime().AddYears(3000);
            AppManager.Current.Account.User.OnPropertyChanging(nameof(AppManager.Current.Account.User.VipExpiredTime));
            AppManager.Current.Account.User.OnPropertyChanging(nameof(AppManager.Current.Account.User.IsVip));
        }

        private void Test_Click(object sender, RoutedEventArgs e)
        {
            
            if (!WindowHelper.IsWindowExists(aiPromptTestWindow))
            {
                aiPromptTestWindow = new AIProactivePromptTestWindow();
                aiPromptTestWindow.Owner = this;
                aiPromptTestWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            aiPromptTestWindow.Show();
            aiPromptTestWindow.Activate();
        }


        private void VIPTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.MicrosoftStore)
                {
                    // The Microsoft Store platform opens its own view and view model pair; every
                    // other platform opens the general one.
                    AppManager.Current.Payment.OpenCustomGoodsWindow<NewMicrosoftVipView, NewMicrosoftVipViewModel>(this, null);
                }
                else
                {
                    AppManager.Current.Payment.OpenCustomGoodsWindow<NewVipWindow, NewVipWindowViewModel>(this, null);
                }
                

            }
            catch (Exception ex)
            {
                // Any failure to open the window is shown as the full exception text, under a
                // localized caption.
                MessageBox.Show(ex.ToString(), LanguageHelper.GetResourceValue("L_Ui_MembershipWindowOpenFailed"));
            }
        }

        /// <summary>
        /// 将「壁纸中心」移到「桌面分区」左边，二者为方向相反的相邻 Tab（Arrange↔Wallpaper）
        /// </summary>
        /// <param name="tabControl"></param>
        private void ApplyDesktopTabOrder(System.Windows.Controls.TabControl tabControl)
        {
            // 控制变量开关：仅当【主界面Tab切换】为 true 时生效
            if (!ABTestManageHelper.MainWindowsTabSwitch20260811())
                return;

            var selected = tabControl.SelectedItem;

            var arrangeIndex = tabControl.Items.IndexOf(ArrangeTab);
            var wallpaperIndex = tabControl.Items.IndexOf(WallpaperTab);
            // The tabs are reinserted at the smaller of the two indexes. If either tab is missing,
            // IndexOf returns -1 and nothing changes.
            var insertIndex = Math.Min(arrangeIndex, wallpaperIndex);
            if (insertIndex < 0)
                return;

            // 先移除两个 Tab，按「壁纸在前、桌面分区在后」重新插入
            tabControl.Items.Remove(ArrangeTab);
            tabControl.Items.Remove(WallpaperTab);

            tabControl.Items.Insert(insertIndex, WallpaperTab);
            // With Arrange at 1 and Wallpaper at 3, both are removed and then Wallpaper is
            // inserted at 1 and Arrange at 2. This makes them adjacent and shifts the tab that was
            // between them to after them.
            tabControl.Items.Insert(insertIndex + 1, ArrangeTab);

            // The tab now at insertIndex, the Wallpaper tab, becomes the selected tab.
            tabControl.SelectedItem = tabControl.Items[insertIndex];

        }
    }
}
