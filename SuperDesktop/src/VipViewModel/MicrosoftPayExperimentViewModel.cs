/*
 * Drives a Microsoft Store VIP purchase window. LoadGoodsAsync fetches three fixed store products,
 * PopulateGoods lists them from most to least expensive, and AssignPlans maps them onto the
 * permanent, year and month slots and preselects the permanent one. Each buy command passes its
 * slot's goods and the calling Window to BuyGoods, which logs the user in if needed, reports
 * tracking and opens the store payment window. A static timer and CaculateTime turn the time left
 * until 23:59:59 today into digit strings for a countdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Netpower.AppBase;
using Netpower.AppBase.Payment;
using Netpower.AppBase.Qh360Stimulate;
using Netpower.Common.NetpowerDev;
using Netpower.Models.App;
using System.Windows;
using Netpower.AppBase.AdFramework;
using System.Diagnostics;
using HandyControl.Tools.Extension;
using Microsoft.Web.WebView2.Wpf;
using System.Windows.Threading;
using SuperDesktop.ViewModels.PartModels;
using System.Security.Policy;
using System.Windows.Shell;
using SuperDesktop.Helpers;
using SuperDesktop.Views;
using SuperDesktop.Models;
using SuperDesktop.Base;
using SuperDesktop.VipViews;
using Microsoft.Extensions.Configuration;
using QRCoder;

namespace SuperDesktop.VipViewModel
{
    public class MicrosoftPayExperimentViewModel : ViewModels.VipViewModelBase
    {
        /// <summary>
        /// These are the countdown values shown before CaculateTime first runs.
        /// </summary>
        private string _timeLimit = "23:59:59";
        private string _firstNum = "0";
        private string _secondNum = "0";
        private string _thirdNum = "0";
        private string _fourthNum = "0";

        private GoodsInfo permanentMember;

        private GoodsInfo yearMember;

        private GoodsInfo monthMember;

        public MicrosoftPayExperimentViewModel()
        {
            // Each command gets the Window from its binding parameter. The claim-offer command
            // buys the same permanent plan as BuyPermanentCommand.
            CloseCommand = new RelayCommand<Window>(Close);
            BuyPermanentCommand = new RelayCommand<Window>(window => BuyGoods(PermanentMember, window));
            BuyYearCommand = new RelayCommand<Window>(window => BuyGoods(YearMember, window));
            BuyMonthCommand = new RelayCommand<Window>(window => BuyGoods(MonthMember, window));
            ClaimOfferCommand = new RelayCommand<Window>(window => BuyGoods(PermanentMember, window));
        }

        public override string WindowName => "支付VIP界面";

        public GoodsInfo PermanentMember
        {
            get => permanentMember;
            private set => SetValue(ref permanentMember, value);
        }

        public GoodsInfo YearMember
        {
            get => yearMember;
            private set => SetValue(ref yearMember, value);
        }

        public GoodsInfo MonthMember
        {
            get => monthMember;
            private set => SetValue(ref monthMember, value);
        }

        public ICommand CloseCommand { get; }
        public ICommand BuyPermanentCommand { get; }
        public ICommand BuyYearCommand { get; }
        public ICommand BuyMonthCommand { get; }
        public ICommand ClaimOfferCommand { get; }

        protected override async Task LoadGoodsAsync()
        {
            try
            {
                IsGoodsLoading = true;
             
                // The three store product ids are fixed here, not read from configuration.
                GoodsInfo[] products = await AppManager.Current.Payment.GetGoodsByIdsAsync(new[]
                {
                    "9PG4FBM67KWM", "9MTWH1XNPHDL", "9NR1NGGN8CRR"
                });
                PopulateGoods(products);
            }
            catch (Exception ex)
            {
                // Failures are only logged, and execution goes on, so the loading flag below is
                // still cleared.
                NetpowerDev.Logger.Debug(ex.Message, "Debug");
            }

            IsGoodsLoading = false;
        }

        private void PopulateGoods(IEnumerable<GoodsInfo> goods)
        {
            // Clearing before the refill keeps repeated loads from duplicating entries.
            GoodsCollection.Clear();
            foreach (GoodsInfo item in goods.OrderByDescending(item => item.Price))
            {
                GoodsCollection.Add(item);
            }

            AssignPlans(GoodsCollection);
        }

        private void AssignPlans(IEnumerable<GoodsInfo> goods)
        {
            // Sorting again makes the position-based fallbacks below independent of the incoming
            // order.
            GoodsInfo[] orderedGoods = goods.OrderByDescending(item => item.Price).ToArray();

            // Each slot prefers goods tagged with its VipType and otherwise falls back by price
            // rank. For example, untagged prices 199, 99 and 29 give permanent 199, year 99 and
            // month 29. With fewer products and no matching tag, the later slots stay null.
            PermanentMember = orderedGoods.FirstOrDefault(item => item.VipType == VipType.终身VIP) ?? orderedGoods.FirstOrDefault();
            YearMember = orderedGoods.FirstOrDefault(item => item.VipType == VipType.周年VIP) ?? orderedGoods.Skip(1).FirstOrDefault();
            MonthMember = orderedGoods.FirstOrDefault(item => item.VipType == VipType.月度) ?? orderedGoods.Skip(2).FirstOrDefault();
            SelectedGoods = PermanentMember;
        }

        /// <summary>
        /// Prefers the Window passed as the command parameter and falls back to the base Window.
        /// </summary>
        private void Close(Window window)
        {
            (window ?? Window)?.Close();
        }

        private async void BuyGoods(GoodsInfo goods, Window owner)
        {
            // Returns without action for null goods or goods with a blank id, which covers slots
            // that AssignPlans left null.
            if (string.IsNullOrWhiteSpace(goods?.Id)) return;
            if (!AppManager.Current.Account.IsLogin)
            {
                // Asks for login first when no account is signed in, and the purchase flow goes on
                // after this call returns.
                await AppManager.Current.Account.LoginAsync(null);
            }

            // The price is reported with F0 formatting, so 29.9 is sent as "30".
            SDTrackHelper.ReportPaymentState("新微软支付开始", goods.Id, goods.VipType.ToString(), PayType.WinStore.ToString(), goods.Price.ToString("F0"));
            // Marks the bought goods as selected before the payment window opens.
            SelectedGoods = goods;
            await AppManager.Current.Payment.OpenPayWindowAsync(new OrderInfo
            {
                PayType = PayType.WinStore,
                GoodsId = goods.Id,
                Source = Source
            }, owner ?? Window);
        }

        #region 倒计时

        /// <summary>
        /// Because the timer is static, every instance shares it. The 41 ms interval gives about 24
        /// ticks per second, often enough to update the millisecond digits smoothly.
        /// </summary>
        private static readonly DispatcherTimer _dispatcherTimer = new(DispatcherPriority.Render)
        {
            Interval = TimeSpan.FromMilliseconds(41),
        };

        public string TimeLimit
        {
            get
            {
                return _timeLimit;
            }
            set
            {
                SetValue(ref _timeLimit, value);
            }
        }
        public string FirstNum
        {
            get
            {
                return _firstNum;
            }
            set
            {
                SetValue(ref _firstNum, value);
            }
        }
        public string SecondNum
        {
            get
            {
                return _secondNum;
            }
            set
            {
                SetValue(ref _secondNum, value);
            }
        }
        public string ThirdNum
        {
            get
            {
                return _thirdNum;
            }
            set
            {
                SetValue(ref _thirdNum, value);
            }
        }
        public string FourthNum
        {
            get
            {
                return _fourthNum;
            }
            set
            {
                SetValue(ref _fourthNum, value);
            }
        }

        private void DispatcherTimer_Tick(object? sender, EventArgs e)
        {
            CaculateTime();
        }

        /// <summary>
        /// Measures the span from now to 23:59:59 today. For example, at 14:30:15.250 the span is
        /// 9:29:43.750, which gives "09", "29", "43", "750" and a TimeLimit of "09:29:43".
        /// </summary>
        private void CaculateTime()
        {
            // 当前时间
            DateTime curDateTime = DateTime.Now;

            DateTime endTime = DateTime.Today.AddHours(23).AddMinutes(59).AddSeconds(59);

            TimeSpan timeSpan = endTime - curDateTime;
            var days = timeSpan.Days;
            var hours = timeSpan.Hours;
            var minutes = timeSpan.Minutes;
            var seconds = timeSpan.Seconds;
            var milliseconds = timeSpan.Milliseconds;
            // Under two days, whole days are folded into the hour count, so FirstNum shows total
            // hours and FourthNum shows milliseconds.
            if (days < 2)
            {
                hours += days * 24;
                FirstNum = string.Format("{0:D2}", hours);
                SecondNum = string.Format("{0:D2}", minutes);
                ThirdNum = string.Format("{0:D2}", seconds);
                FourthNum = string.Format("{0:D3}", milliseconds);
                TimeLimit = FirstNum + ":" + SecondNum + ":" + ThirdNum;
            }
            else
            {
                // From two days up, the four digit groups move to days, hours, minutes and
                // seconds, and TimeLimit leaves out the seconds.
                FirstNum = string.Format("{0:D2}", days);
                SecondNum = string.Format("{0:D2}", hours);
                ThirdNum = string.Format("{0:D2}", minutes);
                FourthNum = string.Format("{0:D2}", seconds);
                TimeLimit = FirstNum + ":" + SecondNum + ":" + ThirdNum;
            }
        }
        #endregion
    }
}
