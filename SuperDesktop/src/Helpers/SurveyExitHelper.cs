/*
 * Runs the tray exit sequence and decides whether a one-time survey appears before the app quits.
 * StartSurveySessionTimer starts a stopwatch only for first-run users on the AppPlatform.微软应用商店
 * platform; HandleTrayExitAsync reads its elapsed time, offers VIP retention first, then possibly
 * the survey, then calls the supplied exit delegate. The survey needs under three minutes elapsed,
 * a non-VIP user, no recorded core apply and no stored shown flag; the flag is written once the
 * survey control loads.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using Netpower.AppBase;
using Netpower.Common;
using Netpower.Models.App;
using SuperDesktop.ViewModels.UserControls;
using SuperDesktop.Views.UserControls;

namespace SuperDesktop.Helpers
{
    /// <summary>
    /// 托盘退出时触发问卷弹窗的辅助：记录启动后核心操作时长，判断是否满足问卷触发条件，
    /// 首次展示后落盘去重。
    /// </summary>
    public static class SurveyExitHelper
    {
        /// <summary>
        /// 问卷已展示过的本地存储键名（Store Key）。
        /// </summary>
        const string SurveyShownKey = "Survey20261103";

        /// <summary>
        /// 仅在该时长内完成主要操作的首装用户可被触发问卷。
        /// </summary>
        static readonly TimeSpan SurveySessionLimit = TimeSpan.FromMinutes(3);

        /// <summary>
        /// Stays null when the timer was never started, which makes CanShowSurvey return false.
        /// </summary>
        static System.Diagnostics.Stopwatch surveySessionWatch;
        static bool hasClickedCoreApply;
        /// <summary>
        /// Reentrancy guard: a second tray exit while one is being handled returns at once.
        /// </summary>
        static bool isTrayExitHandling;

        /// <summary>
        /// 應用程序啓動後立即開始核心操作會話計時。
        /// </summary>
        public static void StartSurveySessionTimer()
        {
            // Starts only once; later calls keep the first start time.
            if (surveySessionWatch is null && AppManager.Current.AppInfo?.Platform == PublishPlatform.MicrosoftStore && AppManager.Current.IsFirstRun) surveySessionWatch = Stopwatch.StartNew();
        }

        /// <summary>
        /// 记录核心操作的 Apply 点击。
        /// </summary>
        public static void RecordSurveyApplyClick() => hasClickedCoreApply = true;

        static bool CanShowSurvey(TimeSpan? elapsedAtExit)
        {
            if (AppManager.Current.AppInfo?.Platform != PublishPlatform.MicrosoftStore) return false;
            if (!AppManager.Current.IsFirstRun) return false;
            // A missing user counts as VIP, so no survey is shown without user information.
            if (AppManager.Current.Account.User?.IsVip ?? true) return false;
            // 2 minutes 59 seconds passes; exactly 3 minutes does not.
            if (!elapsedAtExit.HasValue || elapsedAtExit.Value >= SurveySessionLimit) return false;
            if (hasClickedCoreApply) return false;

            StoreEx.TryGet<bool>(AppManager.Current.DataManager.LocalStore, SurveyShownKey, out var hasShown);
            return !hasShown;
        }

        /// <summary>
        /// 用应用首页 Window 作为宿主显示问卷弹窗；问卷控件 Loaded 时写入本地已展示标记。
        /// </summary>
        static async Task IsShowSurvey(Window home, TimeSpan? elapsedAtExit)
        {
            if (!CanShowSurvey(elapsedAtExit)) return;
            // A closed home window means no survey host, so it is skipped.
            if (!WindowHelper.IsWindowExists(home)) return;

            home.WindowState = WindowState.Normal;
            home.Show();
            home.Activate();
            // Awaiting an empty action at Loaded priority lets the restored window finish loading
            // before the checks that follow.
            await home.Dispatcher.InvokeAsync(static () => { }, System.Windows.Threading.DispatcherPriority.Loaded);
            if (!(home.IsLoaded && home.IsVisible) || home.WindowState == WindowState.Minimized) return;
            // Checked again because the flags and session state may have changed during the await.
            if (!CanShowSurvey(elapsedAtExit)) return;

            var survey = new SurveyUserControl();
            // 问卷控件一旦进入 loaded 生命周期即记录“已展示”；这样即使父窗口在显示后
            // 立即被退出逻辑接管，也不会导致该弹窗被重复触发。
            void OnSurveyLoaded(object sender, RoutedEventArgs args)
            {
                // Removed on first load so the flag is written once even if the control loads
                // again.
                survey.Loaded -= OnSurveyLoaded;
                try
                {
                    StoreEx.TrySet(AppManager.Current.DataManager.LocalStore, SurveyShownKey, true);
                }
                catch (Exception ex)
                {
                    NetpowerDev.Logger.Error($"保存问卷展示标记失败：{ex}", "Survey");
                }
            }
            survey.Loaded += OnSurveyLoaded;
            try
            {
                // Awaited until the dialog closes; the boolean result is not used.
                await Dialog.Show(survey, "Home")
                   .Initialize<SurveyUserControlViewModel>(vm => vm.Configure(SurveyKind.NotStarted, "tray_exit"))
                   .GetResultAsync<bool>();
            }
            finally
            {
                // Also detaches the handler when the control never loaded.
                survey.Loaded -= OnSurveyLoaded;
            }
        }

        /// <summary>
        /// 托盘退出入口：非 VIP 用户先尝试 VIP 挽留；挽留生效时既不退出也不显示问卷。
        /// </summary>
        public static async Task HandleTrayExitAsync(Window home, Func<Task> exitAsync)
        {
            if (exitAsync is null) throw new ArgumentNullException(nameof(exitAsync));
            if (isTrayExitHandling) return;

            isTrayExitHandling = true;
            // Read before the retention prompt, so time spent in it does not count toward the
            // three-minute limit.
            var stopwatchElapsed = surveySessionWatch?.Elapsed;
            try
            {
                // 必须先完成（且未取消）VIP 挽留，再评估/显示退出问卷；这样同一退出动作绝不会
                // 同时出现两个弹窗，也不会在用户仍停留在应用中时登记问卷。
                if ((!AppManager.Current.Account.IsLogin || AppManager.Current.Account.User?.IsVip != true)
                    && VIPManagHelper.OpenAppRetainVIP())
                {
                    // Retention took effect: the app stays open and no survey is shown.
                    return;
                }
                try
                {
                    // Survey failures are logged and the exit still proceeds.
                    await IsShowSurvey(home, stopwatchElapsed);
                }
                catch (Exception ex)
                {
                    NetpowerDev.Logger.Error($"退出问卷显示失败：{ex}", "Survey");
                }
                await exitAsync();
            }
            finally
            {
                // Reset even if exitAsync throws, so a later tray exit can run again.
                isTrayExitHandling = false;
            }
        }
    }
}
