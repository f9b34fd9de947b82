/*
 * Lists three fixed Microsoft Store products in a VIP purchase window and starts a Microsoft-type
 * payment for the chosen one. LoadGoodsAsync fills GoodsCollection in descending price order and
 * selects the first item, so the most expensive product starts selected. ProductChanged and
 * BuyGoods report tracking events for the current choice. BuyGoods signs the user in if needed,
 * then opens the payment window with an order carrying only the pay type and goods id.
 */
using GalaSoft.MvvmLight.CommandWpf;
using log4net;
using Netpower.AppBase;
using Netpower.Common.NetpowerDev;
using Netpower.Models.App;
using SuperDesktop.Helpers;
using SuperDesktop.UserControls;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace SuperDesktop.ViewModels
{
    public class MicrosoftVipViewModel : VipViewModelBase
    {
        public ICommand LoadedCommand { get; set; }

        public ICommand ProductChangedCommand { get; set; }


        /// <summary>
        /// Clears the config's MicrosoftPaying flag when the view unloads.
        /// </summary>
        public ICommand UnLoadedCommand { get; set; } = new RelayCommand(new Action(() =>
        {
            App.Config.MicrosoftPaying = false;
        }));
        public ICommand BuyVipCommand { get; set; }
        public ICommand BuyGoodsCommand { get; set; }

        public ICommand CloseCommand { get; set; }

        private bool _showLoading = true;

        public bool ShowLoading
        {
            get => _showLoading;
            set
            {
                _showLoading = value;
                OnPropertyChanged(nameof(ShowLoading));
            }
        }

        public MicrosoftVipViewModel()
        {
            LoadedCommand = new RelayCommand(Loaded);
            ProductChangedCommand = new RelayCommand(ProductChanged);
            CloseCommand = new RelayCommand<Window>(Close);

            // Reads SelectedGoods when executed rather than when constructed, so it buys whatever
            // is selected at click time.
            BuyVipCommand = new RelayCommand((() => BuyGoods(SelectedGoods)));
            BuyGoodsCommand = new RelayCommand<GoodsInfo>(BuyGoods);
        }


        private async void BuyGoods(GoodsInfo goods)
        {
            if (goods == null) return;
            // Goods without an id close the window instead of starting a payment.
            if (string.IsNullOrWhiteSpace(goods.Id))
            {
                CloseCurrentWindow();
                return;
            }

            if (!AppManager.Current.Account.IsLogin)
            {
                // Payment continues once the login call returns, whether or not the user ended up
                // signed in.
                await AppManager.Current.Account.LoginAsync();
            }
            // Two reports precede the payment: a click event with the goods id, then a
            // payment-start event whose price has no decimals, e.g. 30.4 becomes "30".
            GeneralHelper.ReportButtonClickEvent("微软Vip界面", "购买会员" + goods.Id);
            //埋点-支付开始
            SDTrackHelper.ReportPaymentState("微软支付开始", goods.Id, goods.VipType.ToString(),
                PayType.Microsoft.ToString(), goods.Price.ToString("F0"), null);

            await AppManager.Current.Payment.OpenPayWindowAsync(new OrderInfo()
            {
                PayType = PayType.Microsoft,
                GoodsId = goods.Id
            });

        }

        private void CloseCurrentWindow()
        {
            // Finds the first open window bound to this instance; if there is none, or no current
            // Application, nothing is closed.
            Window window = Application.Current?.Windows.OfType<Window>().FirstOrDefault(t => t.DataContext == this);
            window?.Close();
        }

        private void Close(Window window)
        {
            window?.Close();
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(MicrosoftVipViewModel));




        protected override async Task LoadGoodsAsync()
        {
            try
            {
                IsGoodsLoading = true;
                var products = await AppManager.Current.Payment.GetGoodsByIdsAsync(new[] { "9PG4FBM67KWM", "9MTWH1XNPHDL", "9NR1NGGN8CRR" });

                // If GoodsCollection is null, the adds are skipped and SelectGoods receives null.
                GoodsCollection?.Clear();
                foreach (var product in products.OrderByDescending(t => t.Price))
                {
                    GoodsCollection?.Add(product);
                }

                SelectGoods(GoodsCollection?.FirstOrDefault());
            }
            catch (Exception exception)
            {
                // Failures are logged at debug level and swallowed, leaving the collection as it
                // stood when the error occurred.
                Logger.Debug(exception.Message, "Debug");
                // 忽略
            }

            // Placed outside the try, so the loading flag is cleared after both success and
            // failure.
            IsGoodsLoading = false;
        }

        private void ProductChanged()
        {
            // Without a selection nothing is reported; otherwise both events carry OrgPrice rather
            // than Price.
            if (SelectedGoods == null) return;
            GeneralHelper.ReportButtonClickEvent("会员支付页面", $"选中价格{SelectedGoods.OrgPrice}");
            //埋点-选中服务
            SDTrackHelper.ReportPaymentSelect(SelectedGoods.Id,  SelectedGoods.OrgPrice.ToString("F0"),
                SelectedGoods.VipType.ToString(), PayType.Microsoft.ToString());
        }

        public override string WindowName => "微软Vip界面";
        private async void Loaded()
        {

        }

    }
}
