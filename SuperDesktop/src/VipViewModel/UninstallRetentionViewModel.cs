/*
 * Runs an uninstall-retention offer window. The constructor starts a 41 ms timer that rewrites
 * four countdown digit strings toward 23:59:59 today, and LoadGoodsAsync stops that timer when the
 * window closes. LoadGoodsAsync fetches goods by the platform-specific id from GetItemPriceById,
 * reshapes the first result in ChangeGoodsInfo and selects it through the base GoodsWindowVm. Exit
 * sets App.GiveupUninstall before closing, while Uninstall only closes. LoadQrcodeAsync adds
 * payment-state reporting after the base QR code load.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.CommandWpf;
using Netpower.AppBase;
using Netpower.AppBase.Pay;
using Netpower.Models.App;
using SuperDesktop.Helpers;

namespace SuperDesktop.VipViewModel
{
    public class UninstallRetentionViewModel : GoodsWindowVm
    {
        /// <summary>
        /// Coupon and CouponStacking are added to Price to form OrgPrice. Both start at 0, so
        /// OrgPrice equals Price unless they are set before goods load.
        /// </summary>
        private int _coupon = 0;

        private decimal _couponStacking = 0;

        public System.Windows.Input.ICommand ExitCommand { get; set; }

        public System.Windows.Input.ICommand UninstallCommand { get; set; }


        /// <summary>
        /// About 24 ticks per second (1000 / 41), so the millisecond digits change visibly; the
        /// timer starts in the constructor.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer _dispatcherTimer =
            new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Render)
            {
                Interval = TimeSpan.FromMilliseconds(41)
            };

        public UninstallRetentionViewModel()
        {
            ExitCommand = new SuperDesktop.Mvvm.RelayCommand(Exit);
            UninstallCommand = new SuperDesktop.Mvvm.RelayCommand(Uninstall);
            _dispatcherTimer.Tick += DispatcherTimer_Tick;
            _dispatcherTimer.Start();
        }
        /// <summary>
        /// Closes without setting App.GiveupUninstall.
        /// </summary>
        private void Uninstall()
        {
            Window?.Close();
        }

        private void Exit()
        {
            // Set before Close, so it is already true while the window's Closed handlers run.
            App.GiveupUninstall = true;
            
            Window?.Close();
        }



        /// <summary>
        /// 加载商品
        /// </summary>
        protected override async Task LoadGoodsAsync()
        {
            // Design mode returns before anything else, including the timer cleanup hook.
            if (IsInDesignMode)
                return;
            // Stopping the timer and detaching the handler on Closed ends the 41 ms updates with
            // the window. This hook is attached only when Window is already set at load time.
            if (Window != null)
                Window.Closed += (_, _) =>
                {
                    _dispatcherTimer.Stop();
                    _dispatcherTimer.Tick -= DispatcherTimer_Tick;
                };
            IsGoodsLoading = true;
            try
            {
                // 请求获取指定的商品
                // 根据PublishPlatform 传入渠道商品Id
                var goods =
                    await AppManager.Current.Payment.GetGoodsByIdsAsync(GetItemPriceById());
                // Only the first returned goods item is used.
                var tmpGoods = goods?.FirstOrDefault();
                // A null item (no goods returned) throws inside ChangeGoodsInfo. The empty catch
                // swallows it, nothing is selected, and finally still resets IsGoodsLoading.
                tmpGoods=ChangeGoodsInfo(tmpGoods);

                // 默认选中商品
                SelectGoods(tmpGoods);
            }
            catch
            {
            }
            finally
            {
                IsGoodsLoading = false;
            }
        }

        /// <summary>
        /// Mutates and returns the same object, and only Monthly and SevenDay goods are changed.
        /// Desc1 is the per-day price rounded to two decimals: Price 15 monthly gives 15 / 30 =
        /// 0.50, and Price 9.9 seven-day gives 1.414… = 1.41. With Price 9.9, Coupon 5 and
        /// CouponStacking 0.5, OrgPrice is 15.4.
        /// </summary>
        protected GoodsInfo ChangeGoodsInfo(GoodsInfo goodsArray)
        {

            switch (goodsArray.VipType)
            {
                case VipType.Monthly:
                    goodsArray.OrgPrice = goodsArray.Price + Coupon + CouponStacking;
                    goodsArray.Name = "月度VIP";
                    goodsArray.Desc1 = $"低至￥{Math.Round(goodsArray.Price / 30, 2)}/天";
                    break;
                
                case VipType.SevenDay:
                    goodsArray.OrgPrice = goodsArray.Price + Coupon + CouponStacking;
                    goodsArray.Name = "7天VIP";
                    goodsArray.Desc1 = $"低至￥{Math.Round((goodsArray.Price) / 7, 2)}/天";
                    break;
            }
            
            return goodsArray;
            
        }
        
        /// <summary>
        /// Maps the publish platform to a one-element goods id array. KR and KR2 pass an empty id,
        /// Net360 and Net360Engine share "03047", and unlisted platforms use "03048".
        /// </summary>
        private string[] GetItemPriceById()
        {
            var ItemId = new[] { "03048" };
            switch (AppManager.Current.AppInfo.Platform)
            {
                case PublishPlatform.ZB:
                    ItemId = new[] { "03048" };
                    break;
                case PublishPlatform.KR:
                    ItemId = new[] { "" };//铂钻会员
                    break;
                case PublishPlatform.ZBXC:
                    ItemId = new[] { "02363" };
                    break;
                case PublishPlatform.ZBHYHW:
                    ItemId = new[] { "03044" };
                    break;
                case PublishPlatform.ZBXCHW:
                    ItemId = new[] { "03042" };
                    break;
                case PublishPlatform.TG:
                    ItemId = new[] { "03043" };
                    break;
                case PublishPlatform.BJ:
                    ItemId = new[] { "03040" };
                    break;
                case PublishPlatform.ZBHY2:
                    ItemId = new[] { "03045" };
                    break;
                case PublishPlatform.ZBHY3:
                    ItemId = new[] { "03046" };
                    break;
                case PublishPlatform.Net360:
                    ItemId = new[] { "03047" };
                    break;
                case PublishPlatform.Net360Engine:
                    ItemId = new[] { "03047" };
                    break;
                case PublishPlatform.KR2:
                    ItemId = new[] { "" };//铂钻会员
                    break;
                case PublishPlatform.LZXS:
                    ItemId = new[] { "03041" };
                    break;
                default:
                    ItemId = new[] { "03048" };
                    break;
            }
            return ItemId;
        }

        public int Coupon
        {
            get => _coupon;
            set => SetValue(ref _coupon, value);
        }

        public decimal CouponStacking
        {
            get => _couponStacking;
            set => SetValue(ref _couponStacking, value);
        }

        /// <summary>
        /// 加载二维码
        /// </summary>
        protected override async Task LoadQrcodeAsync()
        {
            // The base load runs first, so QrcodeError and QrcodeImage reflect its outcome; the
            // Debug platform skips reporting. Success means no error and a non-null image. The
            // price is sent with no decimals ("F0"), and the error code only on failure.
            await base.LoadQrcodeAsync();
            if (AppManager.Current.AppInfo?.Platform != PublishPlatform.Debug)
            {
                var isSucceed = !QrcodeError && QrcodeImage != null;
                var goods = SelectedGoods;
                SDTrackHelper.ReportPaymentState(isSucceed ? "二维码加载成功" : "二维码加载失败", goods?.Id, goods?.VipType.ToString(), SelectedPayTypeInfo?.PayType.ToString(), goods?.Price.ToString("F0"), isSucceed ? null : "qrcode_load_failed");
            }
        }
        
        
        public string FirstNum
        {
            get => _firstNum;
            set => SetValue(ref _firstNum, value);
        }

        public string SecondNum
        {
            get => _secondNum;
            set => SetValue(ref _secondNum, value);
        }

        public string ThirdNum
        {
            get => _thirdNum;
            set => SetValue(ref _thirdNum, value);
        }

        public string FourthNum
        {
            get => _fourthNum;
            set => SetValue(ref _fourthNum, value);
        }

        /// <summary>
        /// Each shows "0" until the first timer tick fills it.
        /// </summary>
        private string _firstNum = "0";
        private string _secondNum = "0";
        private string _thirdNum = "0";
        private string _fourthNum = "0";
        
        private void DispatcherTimer_Tick(object sender, EventArgs e) => CaculateTime();
        
        //计算倒计时
        private void CaculateTime()
        {
            // Counts down to 23:59:59 today. Under two days, the hours absorb the days and the
            // fourth slot shows milliseconds: at 20:30:15.250 the difference is 3:29:43.750,
            // giving "03", "29", "43" and "750". Otherwise the slots show days, hours, minutes and
            // seconds.
            var setdate = DateTime.Today.Add(new TimeSpan(23, 59, 59));
            var nowdate = DateTime.Now;
            var difference = setdate-nowdate;

            int differDay = difference.Days;
            int differHour = difference.Hours;
            int differMinutes = difference.Minutes;
            int differSencond = difference.Seconds;
            int differMillSecond = difference.Milliseconds;

            if (differDay < 2)
            {
                differHour += differDay * 24;

                FirstNum = string.Format("{0:D2}", differHour);
                SecondNum = string.Format("{0:D2}", differMinutes);
                ThirdNum = string.Format("{0:D2}", differSencond);
                FourthNum = string.Format("{0:D3}", differMillSecond);
            }
            else
            {
                FirstNum = string.Format("{0:D2}", differDay);
                SecondNum = string.Format("{0:D2}", differHour);
                ThirdNum = string.Format("{0:D2}", differMinutes);
                FourthNum = string.Format("{0:D2}", differSencond);
            }
        }
        
        
        
    }
}
