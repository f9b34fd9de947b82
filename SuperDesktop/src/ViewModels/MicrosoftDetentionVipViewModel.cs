/*
 * Drives a VIP purchase prompt that loads goods for one fixed id string, orders them by price and
 * preselects one. It also offers commands to close the prompt or to buy. Buying first logs the
 * user in when needed, then opens the payment window for the selected goods with mobile
 * withholding as the pay type and the prompt window as its owner.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;

namespace SuperDesktop.ViewModels
{
    public class MicrosoftDetentionVipViewModel : VipViewModelBase
    {
        /// <summary>
        /// 购买权益命令。
        /// </summary>
        public ICommand BuyPrivilegesCommand { get; set; }


        /// <summary>
        /// 关闭窗口命令。
        /// </summary>
        public ICommand CloseCommand { get; set; }

        /// <summary>
        /// 无参数构造函数。
        /// </summary>
        public MicrosoftDetentionVipViewModel()
        {
            CloseCommand = new RelayCommand<System.Windows.Window>(CloseWindow, false);

            BuyPrivilegesCommand = new RelayCommand<System.Windows.Window>(BuyPrivilegesMethod, false);
        }

        public async void BuyPrivilegesMethod(System.Windows.Window window)
        {
            if (!Netpower.AppBase.AppManager.Current.Account.IsLogin)
            {
                await Netpower.AppBase.AppManager.Current.Account.LoginAsync();
            }

            // This line runs after the login attempt whether or not that attempt succeeded.
            // SelectedGoods comes from the base class and is set through SelectGoods in
            // LoadGoodsAsync.
            await Netpower.AppBase.AppManager.Current.Payment.OpenPayWindowAsync(new Netpower.AppBase.OrderInfo() { PayType = Netpower.Models.App.PayType.WxMobileWithholding, GoodsId = this.SelectedGoods.Id }, window);
        }

        /// <summary>
        /// 关闭提示框。
        /// </summary>
        /// <param name="window"></param>
        private void CloseWindow(System.Windows.Window window)
        {
            window?.Close();
        }

        /// <summary>
        /// 重写载入商品数据。
        /// </summary>
        /// <returns></returns>
        protected override async Task LoadGoodsAsync()
        {
            try
            {
                IsGoodsLoading = true;

                var products = await Netpower.AppBase.AppManager.Current.Payment.GetGoodsByIdsAsync("9NLQHSWTLQ48");

                //清空。
                this.GoodsCollection?.Clear();

                //添加。
                foreach (var item in products.OrderByDescending(t => t.Price))
                {
                    this.GoodsCollection?.Add(item);
                }

                SelectGoods(this.GoodsCollection?.FirstOrDefault());
            }
            catch (Exception ex)
            {
                // Failures are only logged, which leaves whatever the collection held at that
                // point. IsGoodsLoading is reset below on both paths.
                Netpower.Common.NetpowerDev.Logger.Debug(ex.Message, "Debug");
            }

            IsGoodsLoading = false;
        }
    }
}
