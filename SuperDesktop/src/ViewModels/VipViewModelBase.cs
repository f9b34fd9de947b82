/*
 * Shared base for membership purchase view models built on GoodsWindowVm. ModifyGoods relabels
 * each fetched good by its VipType with a localized name. It also sets OrgPrice a fixed amount
 * above Price, and optionally subtracts a coupon from the permanent plan. LoadQrcodeAsync runs the
 * base QR code load and then reports whether it produced an image, together with the selected good
 * and pay type.
 */
using System;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using Netpower.AppBase;
using Netpower.AppBase.Pay;
using SuperDesktop.Helpers;
using System.Threading.Tasks;
using System.Collections.Generic;
using Netpower.Models.App;

namespace SuperDesktop.ViewModels
{
    public class VipViewModelBase : GoodsWindowVm
    {
        public static decimal Originalprice = 0;

        /// <summary>
        /// 填充折扣
        /// </summary>
        protected virtual Task ModifyGoods(IEnumerable<GoodsInfo> infos, bool receivedCoupon = false, decimal coupon = 10M)
        {
            // ModifyGoods mutates the passed objects directly. It returns a completed task so that
            // overrides may do asynchronous work.
            foreach (var info in infos)
            {
                // Any VipType other than these five keeps its existing OrgPrice and Name.
                switch (info.VipType)
                {
                    case VipType.NewPermanent:
                        // OrgPrice is taken from Price before the coupon is applied. For example,
                        // a permanent good at 199 gets an OrgPrice of 279. With receivedCoupon set
                        // and the default coupon of 10, its Price becomes 189 while OrgPrice stays
                        // 279.
                        info.OrgPrice = info.Price + 80;
                        info.Name = LanguageHelper.GetResourceValue("NewMicrosoftVipPermanentName");
                        info.Recommended = true;
                        if(receivedCoupon)
                            info.Price -= coupon;
                        break;
                    case VipType.NewYearly:
                        // The other plan types all get an OrgPrice 20 above Price, so 58 becomes
                        // 78.
                        info.OrgPrice = info.Price + 20;
                        info.Name = LanguageHelper.GetResourceValue("L_AnnualMember");
                        break;
                    case VipType.TwoYear:
                        info.OrgPrice = info.Price + 20;
                        info.Name = LanguageHelper.GetResourceValue("L_Membership12Plus12Months");
                        break;
                    case VipType.Quarterly:
                        info.OrgPrice = info.Price + 20;
                        info.Name = LanguageHelper.GetResourceValue("L_QuarterlyMembership");
                        break;
                    case VipType.Monthly:
                        info.OrgPrice = info.Price + 20;
                        info.Name = LanguageHelper.GetResourceValue("L_MonthlyMembership");
                        break;
                }
            }

            return Task.CompletedTask;
        }

        protected override async Task LoadQrcodeAsync()
        {
            await base.LoadQrcodeAsync();
            // Reporting is skipped only when the platform equals the enum's default value. A null
            // AppInfo compares as not equal, so the report is still sent in that case.
            if (AppManager.Current.AppInfo?.Platform == default(PublishPlatform))
                return;
            // The load counts as a success only if the base load set no error and produced an
            // image.
            var isSucceed = !QrcodeError && QrcodeImage is not null;
            var selectedGood = this.SelectedGoods;
            // F0 formats the price with no decimals, so 29.90 is sent as "30". The error code is
            // sent only on failure.
            SDTrackHelper.ReportPaymentState(isSucceed ? "二维码加载成功" : "二维码加载失败", selectedGood?.Id, selectedGood?.VipType.ToString(), this.SelectedPayTypeInfo?.PayType.ToString(), selectedGood?.Price.ToString("F0"), isSucceed ? null : "qrcode_load_failed");
        }
    }

}
