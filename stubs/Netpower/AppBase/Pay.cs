// Stands in for the maker's payment service (Netpower.AppBase.Pay, the goods window and the
// Microsoft store / QR code pay it registers): a plain stand-in. Goods lists come back empty, no
// QR code is made, no payment is taken and no purchase succeeds.
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Netpower.Models.App;
using Netpower.UI.Mvvm;

namespace Netpower.AppBase
{
    public class OrderInfo
    {
        public PayType PayType { get; set; }
        public string GoodsId { get; set; }
        public string Source { get; set; }
    }
}

namespace Netpower.AppBase.Pay
{
    public class WxQrcodePayConfig { public string AppId { get; set; } }
    public class AliQrcodePayConfig { public string AppId { get; set; } }
    public class PayTypeInfo { public PayType PayType { get; set; } }

    public class PaymentManager
    {
        private Func<Window, bool> goodsWindow;

        public void AutoQueryQrcodePayState() { }
        public void RegisterMicrosoftPay() { }
        public void RegisterWxQrcodePay(WxQrcodePayConfig config) { }
        public void RegisterAliQrcodePay(AliQrcodePayConfig config) { }

        /// <summary>No goods are served: the list is empty.</summary>
        public Task<GoodsInfo[]> GetGoodsByIdsAsync(params string[] ids) => Task.FromResult(Array.Empty<GoodsInfo>());

        /// <summary>No payment is taken: false.</summary>
        public Task<bool> OpenPayWindowAsync(OrderInfo order, Window owner = null) => Task.FromResult(false);

        /// <summary>Shows the view with its view model until it closes; nothing is bought, so false.</summary>
        public bool OpenCustomGoodsWindow<TView, TVm>(Window owner = null, object parameter = null)
            where TView : new() where TVm : GoodsWindowVm, new()
        {
            var vm = new TVm();
            // No FrameworkElement constraint: it would load WPF as soon as PaymentManager loads.
            var view = (FrameworkElement)(object)new TView();
            view.DataContext = vm;
            var window = view as Window ?? new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
            vm.Window = window;
            if (owner != null && owner != window) window.Owner = owner;
            window.Loaded += async (_, _) => await vm.LoadAsync();
            window.ShowDialog();
            return false;
        }

        public void RegisterGoodsWindow<TView, TVm>() where TView : new() where TVm : GoodsWindowVm, new()
            => goodsWindow = owner => OpenCustomGoodsWindow<TView, TVm>(owner);

        public bool OpenGoodsWindow(Window owner = null) => goodsWindow?.Invoke(owner) ?? false;
    }

    /// <summary>Base of the goods (VIP purchase) view models.</summary>
    public class GoodsWindowVm : UIVm
    {
        private GoodsInfo selectedGoods;
        private ImageSource qrcodeImage;
        private bool qrcodeError, isQrcodeLoading, isGoodsLoading;

        public virtual string WindowName => GetType().Name;
        public Window Window { get; set; }
        public string Source { get; set; }
        public ObservableCollection<GoodsInfo> GoodsCollection { get; } = new ObservableCollection<GoodsInfo>();
        public PayTypeInfo SelectedPayTypeInfo { get; set; }
        public GoodsInfo SelectedGoods { get => selectedGoods; set => SetValue(ref selectedGoods, value); }
        public ImageSource QrcodeImage { get => qrcodeImage; set => SetValue(ref qrcodeImage, value); }
        public bool QrcodeError { get => qrcodeError; set => SetValue(ref qrcodeError, value); }
        public bool IsQrcodeLoading { get => isQrcodeLoading; set => SetValue(ref isQrcodeLoading, value); }
        public bool IsGoodsLoading { get => isGoodsLoading; set => SetValue(ref isGoodsLoading, value); }

        internal Task LoadAsync() => LoadGoodsAsync();

        protected virtual Task LoadGoodsAsync() => Task.CompletedTask;

        /// <summary>Selects the goods and loads its pay QR code.</summary>
        public async void SelectGoods(GoodsInfo goods)
        {
            SelectedGoods = goods;
            await LoadQrcodeAsync();
        }

        /// <summary>No pay QR code is made: the image stays empty and the load fails.</summary>
        protected virtual Task LoadQrcodeAsync()
        {
            QrcodeImage = null;
            QrcodeError = SelectedGoods != null;
            IsQrcodeLoading = false;
            return Task.CompletedTask;
        }
    }
}
