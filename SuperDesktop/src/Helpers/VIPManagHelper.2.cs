/*
 * Holds the default desktop tidy trial length and the entry points that open or register
 * membership purchase windows. InitializeDefaultDesktopTidyTrialAsync should run before
 * IsDefaultDesktopTidyTrialActive, since the latter reads the length it stores; until then the
 * built-in three days apply. Most window openers report tracking events, choose a view and view
 * model by publish platform, an A/B test flag or both, and hand them to
 * AppManager.Current.Payment.
 */
using Netpower.AppBase;
using Netpower.AppBase.Common;
using Netpower.Common.NetpowerDev;
using Netpower.Models.App;
using SuperDesktop.Helpers.Manage;
using SuperDesktop.Models;
using SuperDesktop.ViewModels;
using SuperDesktop.VipViewModel;
using SuperDesktop.VipViews;
using SuperDesktop.Views;
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using ModelsPublishPlatform = Netpower.Models.App.PublishPlatform;

namespace SuperDesktop.Helpers
{
    public class VIPManagHelper
    {
        private const int DefaultDesktopTidyTrialDays = 3;
        /// <summary>
        /// Mutable trial length shared by the two trial methods. It is reset to the constant
        /// whenever the online value is absent or negative.
        /// </summary>
        private static int defaultDesktopTidyTrialDays = DefaultDesktopTidyTrialDays;

        public async static Task InitializeDefaultDesktopTidyTrialAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            WallpaperOnlineConfig onlineConfig = await WallpaperHelper.GetOnlineConfigAsync(cancellationToken);
            // A configured 0 is accepted and makes the trial end at the first launch time itself.
            if (onlineConfig?.DefaultDesktopTidyDays is int configuredDays && configuredDays >= 0)
            {
                defaultDesktopTidyTrialDays = configuredDays;
            }
            else
            {
                defaultDesktopTidyTrialDays = DefaultDesktopTidyTrialDays;

                // Only a present but negative value is logged; a missing config or a missing field
                // falls back silently.
                if (onlineConfig?.DefaultDesktopTidyDays is int invalidDays)
                {
                    NetpowerDev.Logger.Debug($"默认桌面整理体验天数配置无效：{invalidDays}，回退到{DefaultDesktopTidyTrialDays}天。", "DesktopTidyTrial");
                }
            }
        }

        // 判断当前用户是否处于“安装后默认桌面整理会员”体验期。
        public static bool IsDefaultDesktopTidyTrialActive()
        {
            // FirstLaunch is read as Unix milliseconds. A missing app info, or a value of zero or
            // less, means no trial.
            long firstLaunchTimestamp = AppManager.Current.AppInfo?.FirstLaunch ?? 0L;
            if (firstLaunchTimestamp <= 0L) return false;

            try
            {
                // With 3 days, a first launch 50 hours ago gives true and one 80 hours ago gives
                // false.
                DateTimeOffset expireTime = DateTimeOffset.FromUnixTimeMilliseconds(firstLaunchTimestamp)
                    .AddDays(defaultDesktopTidyTrialDays);

                return DateTimeOffset.UtcNow < expireTime;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // Raised when the timestamp or the added days leave the DateTimeOffset range; this
                // is treated as no trial.
                NetpowerDev.Logger.Debug($"默认桌面整理体验时间计算失败：{ex.Message}", "DesktopTidyTrial");
                return false;
            }
        }

        // 展示体验时段已过期弹窗，并说明该功能会更新为会员功能。
        public static void ShowDefaultDesktopTidyTrialExpired()
        {
            MsgBoxDialog dialog = new MsgBoxDialog()
            {
                ShowCancel = false
            };

            string message = $"“{LanguageHelper.GetResourceValue("DefaultZoning")}”{LanguageHelper.GetResourceValue("ExperienceExpired")}";
            // The dialog has no cancel button. Only a true result leads to the default membership
            // window, tagged with this trial source.
            if (dialog.ShowDialog(message))
            {
                OpenDefaultVIP("DefaultDesktopTidyTrialExpired");
            }
        }

        /// <summary>
        /// Non-null while a coupon window is open, which stops a second one from being created.
        /// </summary>
        private static NewUserCouponWindow newUserCouponWindow;

