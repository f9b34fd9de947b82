/*
 * Backs a new-user coupon popup with two commands. Each reports a click event with the user's VIP
 * state and then closes the popup through the injected CloseAction, and the use-now command also
 * opens the default VIP page.
 */
using System;
using System.Windows;
using System.Windows.Input;
using SuperDesktop.Helpers;
using SuperDesktop.Mvvm;
using Netpower.AppBase;
using Netpower.Common.NetpowerDev.Extensions;
using Netpower.Models.App;

namespace SuperDesktop.VipViewModel
{
    /// <summary>
    /// 新优惠券弹窗
    /// </summary>
    public sealed class NewUserCouponViewModel : ViewModelBase
    {
        public NewUserCouponViewModel()
        {
            CloseCommand = new RelayCommand(Close);
            UseNowCommand = new RelayCommand(UseNow);
        }

        /// <summary>
        /// 关闭弹窗的回调（由外部注入）
        /// </summary>
        public Action? CloseAction { get; set; }

        public ICommand CloseCommand { get; }

        /// <summary>
        /// 立即抢购按钮 Command
        /// </summary>
        public ICommand UseNowCommand { get; }

        private void Close()
        {
            // The VIP state counts as false when no user is signed in.
            SDTrackHelper.ReportVipClick("new_user_coupon_close", "NewUserCoupon", "coupon_popup",
                AppManager.Current.Account.User?.IsVip ?? false);

            CloseAction?.Invoke();
        }

        private void UseNow()
        {
            SDTrackHelper.ReportVipClick("new_user_coupon_use_now", "NewUserCoupon", "coupon_popup",
                AppManager.Current.Account.User?.IsVip ?? false);

            // The popup closes before the VIP page opens, and the page is opened with
            // "new_user_coupon" as its argument.
            CloseAction?.Invoke();
            VIPManagHelper.OpenDefaultVIP("new_user_coupon");
        }
    }
}
