/*
 * Decides which membership purchase or retention window to open for the current distribution
 * channel and reports tracking events first. A default desktop-tidy trial runs from the app's
 * first-launch time for a number of days. That number comes from online config, with 9999 as the
 * fallback. A one-time new-user coupon popup is gated by an A/B test and a flag in local storage.
 * Most channel checks read AppManager.Current.AppInfo.Platform. OpenAppRetainVIP's second test
 * reads App.Config.DataServicesPlatform instead.
 */
using Netpower.AppBase;
using Netpower.AppBase.Common;
using Netpower.AppBase.Microsoft;
using Netpower.Common.NetpowerDev;
using Netpower.Models;
using SuperDesktop.Helpers.Manage;
using SuperDesktop.ViewModels;
using SuperDesktop.VipViewModel;
using SuperDesktop.VipViews;
using SuperDesktop.Views;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SuperDesktop.Helpers
{
    public class VIPManagHelper
    {
        /// <summary>
        /// Used when the online config is missing or gives a negative day count.
        /// </summary>
        private const int DefaultDesktopTidyTrialDays = 9999;
        /// <summary>
        /// Starts at the fallback so IsDefaultDesktopTidyTrialActive works even before
        /// InitializeDefaultDesktopTidyTrialAsync has finished.
        /// </summary>
        private static int defaultDesktopTidyTrialDays = DefaultDesktopTidyTrialDays;
        /// <summary>
        /// Non-null only while a coupon window is open. The Closed handler clears it.
        /// </summary>
        private static NewUserCouponWindow newUserCouponWindow;

        public static async Task InitializeDefaultDesktopTidyTrialAsync(CancellationToken cancellationToken = default)
        {
            // A null config or a missing DefaultDesktopTidyDays both leave configuredDays null.
            var configuredDays = (await WallpaperHelper.GetOnlineConfigAsync(cancellationToken))?.DefaultDesktopTidyDays;

            // The pattern is false for null. Zero is accepted and ends the trial as soon as the
            // first launch is recorded.
            if (configuredDays is >= 0)
            {
                defaultDesktopTidyTrialDays = configuredDays.Value;
                return;
            }

            // Resets to the fallback even if an earlier call had stored a valid online value.
            defaultDesktopTidyTrialDays = DefaultDesktopTidyTrialDays;
            // Only a negative configured value is logged. A missing value falls back without a log
            // entry.
            if (configuredDays.HasValue)
            {
                NetpowerDev.Logger.Debug($"默认桌面整理体验天数配置无效：{configuredDays.Value}，回退到{DefaultDesktopTidyTrialDays}天。", "DesktopTidyTrial");
            }
        }

        public static bool IsDefaultDesktopTidyTrialActive()
        {
            // A missing AppInfo or an unset FirstLaunch counts as no trial.
            var firstLaunch = AppManager.Current.AppInfo?.FirstLaunch ?? 0L;
            if (firstLaunch <= 0) return false;
            try
            {
                // FirstLaunch is read as Unix milliseconds. With 7 days the trial stays active for
                // 604,800,000 ms after first launch. An out-of-range timestamp or sum throws, and
                // the catch below treats it as expired.
                var expirationTime = DateTimeOffset.FromUnixTimeMilliseconds(firstLaunch).AddDays(defaultDesktopTidyTrialDays);
                return DateTimeOffset.UtcNow < expirationTime;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                NetpowerDev.Logger.Debug($"默认桌面整理体验时间计算失败：{ex.Message}", "DesktopTidyTrial");
                return false;
            }
        }

        public static void ShowDefaultDesktopTidyTrialExpired()
        {
            MsgBoxDialog dialog = new MsgBoxDialog();
            // Only the OK button is shown.
            dialog.ShowCancel = false;
            string msg = "“" + LanguageHelper.GetResourceValue("DefaultZoning") + "”" + LanguageHelper.GetResourceValue("ExperienceExpired");
            bool result = dialog.ShowDialog(msg, null);
            if (result)
            {
                // The purchase window opens only when the user confirms. The source tag marks
                // where the request came from.
                OpenDefaultVIP("DefaultDesktopTidyTrialExpired");
            }
        }

        /// <summary>
        /// 新用户优惠券实验弹窗：展示后落一次性存储标记，并只在弹窗生命周期内持有窗口引用防止重复弹出。
        /// </summary>
        public static void TryShowNewUserCoupon()
        {
            // Users outside the experiment group never see the popup.
            if (!ABTestManageHelper.NewUserCouponTest20261104()) return;

            // The return value is ignored. If the key is absent, handled stays false.
            StoreEx.TryGet(AppManager.Current.DataManager.LocalStore, "NewUserCouponTest20261104", out bool handled);
            // This skips the popup when one is already open or when it was shown in an earlier
            // session.
            if (newUserCouponWindow != null || handled)
            {
                return;
            }

            var window = new NewUserCouponWindow();
            newUserCouponWindow = window;
            window.Closed += (_, _) => newUserCouponWindow = null;
            window.Show();

            // The flag is written right after showing, so closing the window without acting still
            // counts as shown.
            StoreEx.TrySet(AppManager.Current.DataManager.LocalStore, "NewUserCouponTest20261104", true);
            // 展示指标必须复用VIP公共入口，字段与原VIP页面展示保持一致。
            SDTrackHelper.ReportVipPageShown("new_user_coupon_popup", "NewUserCoupon", "auto_login", AppManager.Current.Account.User?.IsVip ?? false);
        }

        /// <summary>
        /// Returns OpenCustomGoodsWindow's result. The AmazonStore branch always returns false.
        /// </summary>
        public static bool OpenDefaultVIP(string source = "default")
        {
            // Both events are reported before any window opens, whatever the channel.
            GeneralHelper.ReportOpenVipPageEvent("DefaultVip", source);
            SDTrackHelper.ReportVipPageShown("default_vip", "DefaultVip", source, AppManager.Current.Account.User?.IsVip ?? false);
            if (AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.MicrosoftStore)
            {
                // The A/B test picks the experiment window over the standard MicrosoftStore view.
                if (!ABTestManageHelper.MicrosoftVIPTest20260729())
                    return AppManager.Current.Payment.OpenCustomGoodsWindow<MicrosoftVipView, MicrosoftVipViewModel>();
                else
                    return AppManager.Current.Payment.OpenCustomGoodsWindow<MicrosoftPayExperimentWindow, MicrosoftPayExperimentViewModel>();
            }
            else if (AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.AmazonStore)
            {
                AppManager.Current.Payment.OpenGoodsWindow();
                return false;
            }
            else
            {
                return AppManager.Current.Payment.OpenCustomGoodsWindow<DefaultVipView, DefaultVipViewModel>();
            }

        }
        /// <summary>
        /// Registers the goods window through RegisterGoodsWindow instead of opening it. Unlike
        /// OpenDefaultVIP it sends no ReportOpenVipPageEvent.
        /// </summary>
        public static void RegisterVIP()
        {
            SDTrackHelper.ReportVipPageShown("register_vip", "RegisterVIP", "register", AppManager.Current.Account.User?.IsVip ?? false);
            if (AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.MicrosoftStore)
            {
                if (!ABTestManageHelper.MicrosoftVIPTest20260729())
                    AppManager.Current.Payment.RegisterGoodsWindow<MicrosoftVipView, MicrosoftVipViewModel>();
                else
                    AppManager.Current.Payment.RegisterGoodsWindow<MicrosoftPayExperimentWindow, MicrosoftPayExperimentViewModel>();

            }
            else if (AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.AmazonStore)
            {
                AppManager.Current.Payment.OpenGoodsWindow();
            }
            else
            {
                AppManager.Current.Payment.RegisterGoodsWindow<DefaultVipView, DefaultVipViewModel>();
            }
        }

        #region 停留页
        /// <summary>
        /// The method contains no await, so it runs synchronously. The result of opening the window
        /// is discarded.
        /// </summary>
        public static async void OpenStayViewVIP()
        {
            // 微软商店及亚马逊商店不需要弹窗
            if (AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.EvritraStoreEn ||
          AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.IntlEvritraX30 ||
          AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.EvritraStore ||
          AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.EvritraStore3rd ||
          AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.AmazonStore)
            {
                return;
            }
            if (AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.MicrosoftStore)
            {
                return;
            }
            // Events are reported only for channels that get past the returns above.
            GeneralHelper.ReportOpenVipPageEvent("StayView", "default");
            SDTrackHelper.ReportVipPageShown("stay_view", "StayView", "stay", AppManager.Current.Account.User?.IsVip ?? false);
            AppManager.Current.Payment.OpenCustomGoodsWindow<StayView, StayViewModel>();
        }
        #endregion

        #region 关闭应用弹窗
        /// <summary>
        /// 关闭应用弹窗
        /// </summary>
        public static bool OpenAppRetainVIP()
        {
            // No retention window and no tracking for these channels. The method returns false, as
            // the other refusals do.
            if (AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.EvritraStoreEn ||
          AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.EvritraStore ||
          AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.IntlEvritraX30 ||
          AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.Official ||
          AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.Qh360Store ||
          AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.EvritraStore3rd ||
          AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.AmazonStore)
            {
                return false;
            }
            else if (App.Config.DataServicesPlatform == Netpower.Models.App.PublishPlatform.MicrosoftStore)
            {
                // This test reads the configured data-service channel, not AppInfo.Platform.
                return false;
            }
            else
            {
                GeneralHelper.ReportOpenVipPageEvent("AppRetain", "default");
                SDTrackHelper.ReportVipPageShown("app_retain", "AppRetain", "app_close", AppManager.Current.Account.User?.IsVip ?? false);
                return AppManager.Current.Payment.OpenCustomGoodsWindow<CloseAppRetentionView, CloseAppRetentionViewModel>();
            }
        }
        #endregion

        #region 卸载弹窗
        /// <summary>
        /// There is no channel check, so this opens and reports on every channel.
        /// </summary>
        public static bool OpenUninstallVip()
        {
            GeneralHelper.ReportOpenVipPageEvent("Uninstall", "default");
            SDTrackHelper.ReportVipPageShown("uninstall", "Uninstall", "uninstall", AppManager.Current.Account.User?.IsVip ?? false);
            return AppManager.Current.Payment.OpenCustomGoodsWindow<UninstallRetentionPage, UninstallRetentionViewModel>();
        }
        #endregion

        #region 微软挽留窗口
        /// <summary>
        /// Reports only the page-shown event, not ReportOpenVipPageEvent.
        /// </summary>
        public static bool MicrosoftRetainVIP()
        {
            SDTrackHelper.ReportVipPageShown("microsoft_retain", "MicrosoftRetain", "microsoft", AppManager.Current.Account.User?.IsVip ?? false);
            return AppManager.Current.Payment.OpenCustomGoodsWindow<MicrosoftDetentionVipView, MicrosoftDetentionVipViewModel>();
        }
        #endregion
    }
}
