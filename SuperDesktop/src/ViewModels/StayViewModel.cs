/*
 * Retention dialog view model that offers one goods item with a countdown to midnight and links to
 * rule and agreement pages. LoadGoodsAsync picks the configured "goods" entry matching the data
 * platform and pack flag, fetches the goods named by its Retain id, sets its original price and
 * selects it. Closing reports the click, disposes the timer and token source, then closes the
 * window.
 */
using Netpower.AppBase;
using Netpower.Models.App;
using Netpower.UI.Mvvm;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.Mvvm;
using SuperDesktop.ViewModels;
using Microsoft.Extensions.Configuration;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Newtonsoft.Json;

namespace SuperDesktop.ViewModels
{
    public sealed class StayViewModel : VipViewModelBase
    {
        private TimeSpan couponCountDown;
        public override string WindowName => "挽留弹窗";
        /// <summary>
        /// Background-priority timer ticking once a second to drive CouponCountDown; Dispose
        /// unhooks and stops it.
        /// </summary>
        private readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer(DispatcherPriority.Background)
        {
            Interval = TimeSpan.FromSeconds(1)
        };

        public TimeSpan CouponCountDown
        {
            get { return couponCountDown; }
            set
            {
                couponCountDown = value;
                OnPropertyChanged(nameof(CouponCountDown));
            }
        }

        public ICommand CloseCommand { get; }
        public RelayCommand LoginCommand { get; }
        public RelayCommand ActivityRulesCommand { get; set; }
        public RelayCommand MembershipAgreementCommand { get; set; }

        public StayViewModel()
        {
            CloseCommand = new RelayCommand<Window>(Close);
            LoginCommand = new RelayCommand(Login);
            ActivityRulesCommand = new RelayCommand(ActivityRules);
            MembershipAgreementCommand = new RelayCommand(MembershipAgreement);
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Time left until the next local midnight: at 22:30:00 the value is 1:30:00.
            CouponCountDown = DateTime.Now.Date.AddDays(1) - DateTime.Now;
        }

        private async void Login()
        {
            await AppManager.Current.Account.LoginAsync(null);
        }

        protected override async Task LoadGoodsAsync()
        {
            // Designer previews skip loading, avoiding configuration and payment service calls.
            if (UIVm.IsInDesignMode)
                return;

            IsGoodsLoading = true;

            try
            {
                // Reads the "goods" configuration section as a list and takes the first entry
                // whose Platform and IsYSGPack match the current app; a missing section or match
                // yields null.
                var goodsConfigItem = App.Configuration.GetSection("goods").Get<System.Collections.Generic.IList<GoodsCode>>()
                    ?.FirstOrDefault(t => t.Platform == App.Config.DataServicesPlatform && t.IsYSGPack == GeneralHelper.IsYSGPack);

                var goods = await AppManager.Current.Payment.GetGoodsByIdsAsync(new[] { goodsConfigItem?.Retain });
                var tmpGoods = goods?.FirstOrDefault();
                // The fetched goods has its OrgPrice overwritten with Originalprice before it is
                // selected.
                tmpGoods.OrgPrice = Originalprice;
                SelectGoods(tmpGoods);
            }
            catch
            {
            }
            finally
            {
                // Any exception is swallowed above, so the loading flag is cleared whether or not
                // goods were selected.
                IsGoodsLoading = false;
            }
        }

        private void Close(Window window)
        {
            GeneralHelper.ReportButtonClickEvent("挽留弹窗", "手动关闭");
            Dispose();
            if (window != null)
            {
                window.Close();
                _cancellation?.Cancel(true);
            }
        }

        private CancellationTokenSource _cancellation;
        private bool _disposed;

        public void Dispose()
        {
            // The _disposed flag makes repeated calls, such as the one from Close, do nothing
            // after the first.
            if (_disposed)
                return;

            _disposed = true;

            _dispatcherTimer.Tick -= DispatcherTimer_Tick;
            _dispatcherTimer.Stop();

            // 取消并释放Token源
            _cancellation?.Cancel();
            _cancellation?.Dispose();
            _cancellation = null;
        }
        private void ActivityRules()
        {
            var url = "https://policy.example/desktop/coupon_rules_windows.html";
            // Any culture other than zh-CN, compared case-insensitively through lowercasing, gets
            // the English page; ExplorerHelper opens the address.
            if (System.Globalization.CultureInfo.CurrentCulture.Name.ToLower() != "zh-cn")
                url = "https://policy.example/desktop/coupon_rules_windows_en.html";
            ExplorerHelper.Execute(url, null);
        }

        private void MembershipAgreement()
        {
            var url = "https://policy.example/desktop/subscription_instructions_windows.html";
            // Same culture rule as ActivityRules.
            if (System.Globalization.CultureInfo.CurrentCulture.Name.ToLower() != "zh-cn")
                url = "https://policy.example/desktop/subscription_instructions_windows_en.html";
            ExplorerHelper.Execute(url, null);
        }
    }
}