        public static void TryShowNewUserCoupon()
        {
            if (!ABTestManageHelper.NewUserCouponTest20260722()) return;

            // The coupon goes only to new users who have not seen it and are not members, and
            // never while a coupon window is already open.
            if (newUserCouponWindow != null || !App.Config.IsNewUser || App.Config.NewUserCouponShown ||
                AppManager.Current.Account.User?.IsVip == true)
                return;

            newUserCouponWindow = new NewUserCouponWindow();
            // Clearing the field on close lets a later call pass the open-window guard; the saved
            // NewUserCouponShown flag still blocks it.
            newUserCouponWindow.Closed += (_, _) => newUserCouponWindow = null;
            newUserCouponWindow.Show();

            // The flag is set and saved as soon as the window appears, not when the user acts, so
            // the coupon shows at most once per saved config.
            App.Config.NewUserCouponShown = true;
            Program.CurrentApp.publicSaveConfig();
            SDTrackHelper.ReportVipPageShown("new_user_coupon_popup", "NewUserCoupon", "auto_login", AppManager.Current.Account.User?.IsVip == true);
        }
        /// <summary>
        /// Returns whatever OpenCustomGoodsWindow returns. The second platform branch instead opens
        /// the generic goods window and always returns false.
        /// </summary>
        public static bool OpenDefaultVIP(string source = "default")
        {
            GeneralHelper.ReportOpenVipPageEvent("DefaultVip", source);
            SDTrackHelper.ReportVipPageShown("default_vip", "DefaultVip", source, AppManager.Current.Account.User?.IsVip == true);
            if (AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.MicrosoftStorePack)
            {
                // The A/B test flag picks between the standard Microsoft Store view and the
                // experiment window.
                if (!ABTestManageHelper.MicrosoftVIPTest20260729())
                    return AppManager.Current.Payment.OpenCustomGoodsWindow<MicrosoftVipView, MicrosoftVipViewModel>();
                else
                    return AppManager.Current.Payment.OpenCustomGoodsWindow<MicrosoftPayExperimentWindow, MicrosoftPayExperimentViewModel>();
            }
            else if (AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.MikumikuPack)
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
        /// Uses the same platform and A/B choice as OpenDefaultVIP but registers the window instead
        /// of opening it. The second branch is the exception and opens the generic goods window
        /// right away. This method does not call ReportOpenVipPageEvent.
        /// </summary>
        public static void RegisterVIP()
        {
            SDTrackHelper.ReportVipPageShown("register_vip", "RegisterVIP", "register", AppManager.Current.Account.User?.IsVip == true);
            if (AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.MicrosoftStorePack)
            {
                if (!ABTestManageHelper.MicrosoftVIPTest20260729())
                    AppManager.Current.Payment.RegisterGoodsWindow<MicrosoftVipView, MicrosoftVipViewModel>();
                else
                    AppManager.Current.Payment.RegisterGoodsWindow<MicrosoftPayExperimentWindow, MicrosoftPayExperimentViewModel>();
            }
            else if (AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.MikumikuPack)
            {
                AppManager.Current.Payment.OpenGoodsWindow();
            }
            else
            {
                AppManager.Current.Payment.RegisterGoodsWindow<DefaultVipView, DefaultVipViewModel>();
            }
        }
        public static void OpenStayViewVIP()
        {
            // The listed platforms get no window and no tracking. Every other platform reports the
            // event and opens the stay view, and the result is discarded.
            switch (AppManager.Current.AppInfo.Platform)
            {
                case ModelsPublishPlatform.EvritraStore:
                case ModelsPublishPlatform.Evritra:
                case ModelsPublishPlatform.EvritraStoreChinaPack:
                case ModelsPublishPlatform.EvritraRd:
                case ModelsPublishPlatform.MikumikuPack:
                    break;
                default: 
                    GeneralHelper.ReportOpenVipPageEvent("StayView", "default");
                    SDTrackHelper.ReportVipPageShown("stay_view", "StayView", "stay", AppManager.Current.Account.User?.IsVip == true);
                    AppManager.Current.Payment.OpenCustomGoodsWindow<StayView, StayViewModel>();
                    break;
            }
        }
        public static bool OpenAppRetainVIP()
        {
            // The reverse of the stay view rule: only the listed platforms may continue, and all
            // others return false.
            switch (AppManager.Current.AppInfo.Platform)
            {
                case ModelsPublishPlatform.EvritraStore:
                case ModelsPublishPlatform.Evritra:
                case ModelsPublishPlatform.EvritraRd:
                case ModelsPublishPlatform.BilibiliStore:
                case ModelsPublishPlatform._360:
                case ModelsPublishPlatform.EvritraStoreChinaPack:
                    break;
                default: 
                    return false;
            }
            // A second check, on the configured data service channel rather than AppInfo.Platform,
            // also returns false for the Microsoft Store pack.
            if (App.Config.DataServicesPlatform == ModelsPublishPlatform.MicrosoftStorePack) return false;

            GeneralHelper.ReportOpenVipPageEvent("AppRetain", "default");
            SDTrackHelper.ReportVipPageShown("app_retain", "AppRetain", "app_close", AppManager.Current.Account.User?.IsVip == true);
            return AppManager.Current.Payment.OpenCustomGoodsWindow<CloseAppRetentionView, CloseAppRetentionViewModel>();
        }

        /// <summary>
        /// There is no platform check here: every platform reports the event and opens the
        /// uninstall retention view.
        /// </summary>
        public static bool OpenUninstallVip()
        {
            GeneralHelper.ReportOpenVipPageEvent("Uninstall", "default");
            SDTrackHelper.ReportVipPageShown("uninstall", "Uninstall", "uninstall", AppManager.Current.Account.User?.IsVip == true);
            return AppManager.Current.Payment.OpenCustomGoodsWindow<UninstallRetentionPage, UninstallRetentionViewModel>();
        }

        /// <summary>
        /// Also runs without a platform check, and reports only through SDTrackHelper.
        /// </summary>
        public static bool MicrosoftRetainVIP()
        {
            SDTrackHelper.ReportVipPageShown("microsoft_retain", "MicrosoftRetain", "microsoft", AppManager.Current.Account.User?.IsVip == true);
            return AppManager.Current.Payment.OpenCustomGoodsWindow<MicrosoftDetentionVipView, MicrosoftDetentionVipViewModel>();
        }
    }
}
