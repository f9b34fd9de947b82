/*
 * Drives the main settings window: commands bound from the view call the private handlers wired in
 * the constructor, which open dialogs, report tracking events and call into the application object
 * and account manager. On load, LoadeCommandExecute applies the A/B tab layout, attaches the
 * global hotkey handler, waits for startup login, then registers VIP state and starts the
 * countdown. SelectedPageIndex is shared by the A/B setup, the score dialog and the view, and each
 * real change reports a tab click. Closing may first show a startup-reminder popup, gated by the
 * schedule stored in the app config.
 */
using GlobalHotKey;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using Netpower.AppBase;
using Netpower.AppBase.Account;
using Netpower.AppBase.Qh360Stimulate;
using Netpower.Models.App;
using Netpower.UI;
using Netpower.UI.Views;
using Newtonsoft.Json;
using SuperDesktop.Helpers;
using SuperDesktop.Helpers.Manage;
using SuperDesktop.Models;
using SuperDesktop.Mvvm;
using SuperDesktop.VipViews;
using SuperDesktop.Views;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SuperDesktop.ViewModels
{
    public sealed partial class HomeViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for SelectedPageIndex; starts at 0, the first tab.
        /// </summary>
        private int selectedPageIndex;
        private int arrangeMenuColumn;
        private int wallpaperMenuColumn;
        public RelayCommand CloseCommand { get; }
        public RelayCommand MinimizeCommand { get; }
        public RelayCommand ContactCommand { get; }
        public RelayCommand SurveyCommand { get; }
        public RelayCommand BuyVipCommand { get; }
        public RelayCommand<Window> OpenMyOrdersCommand { get; }
        public RelayCommand LoadeCommand { get; }
        public RelayCommand UserInfoCommand { get; }
        public RelayCommand GetTaskVipCommand { get; set; }
        public OsTipViewModel OsTipViewModel { get; } = new OsTipViewModel();
        private TabItem currentTabItem;
        private object accountEntryView;
        private Dialog dialog;
        public TabItem CurrentTabItem
        {
            get => currentTabItem;
            set => Set(nameof(CurrentTabItem), ref currentTabItem, value);
        }

        /// <summary>
        /// 账户入口视图
        /// </summary>
        public object AccountEntryView
        {
            get => accountEntryView;
            set => Set(nameof(AccountEntryView), ref accountEntryView, value);
        }

        /// <summary>
        /// Score is subscribed to the application's ShowScoreView event, so it runs each time the
        /// app raises that event.
        /// </summary>
        public HomeViewModel()
        {
            CloseCommand = new RelayCommand(Close);
            MinimizeCommand = new RelayCommand(Minimize);
            ContactCommand = new RelayCommand(Contact);
            SurveyCommand = new RelayCommand(Survey);
            BuyVipCommand = new RelayCommand(BuyVip);
            OpenMyOrdersCommand = new RelayCommand<Window>(OpenMyOrders);
            UserInfoCommand = new RelayCommand(UserInfo);
            Program.CurrentApp.ShowScoreView += Score;
            LoadeCommand = new AsyncRelayCommand(LoadeCommandExecute);
            ConsoleCommand = new RelayCommand(ConsoleCommandExecute);
            GetTaskVipCommand = new RelayCommand(GetTaskVip);
            Program.CurrentApp.TrialUseShowScoreView += TrialUseScore;
        }

        /// <summary>
        /// Plain auto-property without change notification; InitMainWindowsTabSwitch20260811 sets
        /// it from the A/B result.
        /// </summary>
        public bool IsDesktopTabOrderSwapped { get; set; }

        public int ArrangeMenuColumn
        {
            get { return arrangeMenuColumn; }
            set { Set(nameof(ArrangeMenuColumn), ref arrangeMenuColumn, value); }
        }
        public int WallpaperMenuColumn
        {
            get { return wallpaperMenuColumn; }
            set { Set(nameof(WallpaperMenuColumn), ref wallpaperMenuColumn, value); }
        }

        /// <summary>
        /// 根据AB实验结果，调整主窗口Tab顺序和布局列号
        /// </summary>
        public void InitMainWindowsTabSwitch20260811()
        {
            IsDesktopTabOrderSwapped = ABTestManageHelper.MainWindowsTabSwitch20260811();
            // The two columns always take opposite values: swapped gives arrange 1 and wallpaper
            // 0, otherwise arrange 0 and wallpaper 1.
            ArrangeMenuColumn = IsDesktopTabOrderSwapped ? 1 : 0;
            WallpaperMenuColumn = IsDesktopTabOrderSwapped ? 0 : 1;
            if (IsDesktopTabOrderSwapped)
            {
                // When swapped, the wallpaper tab (index 1) starts selected; going from 0 to 1
                // also reports a tab click through the SelectedPageIndex setter.
                SelectedPageIndex = 1;
            }
        }

        private void OpenMyOrders(Window window)
        {
            AppManager.Current.Account.OpenMyOrdersWindow(window, new OrderTopView());
        }

        private async void Score()
        {
            // Runs from an app event, so it is async void; an exception after the await is not
            // seen by the caller.
            var result = await Dialog.Show(new ScoreView(),"Home").Initialize<ScoreViewModel>(s =>
            {
            }).GetResultAsync<bool>();
            if (result)
            {
                // Switching to index 3 fires the tab-click report like a user click;
                // CurrentTabItem is read right after, so the bound tab must already hold the
                // settings view when the setter returns.
                SelectedPageIndex = 3;
                // CurrentTabItem is dereferenced without a null check; this relies on the view
                // having bound a tab before a rating prompt can fire.
                var settingView = CurrentTabItem.Content as SettingsView;
                if (settingView != null)
                {
                    settingView.IsScoreLoaded = true;
                }
            }
        }

        private async void TrialUseScore()
        {
            var result = await Dialog.Show(new ScoreControl(), "Home").Initialize<ScoreControlViewModel>(s =>
            {
            }).GetResultAsync<bool>();
            if (result)
            {
                SelectedPageIndex = 3;
                var settingView = CurrentTabItem.Content as SettingsView;
                if (settingView != null)
                {
                    settingView.IsScoreLoaded = true;
                }
            }
        }

        public int SelectedPageIndex
        {
            get => selectedPageIndex;
            set
            {
                // Skipping an unchanged value avoids a repeated change notification and a
                // duplicate tab-click report.
                if (selectedPageIndex == value) return;
                Set(nameof(SelectedPageIndex), ref selectedPageIndex, value);
                string name;
                switch (value)
                {
                    case 0: name = "桌面整理"; break;
                    case 1: name = "桌面壁纸"; break;
                    case 2: name = "桌面组件"; break;
                    case 3: name = "设置"; break;
                    // An index outside 0–3 is still stored and notified, but no tracking event is
                    // sent.
                    default: return;
                }
                SDTrackHelper.ReportMainTabClick(name, value, "main_window");
            }
        }

        public void BuyVip()
        {
            GeneralHelper.ReportButtonClickEvent("设置主窗口", "购买Vip");
            SDTrackHelper.ReportVipClick("home_buy_vip", "DefaultVip", "设置主窗口", AppManager.Current.Account.User?.IsVip == true);
            // Only a permanent VIP whose VipType is 全部功能 sees the VIP info dialog; any other user
            // gets the default VIP purchase window.
            if (AppManager.Current.Account.User.VipType == VipType.全部功能 && AppManager.Current.Account.User.IsPermanentVip)
                Dialog.Show<VipInfoView>("").Initialize<VipInfoViewModel>(s =>
                {
                }).GetResultAsync<bool>();
            else
            {
                VIPManagHelper.OpenDefaultVIP("default");
            }

        }
        public void Close()
        {

            if (AppManager.Current.AppInfo.Platform == PublishPlatform.Microsoft)
            {
                // On the Microsoft platform, a non-VIP user gets the retention offer before the
                // window closes.
                if (!AppManager.Current.Account.User.IsVip) VIPManagHelper.MicrosoftRetainVIP();
            }
            // The reminder popup is considered only while startup is disabled, and then only when
            // the schedule says it is due.
            if (!App.Config.IsStartup && ShouldShowWindow())
            {

                PopUpSetWindow claimAchievementView = new PopUpSetWindow();
                claimAchievementView.ShowDialog();
                // Config is saved after the modal popup closes, so settings changed in it persist.
                Program.CurrentApp.publicSaveConfig();
            }
            Program.CurrentApp.HideHomeView();
            GeneralHelper.ReportButtonClickEvent("设置主窗口", "关闭");
        }

        /// <summary>
        /// Only reads the schedule and never updates it. Example: state SevenDays, last shown 8
        /// days ago, 8 &gt;= 7 returns true; shown 5 days ago returns false.
        /// </summary>
        public static bool ShouldShowWindow()
        {
            try
            {
                PopupSchedule schedule = App.Config.Schedule;

                int daysThreshold = GetDaysForState(schedule.CurrentState);

                // FirstTime always shows, whatever the last shown time.
                if (schedule.CurrentState == PopupState.FirstTime)
                    return true;

                TimeSpan elapsed = DateTime.Now - schedule.LastShownTime;

                return elapsed.TotalDays >= daysThreshold;
            }
            catch
            {
                // Any exception while reading the schedule results in showing the popup.
                return true;
            }
        }

        private static int GetDaysForState(PopupState state)
        {
            // Any state not listed maps to 0, so the popup is due as soon as any non-negative time
            // has passed.
            return state switch
            {
                PopupState.SevenDays => 7,
                PopupState.FourteenDays => 14,
                PopupState.ThirtyDays => 30,
                _ => 0
            };
        }


        public void Minimize()
        {
            Program.CurrentApp.MinimizeHomeView();
        }

        private void Contact()
        {
            AppManager.Current.OpenAiCustomerServiceWindow();
            GeneralHelper.ReportButtonClickEvent("设置主窗口", "联系客服");
        }

        public RelayCommand ConsoleCommand { get; set; }

        private void Survey()
        {
            Helpers.ExplorerHelper.Execute("https://wj.qq.com/s2/13370860/5505");
        }

        public async Task LoadeCommandExecute()
        {
            // The tab layout is applied before the awaited login, so the window shows the A/B
            // layout immediately.
            InitMainWindowsTabSwitch20260811();
            HotKeyHelper.KeyPressAction += KeyPressAction;
            // Login is awaited first, so VIP registration and the new-user coupon see the
            // resulting account state.
            await GeneralHelper.EnsureStartupLoginAsync();

            VIPManagHelper.RegisterVIP();
            VIPManagHelper.TryShowNewUserCoupon();

            await Program.CurrentApp.StartCountDown();
        }

        private void KeyPressAction(object sender, KeyPressedEventArgs e)
        {
            // The fish hotkey takes precedence; if it handled the key, the registered hotkey list
            // is not searched.
            if (Program.CurrentApp.TryHandleFishHotKey(e.HotKey))
                return;

            // Matches by Equals against the configured hotkeys; the first match wins.
            var item = App.SystemInfo.HotKeys.FirstOrDefault(t => t.Equals(e.HotKey));

            if (item != null)
            {
                // A matched hotkey with no name is ignored.
                if (string.IsNullOrEmpty(item?.HotKeyName)) return;

                if (item.HotKeyName is "FileSearchHotKey")
                {
                    // Without a pipe writer, search is shown in this process and the click is
                    // reported; only this branch reports the event.
                    if (Program.CurrentApp.PipeWriter == null)
                    {
                        GeneralHelper.ReportButtonClickEvent("快捷键Ctrl+Space", "文件搜索");
                        Program.CurrentApp.SearchViewVisibility(true);
                        return;
                    }

                    // IsShow is left null and only the auto-hide setting is sent, as one JSON line
                    // for the pipe reader.
                    string fileSearchParameter = JsonConvert.SerializeObject(new Common.FileSearchParameter
                    {
                        IsShow = null,
                        SearchAutoHide = App.Config.SearchAutoHide
                    });
                    Program.CurrentApp.PipeWriter?.WriteLine(fileSearchParameter);
                    // Flushing pushes the line through the pipe at once instead of leaving it
                    // buffered.
                    Program.CurrentApp.PipeWriter?.Flush();
                }
            }
        }
        public void ConsoleCommandExecute()
        {
            AppManager.Current.OpenDevWindow();
        }

        private void GetTaskVip()
        {
            GeneralHelper.ReportQhTaskStimulateEvent("DefaultVipView", "打开任务页面");
            // Owned by the home view so it stays above that window; Show keeps it non-modal.
            var view = new TaskVipView
            {
                Owner = Program.CurrentApp.homeView
            };
            view.Show();
        }

      

        public async void UserInfo()
        {
            SDTrackHelper.ReportAccountClick("home_user_info", AppManager.Current.Account.IsLogin, AppManager.Current.AppInfo?.Platform.ToString());
            // && binds tighter than ||, so the user window opens when the platform is none of the
            // four listed, or is 电器交易.
            if (AppManager.Current.AppInfo.Platform != PublishPlatform.巨魔 && AppManager.Current.AppInfo.Platform != PublishPlatform.奇安信360 && AppManager.Current.AppInfo.Platform != PublishPlatform.Temu奇安信 && AppManager.Current.AppInfo.Platform != PublishPlatform.大街网 || AppManager.Current.AppInfo.Platform == PublishPlatform.电器交易)
            {
                AppManager.Current.Account.ShowUserWindow(Program.CurrentApp.homeView);
            }
            else if(!App.IsChineseUi && App.Config.DataServicesPlatform==PublishPlatform.Microsoft)
            {
                // On a listed platform, a non-Chinese UI using Microsoft data services opens the
                // VIP window instead of login.
                VIPManagHelper.OpenDefaultVIP("default");
            }
            else
            {
                await AppManager.Current.Account.LoginOrRegisterAsync();
                // Login state is reported after the awaited login or registration finishes,
                // whether or not it succeeded.
                SDTrackHelper.ReportAccountLoginState(AppManager.Current.Account.IsLogin, Netpower.AppBase.Constant.SDLoginEntranceSource.Default, AppManager.Current.AppInfo?.Platform.ToString());
            }
        }
    }
}
