/*
 * Answers experiment flags from the group the app's A/B service assigns to the user under each
 * test name. Some flags also depend on the publish platform, or on whether a new user is already
 * VIP. Nothing is cached, so each call reads the current assignment again.
 */
using Netpower.AppBase;

namespace SuperDesktop.Helpers.Manage
{
    public class ABTestManageHelper
    {
        /// <summary>
        /// Returns true for any group other than A, and only on the Microsoft, MicrosoftPaid and
        /// Default platforms.
        /// </summary>
        public static bool NewUserCouponTest20260722()
        {
            if (AppManager.Current.ABTest.IsRole("NewUserCouponTest20260722", "A")) return false;
            if (AppManager.Current.AppInfo.Platform != Netpower.Models.App.PublishPlatform.Microsoft
                && AppManager.Current.AppInfo.Platform != Netpower.Models.App.PublishPlatform.MicrosoftPaid
                && AppManager.Current.AppInfo.Platform != Netpower.Models.App.PublishPlatform.Default)
                return false;
            return true;
        }
        /// <summary>
        /// The later run of the new-user coupon test under its own name, on the same terms as
        /// NewUserCouponTest20260722: the Microsoft or default channels, never group A.
        /// </summary>
        public static bool NewUserCouponTest20261104()
        {
            if (AppManager.Current.ABTest.IsRole("NewUserCouponTest20261104", "A")) return false;
            if (AppManager.Current.AppInfo.Platform != Netpower.Models.App.PublishPlatform.Microsoft
                && AppManager.Current.AppInfo.Platform != Netpower.Models.App.PublishPlatform.MicrosoftPaid
                && AppManager.Current.AppInfo.Platform != Netpower.Models.App.PublishPlatform.Default)
                return false;
            return true;
        }
        /// <summary>
        /// Returns true for every group except A, with no platform check.
        /// </summary>
        public static bool MicrosoftVIPTest20260729()
        {
            if (AppManager.Current.ABTest.IsRole("MicrosoftVIPTest20260729", "A")) return false;
            
            return true;
        }
        /// <summary>
        /// Unlike the coupon tests, only group B gets true.
        /// </summary>
        public static bool PreviewModeVipTest20260708() {
            if (!AppManager.Current.ABTest.IsRole("PreviewModeVipTest20260708", "B")) return false;
            return true;
        }

        /// <summary>
        /// Requires group B, and unlike the coupon tests it leaves out MicrosoftPaid.
        /// </summary>
        public static bool PreviewModeVipTest20260827()
        {
            if (!AppManager.Current.ABTest.IsRole("PreviewModeVipTest20260827", "B")) return false;
            if (AppManager.Current.AppInfo.Platform != Netpower.Models.App.PublishPlatform.Microsoft && AppManager.Current.AppInfo.Platform != Netpower.Models.App.PublishPlatform.Default) return false;
            return true;
        }
        public static bool MainWindowsTabSwitch20260811()
        {
            if (AppManager.Current.ABTest.IsRole("MainWindowsTabSwitch20260811", "A")) return false;
            if (AppManager.Current.AppInfo.Platform != Netpower.Models.App.PublishPlatform.Microsoft
                && AppManager.Current.AppInfo.Platform != Netpower.Models.App.PublishPlatform.MicrosoftPaid
                && AppManager.Current.AppInfo.Platform != Netpower.Models.App.PublishPlatform.Default)
                return false;
            // A new user who is already VIP is excluded. A null user counts as not VIP.
            if (App.Config.IsNewUser && (AppManager.Current.Account.User?.IsVip ?? false))
                return false;
            return true;
        }

        /// <summary>
        /// Returns true only for group B.
        /// </summary>
        public static bool UseCDN_2026_03_19()
        {
            return AppManager.Current.ABTest.IsRole("UseCDN_2026_03_19", "B");
        }

        /// <summary>
        /// Returns true only for group A, the reverse of most flags here.
        /// </summary>
        public static bool MicrosoftOSSTest20260819()
        {
            return AppManager.Current.ABTest.IsRole("MicrosoftOSSTest20260819", "A");
        }
    }

}
