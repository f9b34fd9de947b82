/*
 * Drives a membership purchase window. The constructor wires the commands, then starts a
 * background task that reads the stored coupon flag and fills the sample member and question
 * lists. LoadGoodsAsync reads product ids from the "goods" configuration section, fetches and
 * prices the products, sorts them and selects the first one. CouponReceived feeds that pricing
 * step, so claiming the coupon sets the flag and then reloads the products. After the first
 * successful load, RandomCouponsHelper may show a coupon popup once per view model. Closing the
 * window can open a follow-up retention view for users who are not VIPs.
 */
using FakeUser;
using GalaSoft.MvvmLight.CommandWpf;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using Microsoft.Extensions.Configuration;
using Netpower.AppBase;
using Netpower.AppBase.Pay;
using Netpower.Models.App;
using Netpower.UI.Mvvm;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.VipViews;
using SuperDesktop.ViewModels;
using SuperDesktop.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace SuperDesktop.VipViewModel
{
    /// <summary>
    /// 默认会员购买窗口第A套
    /// </summary>
    public partial class DefaultVipViewModel : VipViewModelBase
    {
        private bool _couponReceived = false;

        /// <summary>
        /// 是否已处理随机优惠券弹窗
        /// </summary>
        private bool _randomCouponsChecked = false;

        public override string WindowName => "Vip界面";
        public ICommand CloseCommand { get; set; }
        public ICommand ReceiveCouponCommand { get; set; }
        public ICommand GoodsSelectionChangedCommand { get; set; }
        public ICommand ShowContactViewCommand { get; set; }
        public RelayCommand CustomerServiceCommand { get; set; }
        public RelayCommand ActivityRulesCommand { get; set; }
        public RelayCommand MembershipAgreementCommand { get; set; }
        public ICommand GetTaskVipCommand { get; set; }
        /// <summary>
        /// Unique per instance, so the coupon popup started from LoadGoodsAsync targets this
        /// window's dialog host and not another open purchase window.
        /// </summary>
        public string DialogToken { get; } = "DefaultVip_" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// 是否处于随机优惠券实验组（进入 VIP 页面展示高额优惠券）
        /// </summary>
        public bool IsRandomCouponsExperiment { get; }

        /// <summary>
        /// 优惠券立减金额（顶部优惠文字 / 优惠券弹窗展示）
        /// </summary>
        public string CouponDiscountAmount => IsRandomCouponsExperiment ? "30" : "10";

        /// <summary>
        /// 优惠券描述文字。
        /// </summary>
        public string CouponDiscountText => IsRandomCouponsExperiment
            ? "新人优惠立减30元"
            : "永久会员限时立减10元";

        /// <summary>
        /// 优惠券是否已被领取
        /// </summary>
        public bool CouponReceived
        {
            get => _couponReceived;
            // Raises change notification on every set, even when the value is unchanged; the
            // constructor sets it from a worker thread.
            set { _couponReceived = value; OnPropertyChanged(nameof(CouponReceived)); }
        }

        private decimal _couponPrice;

        /// <summary>
        /// Amount saved on the selected product, OrgPrice minus Price; for example, 199 and 169
        /// give 30.
        /// </summary>
        public decimal CouponPrice
        {
            get => _couponPrice;
            set { _couponPrice = value; OnPropertyChanged(nameof(CouponPrice)); }
        }

        private TimeSpan _countDownTime;

        public TimeSpan CountDownTime
        {
            get => _countDownTime;
            set { _countDownTime = value; OnPropertyChanged(nameof(CountDownTime)); }
        }

        private bool _isShowWxServer;

        public bool IsShowWxServer
        {
            get
            {
                return _isShowWxServer;
            }

            set
            {
                SetValue(ref _isShowWxServer, value);
            }
        }

        public ObservableCollection<FakeVipUser> FakeVipUsers { get; } = new ObservableCollection<FakeVipUser>();

        public ObservableCollection<FakeAskInfo> FakeAskInfos { get; } = new ObservableCollection<FakeAskInfo>();

        public DefaultVipViewModel()
        {
            CustomerServiceCommand = new RelayCommand(CustomerService);
            CloseCommand = new GalaSoft.MvvmLight.Command.RelayCommand<Window>(Close);
            ReceiveCouponCommand = new RelayCommand(ReceiveCoupon);
            ActivityRulesCommand = new RelayCommand(ActivityRules);
            MembershipAgreementCommand = new RelayCommand(MembershipAgreement);
            GoodsSelectionChangedCommand = new GalaSoft.MvvmLight.Command.RelayCommand<GoodsInfo>(GoodsSelectionChanged);
            ShowContactViewCommand = new RelayCommand(ShowContactView);
            GetTaskVipCommand = new RelayCommand(GetTaskVip);

            // Registers each collection with WPF binding, using this instance as the lock object,
            // because CreateFakeUsers fills them from a worker thread.
            BindingOperations.EnableCollectionSynchronization(FakeVipUsers, this);
            BindingOperations.EnableCollectionSynchronization(FakeAskInfos, this);

            // Read once and fixed for the life of the view model; it decides whether ReceiveCoupon
            // does anything.
            IsRandomCouponsExperiment = RandomCouponsHelper.IsCurrentExperimentGroup;

            // Runs off the UI thread so generating the sample users does not hold up window
            // creation; products are not loaded here.
            Task.Run(async () =>
            {
                CouponReceived = App.Config.CouponUsed20260615;
                CreateFakeUsers();
            });
        }

        private void ShowContactView()
        {
            // Uses the fixed token DefaultVip; the result task is not awaited, so the click is
            // reported right away.
            Dialog.Show<ContactView>("DefaultVip").Initialize<ContactViewModel>(s => { }).GetResultAsync<bool>();
            GeneralHelper.ReportButtonClickEvent("VIP页面", "联系客服");
        }

        private void GetTaskVip()
        {
            GeneralHelper.ReportQhTaskStimulateEvent("DefaultVipView", "打开任务页面");

            // The owner is set before Show so the task window belongs to the home window and not
            // to this window, which is closed next.
            var view = new TaskVipView
            {
                Owner = (Window)Program.CurrentApp.homeView
            };

            // Window may be null, in which case only the new view is shown.
            Window?.Close();

            view.Show();
        }

        private void GoodsSelectionChanged(GoodsInfo goods)
        {
            // A null selection leaves CouponPrice and the tracking report untouched.
            if (goods == null) return;
            // 选中商品后重算优惠券金额（立减金额）
            CouponPrice = goods.OrgPrice - goods.Price;

            // The original price is sent with no decimals by F0; for example, 199.40 becomes
            // "199".
            SDTrackHelper.ReportPaymentSelect(goods.Id, goods.OrgPrice.ToString("F0"), goods.VipType.ToString(), AppManager.Current.AppInfo?.Platform.ToString());
        }

        protected async void ReceiveCoupon()
        {
            // 随机优惠券实验组无需点击领取
            if (IsRandomCouponsExperiment) return;
            // Set before reloading because LoadGoodsAsync passes CouponReceived to ModifyGoods;
            // the stored flag is written only after the reload returns.
            CouponReceived = true;
            await LoadGoodsAsync();
            App.Config.CouponUsed20260615 = true;
        }

        private void CreateFakeUsers()
        {
            lock (this) FakeVipUsers.Clear();
            lock (this) FakeAskInfos.Clear();

            List<FakeUserInfo> fakeUsers = new List<FakeUserInfo>();
            var userCount = 16;

            // Collects users with distinct IDs: 16 for the member list plus two per question, so
            // with 3 questions the loop stops at 22 users.
            while (fakeUsers.Count < userCount + FakeAskInfo.Questions.Count * 2)
            {
                var user = UserCreator.GetNewUserInfo();
                if (!fakeUsers.Any(x => x.ID == user.ID)) fakeUsers.Add(user);
            }

            for (int i = 0; i < userCount; i++)
            {
                var user = new FakeVipUser
                {
                    Name = fakeUsers[i].Name,
                    Avatar = fakeUsers[i].Avatar,
                };
                lock (this) FakeVipUsers.Add(user);
            }

            var askInfos = FakeAskInfo.Questions.ToArray();
            // Takes users in pairs, asker then answerer; with 22 users, i takes the values 16, 18
            // and 20, which map to question indexes 0, 1 and 2. The bound Count - 1 keeps i + 1 in
            // range.
            for (int i = userCount; i < fakeUsers.Count - 1; i += 2)
            {
                var info = askInfos[(i - userCount) / 2];
                var fakeAskInfo = new FakeAskInfo
                {
                    AskAvatar = fakeUsers[i].Avatar,
                    AnswerAvatar = fakeUsers[i + 1].Avatar,
                    Ask = info.Key,
                    Answer = info.Value,
                };

                lock (this) FakeAskInfos.Add(fakeAskInfo);
            }
        }

        private void Close(Window window)
        {
            // Cancels any pending operation tied to _cancelTokenSource before the window goes
            // away.
            _cancelTokenSource?.Cancel(true);
            window.Close();

            // Logged-in VIP users get no follow-up view; everyone else may see the retention view
            // below.
            if (AppManager.Current.Account.IsLogin && AppManager.Current.Account.User.IsVip)
            {
            }
            else
            {
                // 关闭前，判断其它激活中的VIP定价页面，如果有则不再弹出另一个
                var hasOtherVipView = Application.Current.Windows.OfType<Window>().Any(x =>
                        x != window &&
                        x.IsVisible &&
                        (x is DefaultVipView || x is NewVipWindow)
                    );

                // Only visible DefaultVipView or NewVipWindow instances other than the closing
                // window count; if one exists, no retention view opens.
                if (hasOtherVipView)
                {
                    return;
                }

                VIPManagHelper.OpenStayViewVIP();
            }
        }

        private void CustomerService()
        {
            IsShowWxServer = true;
        }

        private void ActivityRules()
        {
            var url = "https://policy.example/privacy_policy/coupon_rules_windows.html";
            // Falls back to the English page whenever the UI is not Chinese; MembershipAgreement
            // makes the same choice.
            if (!App.IsChineseUi) url = "https://policy.example/privacy_policy/coupon_rules_windows_en.html";
            ExplorerHelper.Execute(url);
        }

        private void MembershipAgreement()
        {
            var url = "https://policy.example/privacy_policy/subscription_instructions_windows.html";
            if (!App.IsChineseUi) url = "https://policy.example/privacy_policy/subscription_instructions_windows_en.html";
            ExplorerHelper.Execute(url);
        }

        private CancellationTokenSource _cancelTokenSource = null;

        protected async override Task LoadGoodsAsync()
        {
            // Skipped in the designer so no configuration or payment calls run there.
            if (Netpower.UI.Mvvm.UIVm.IsInDesignMode) return;

            IsGoodsLoading = true;
            GoodsCode? goodsCode = null;
            // True only when every step in the try block succeeds, whereas the field
            // _randomCouponsChecked records that the popup step has already run once.
            bool randomCouponsChecked = false;
            try
            {
                // Picks the first entry whose Platform and IsYSGPack both match the running app;
                // if none matches, goodsCode stays null and a null id array is passed on.
                goodsCode = App.Configuration.GetSection("goods").Get<IList<GoodsCode>>()?.FirstOrDefault(t => t.Platform == AppManager.Current.AppInfo.Platform && t.IsYSGPack == GeneralHelper.IsYSGPack);

                var allGoods = await AppManager.Current.Payment.GetGoodsByIdsAsync(goodsCode?.CustomIds.ToArray());
                // Receives the coupon flag and the fixed amount 10; how prices change is decided
                // inside ModifyGoods.
                await ModifyGoods(allGoods, CouponReceived, 10m);

                GoodsCollection?.Clear();
                // Sorted by Price, highest first, so the most expensive product is listed and
                // selected by default.
                foreach (var goods in allGoods.OrderByDescending(p => p.Price))
                {
                    GoodsCollection?.Add(goods);
                }

                // Originalprice comes from the AllYearVIP product; if there is none, this line
                // throws and the catch below handles it.
                Originalprice = allGoods.Where(p => p.VipType == VipType.AllYearVIP).FirstOrDefault()!.OrgPrice;

                SelectGoods(GoodsCollection?.FirstOrDefault());
                // Same saving formula as GoodsSelectionChanged, applied to the default selection.
                if (SelectedGoods != null) CouponPrice = SelectedGoods.OrgPrice - SelectedGoods.Price;
                randomCouponsChecked = true;
            }
            catch (Exception ex)
            {
                // Any failure above is logged here and leaves randomCouponsChecked false, so the
                // popup step is skipped.
                DebugEx.PrintCallStack(ex);
            }
            finally
            {
                // Reset even on failure, so the loading indicator is cleared either way.
                IsGoodsLoading = false;
            }

            // 商品加载完成后，尝试展示随机优惠券弹窗并应用优惠价
            if (randomCouponsChecked && !_randomCouponsChecked)
            {
                // 标记本次 VIP 页面实验窗口已处理，避免刷新时重复弹窗
                _randomCouponsChecked = true;
                // Receives this window's DialogToken and goods, along with SelectGoods,
                // LoadQrcodeAsync and a callback that recomputes CouponPrice from whichever
                // product it passes back.
                await RandomCouponsHelper.TryShowAsync(
                    DialogToken,
                    GoodsCollection,
                    goodsCode,
                    SelectGoods,
                    LoadQrcodeAsync,
                    goods =>
                    {
                        if (goods != null) CouponPrice = goods.OrgPrice - goods.Price;
                    });
            }
        }
    }
}
