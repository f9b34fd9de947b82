/*
 * Backs a retention popup. On load it looks up one configured goods id, fetches that product,
 * raises its shown original price and discount text by the sum of three coupon amounts, and
 * selects it through the base class. The other commands close the bound Window or open rules and
 * agreement pages chosen by the current culture. The coupon setters only raise change
 * notifications, so changing a coupon after loading does not recompute the selected goods.
 */
using GalaSoft.MvvmLight.Command;
using log4net.Repository.Hierarchy;
using Microsoft.Extensions.Configuration;
using Netpower.AppBase;
using Netpower.Common.NetpowerDev.Extensions;
using Netpower.Models.App;
using Netpower.UI.Extensions;
using Netpower.UI.Mvvm;
using Netpower.UI.Views.Messages;
using SuperDesktop.Base;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.VipViews;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shell;

namespace SuperDesktop.VipViewModel
{
    //MVVM VM
    public class CloseAppRetentionViewModel : ViewModels.VipViewModelBase
    {
        public override string WindowName => "关闭挽留";

        /// <summary>
        /// The default coupons total 80 + 20 + 10 = 110, and LoadGoodsAsync uses this sum for the
        /// price and discount text.
        /// </summary>
        private decimal _newUserCoupon = 80m;
        public decimal NewUserCoupon
        {
            get => _newUserCoupon;
            set
            {
                _newUserCoupon = value;
                OnPropertyChanged(nameof(NewUserCoupon));
            }
        }

        private decimal _specialCoupon = 20m;
        public decimal SpecialCoupon
        {
            get => _specialCoupon;
            set
            {
                _specialCoupon = value;
                OnPropertyChanged(nameof(SpecialCoupon));
            }
        }
        private decimal _happyCoupon = 10m;
        public decimal HappyCoupon
        {
            get => _happyCoupon;
            set
            {
                _happyCoupon = value;
                OnPropertyChanged(nameof(HappyCoupon));
            }
        }


        public ICommand? CloseCommand { get; set; }

        public RelayCommand? ActivityRulesCommand { get; set; }

        public RelayCommand? MembershipAgreementCommand { get; set; }


        public CloseAppRetentionViewModel()
        {
            CloseCommand = new RelayCommand(Close);
            ActivityRulesCommand = new RelayCommand(ActivityRules);
            MembershipAgreementCommand = new RelayCommand(MembershipAgreement);
        }

        protected override async Task LoadGoodsAsync()
        {
            // In the designer it returns before the loading flag is ever set.
            if (UIVm.IsInDesignMode) return;
            IsGoodsLoading = true;

            try
            {
                // Takes the first entry in the "goods" configuration section whose Platform
                // matches the data-services platform and whose IsYSGPack matches the current
                // build. If there is no section or no match, target is null and the request below
                // carries a null id.
                GoodsCode? target = App
                    .Configuration
                    .GetSection("goods")
                    .Get<IList<GoodsCode>>()
                    ?.FirstOrDefault(t => t.Platform == App.Config.DataServicesPlatform
                    && t.IsYSGPack == GeneralHelper.IsYSGPack);
                GoodsInfo[]? goods = await AppManager.Current.Payment.GetGoodsByIdsAsync([target?.AppRetain]);
                GoodsInfo? tmpGoods = goods?.FirstOrDefault();
                // The original price is the real price plus all three coupons. For example, Price
                // 29 with the defaults gives OrgPrice 139, Desc1 reporting 110 and Desc2 "110".
                tmpGoods.OrgPrice = tmpGoods.Price + NewUserCoupon + SpecialCoupon + HappyCoupon;
                tmpGoods.Desc1 = "已优惠" + (NewUserCoupon + SpecialCoupon + HappyCoupon) + "元";
                tmpGoods.Desc2 = NewUserCoupon + SpecialCoupon + HappyCoupon + "";
                SelectGoods(tmpGoods);
            }
            catch { }
            finally
            {
                // The empty catch discards any failure above, and this line always clears the
                // loading flag so the view leaves its loading state.
                IsGoodsLoading = false;
            }
        }

        private void Close()
        {
            // Does nothing when no Window is attached.
            Window?.Close();
        }

        private void ActivityRules()
        {
            string url = "https://policy.example/moreapps/privacy_policy/superdesktop/coupon_rules_windows.html";

            // The culture name is lowercased before the comparison, so only zh-CN keeps the
            // Chinese page. Every other culture, including zh-TW, gets the English page.
            if (System.Globalization.CultureInfo.CurrentCulture.Name.ToLower() != "zh-cn")
                url = "https://policy.example/moreapps/privacy_policy/superdesktop/coupon_rules_windows_en.html";
            ExplorerHelper.Execute(url);
        }

        private void MembershipAgreement()
        {
            string url = "https://policy.example/moreapps/privacy_policy/superdesktop/subscription_instructions_windows.html";
            // Same culture rule as ActivityRules: only zh-CN stays on the Chinese page.
            if (System.Globalization.CultureInfo.CurrentCulture.Name.ToLower() != "zh-cn")
                url = "https://policy.example/moreapps/privacy_policy/superdesktop/subscription_instructions_windows_en.html";
            ExplorerHelper.Execute(url);
        }
    }
}
