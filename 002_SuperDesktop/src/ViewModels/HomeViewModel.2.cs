using GlobalHotKey;
using HandyControl.Controls;
using HandyControl.Tools.Command;
using HandyControl.Tools.Extension;
using HandyControl.Util.SingleInstance;
using Netpower.AppBase;
using Netpower.AppBase.Extensions;
using Netpower.AppBase.Pay;
using Newtonsoft.Json;
using SuperDesktop.Helpers;
using SuperDesktop.Mvvm;
using SuperDesktop.Properties;
using SuperDesktop.VipViews;
using SuperDesktop.Views;
using System;
using System.Globalization;
using System.Linq;
using System.Net.Mime;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SuperDesktop.ViewModels
{
    public sealed partial class HomeViewModel : ViewModelBase
    {
        private int selectedPageIndex;
        public RelayCommand CloseCommand { get; }


        public RelayCommand MinimizeCommand { get; }

        public RelayCommand ContactCommand { get; }

        public RelayCommand SurveyCommand { get; }


        public RelayCommand BuyVipCommand { get; }


        public RelayCommand<Window> OpenMyOrdersCommand { get; }


        public RelayCommand LoadeCommand { get; }

        private TabItem currentTabItem;
        private object accountEntryView;
        private Dialog dialog;

        public RelayCommand UserInfoCommand { get; }


        public RelayCommand ConsoleCommand { get; set; }


        public RelayCommand GetTaskVipCommand { get; set; }


        public int SelectedPageIndex
        {
            get => selectedPageIndex;
            set
            {
                // Same-value assignments are skipped so a repeated selection neither raises a
                // change notice nor reports a second tab click.
                if (selectedPageIndex != value)
                {
                    Set(nameof(SelectedPageIndex), ref selectedPageIndex, value);

                    // 埋点：主窗口 Tab 切换
                    string tabName = value switch
                    {
                        0 => "桌面整理",
                        1 => "桌面壁纸",
                        2 => "桌面组件",
                        3 => "设置",
                        _ => null
                    };
                    // Indexes outside 0..3 update the selection but are not reported.
                    if (tabName != null)
                    {
                        SDTrackHelper.ReportMainTabClick(tabName, value, "main_window");
                    }
                }
            }
        }
        public TabItem CurrentTabItem
        {
            get => currentTabItem;
            set => Set(nameof(CurrentTabItem), ref currentTabItem, value);
        }
        public OsTipViewModel OsTipViewModel { get; } = new OsTipViewModel();

        /// <summary>
        /// 账户入口视图
        /// </summary>
        public object AccountEntryView
        {
            get => accountEntryView;
            set => Set(nameof(AccountEntryView), ref accountEntryView, value);
        }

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

        private void OpenMyOrders(Window window)
        {
            Netpower.AppBase.Account.OrderEx.OpenMyOrdersWindow(AppManager.Current.Account, window, new OrderTopView());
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

        public void BuyVip()
        {
            GeneralHelper.ReportButtonClickEvent("设置主窗口", "购买Vip");

            // 埋点：主窗口购买 VIP
            SDTrackHelper.ReportVipClick(
                "home_buy_vip",
                "DefaultVip",   // 主窗口按钮固定 View 名
                "设置主窗口",   // scene 
                AppManager.Current.Account.User?.IsVip == true);

            // Only a permanent lifetime AI-stream VIP gets the info dialog; everyone else goes to
            // the purchase view. User is read without a null check here, unlike the report above.
            if (AppManager.Current.Account.User.VipType == Netpower.Models.App.VipType.AiSingleStreamLifetimeVip
                  && AppManager.Current.Account.User.IsPermanentVip)
                Dialog.Show(new VipInfoView(), "").Initialize<VipInfoViewModel>(s =>
                {
                }).GetResultAsync<bool>();
            else
            {
                VIPManagHelper.OpenDefaultVIP("default");
            }
        }

        //个人信息
        public async void UserInfo()
        {
            SDTrackHelper.ReportAccountClick(
              "home_user_info",
              AppManager.Current.Account.IsLogin,
              AppManager.Current.AppInfo?.Platform.ToString());

            // These platforms always open the user window directly, with no login step or culture
            // check.
            if (AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.MainlandDesktop
                || AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.TorrentDesktop
                || AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.HKMicrosoftStoreStarter
                || AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.HKGooglePlayStarter
                || AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.MainlandSuperDesktop
                )
            {
                AppManager.Current.Account.ShowUserWindow(Program.CurrentApp.homeView);
            }
            else
            {
                // Outside zh-CN on the default data platform, the account button opens the VIP
                // view instead of the user window.
                if (CultureInfo.CurrentCulture.Name != "zh-CN" && App.Config.DataServicesPlatform == Netpower.Models.App.PublishPlatform.Default)
                {
                    VIPManagHelper.OpenDefaultVIP("default");
                }
                else
                {
                    if (AppManager.Current.Account.IsLogin)
                    {
                        AppManager.Current.Account.ShowUserWindow(Program.CurrentApp.homeView);
                    }
                    else
                    {
                        // The login state is reported after the login attempt finishes, so it
                        // records whether the user actually signed in.
                        await AppManager.Current.Account.LoginAsync();

                        SDTrackHelper.ReportAccountLoginState(
                            AppManager.Current.Account.IsLogin,
                            "default",
                            AppManager.Current.AppInfo?.Platform.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        public void Close()
        {
            // Microsoft Store builds show a retain-VIP offer to non-VIP users before closing; the
            // window still hides afterward.
            if (AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.MicrosoftStore)
            {
                if (AppManager.Current.Account.User.IsVip == false)
                {
                    VIPManagHelper.MicrosoftRetainVIP();
                }
            }

            // The close prompt runs only when the app is not set to start with the system and the
            // schedule says it is due; the config is saved right after the dialog, so a choice
            // made there persists before the window hides.
            if (!App.Config.IsStartup && ShouldShowWindow())
                {
                    var popupSetWindow = new PopUpSetWindow();
                    popupSetWindow.ShowDialog();

                    Program.CurrentApp.publicSaveConfig();
                }
            Program.CurrentApp.HideHomeView();
            GeneralHelper.ReportButtonClickEvent("设置主窗口", "关闭");
        }
        public static bool ShouldShowWindow()
        {
            try
            {
                var popupSchedule = App.Config.Schedule;

                var daysRequired = GetDaysForState(popupSchedule.CurrentState);
                // FirstTime always shows the prompt, whatever days GetDaysForState gives for it.
                if (popupSchedule.CurrentState == Models.PopupState.FirstTime)
                {
                    return true;
                }
                // The schedule counts whole days since the last show: with SevenDays and a last
                // show 6.5 days ago, TotalDays is 6.5 and the prompt stays hidden; at 7.0 it
                // shows.
                var elapsedTime = DateTime.Now - popupSchedule.LastShownTime;
                return elapsedTime.TotalDays >= daysRequired;
            }
            catch
            {
                return true;
            }
        }
        /// <summary>
        /// States not listed map to 0 days, which makes the prompt due on every close.
        /// </summary>
        private static int GetDaysForState(Models.PopupState state)
        {
            return state switch
            {
                Models.PopupState.SevenDays => 7,
                Models.PopupState.FourteenDays => 14,
                Models.PopupState.ThirtyDays => 30,
                _ => 0
            };
        }
        /// <summary>
        /// 最小化窗口
        /// </summary>
        public void Minimize()
        {
            Program.CurrentApp.MinimizeHomeView();
        }
        /// <summary>
        /// 联系技术支持
        /// </summary>
        #region 联系技术支持
        void Contact()
        {
            AppManager.Current.OpenAiCustomerServiceWindow(null);
            GeneralHelper.ReportButtonClickEvent("设置主窗口", "联系客服");
        }
        private void Survey()
        {
            ExplorerHelper.Execute("https://wj.qq.com/s2/13370860/5505", null);
        }
        #endregion

        public async Task LoadeCommandExecute()
        {
            // The hotkey handler is attached before the awaited startup steps, so the hotkey works
            // even while login is still pending. Running this command twice attaches it twice.
            HotKeyHelper.KeyPressAction += KeyPressAction;
            await GeneralHelper.EnsureStartupLoginAsync();
            VIPManagHelper.RegisterVIP();
            VIPManagHelper.TryShowNewUserCoupon();
            await Program.CurrentApp.StartCountDown();
        }

        private void KeyPressAction(object sender, KeyPressedEventArgs e)
        {
            // Hotkeys claimed by the app's own handler stop here and never reach the file-search
            // lookup.
            if (Program.CurrentApp.TryHandleFishHotKey(e.HotKey)) return;
            // Hotkeys are matched by Equals against the configured list; a null list or no match
            // ends the handler.
            var hotKeys = App.SystemInfo.HotKeys?.FirstOrDefault(t => t.Equals(e.HotKey));
            if (hotKeys != null)
            {
                if (!string.IsNullOrEmpty(hotKeys?.HotKeyName))
                {
                    if (hotKeys.HotKeyName == "FileSearchHotKey")
                    {
                        // Without a pipe writer the search view is shown in this process; with
                        // one, a request goes to the other process as a single JSON line.
                        if (Program.CurrentApp.PipeWriter == null)
                        {
                            GeneralHelper.ReportButtonClickEvent("快捷键Ctrl+Space", "文件搜索");

                            Program.CurrentApp.SearchViewVisibility(true);
                        }
                        else
                        {
                            // IsShow is left null in the request rather than set to true or false.
                            var fileSearchParameter = new Common.FileSearchParameter { IsShow = null, SearchAutoHide = App.Config.SearchAutoHide };
                            var json = JsonConvert.SerializeObject(fileSearchParameter);
                            // Each request is one line followed by a flush, so the reader can
                            // parse it line by line without waiting for more data.
                            Program.CurrentApp.PipeWriter?.WriteLine(json);
                            Program.CurrentApp.PipeWriter?.Flush();
                        }
                    }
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
            var taskVipView = new TaskVipView();
            // Owning the task window by the home view keeps it above that window; Show returns at
            // once, unlike ShowDialog.
            taskVipView.Owner = Program.CurrentApp.homeView;
            taskVipView.Show();
        }
    }
}
