using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Netpower.AppBase;
using Netpower.AppBase.Payment;
using Netpower.AppBase.Qh360Stimulate;
using Netpower.Common.NetpowerDev;
using Netpower.Models.App;
using System.Windows;
using System.Windows.Data;
using Netpower.AppBase.AdFramework;
using Netpower.Analysis;
using System.Security.Cryptography;
using System.Threading;
using HandyControl.Tools.Extension;
using Microsoft.Web.WebView2.Wpf;
using NPService;
using NPService.Models;
using System.Windows.Threading;
using SuperDesktop.ViewModels;
using SuperDesktop.ViewModels.PartModels;
using System.Security.Policy;
using System.Windows.Shell;
using SuperDesktop.Helpers;
using System.Security.Cryptography.X509Certificates;
using SuperDesktop.Views;
using SuperDesktop.Models;
using Netpower.AppBase.Pay;
using SuperDesktop.VipViews;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using SuperDesktop.Base;
using SuperDesktop.EventBus;
using SuperDesktop.Plugins.FeedBack.Views;
using Microsoft.Extensions.Configuration;


namespace SuperDesktop.VipViewModel
{
    public partial class DefaultVipViewModel : ViewModels.VipViewModelBase
    {
        public override string WindowName => "Vip界面";
        public ObservableCollection<FakeVipUser> FakeVipUsers { get; } = [];
        public ObservableCollection<FakeAskInfo> FakeAskInfos { get; } = [];
        /// <summary>
        /// Unique per instance, so dialogs target this window's host.
        /// </summary>
        public string DialogToken { get; } = "DefaultVip_" + Guid.NewGuid().ToString("N");

        private CancellationTokenSource _cancelTokenSource = null;

        public ICommand CloseCommand { get; set; }

        public ICommand ReceiveCouponCommand { get; set; }
        public ICommand GoodsSelectionChangedCommand { get; set; }
        public ICommand ShowContactViewCommand { get; set; }

        public ICommand GetTaskVipCommand { get; set; }

        public RelayCommand CustomerServiceCommand { get; set; }
        public RelayCommand ActivityRulesCommand { get; set; }

        public RelayCommand MembershipAgreementCommand { get; set; }

        /// <summary>
        /// 是否是随机立减券实验组，该工程不建议修改
        /// </summary>
        public bool IsRandomCouponsExperiment { get; }

        /// <summary>
        /// 立减的金额
        /// </summary>
        public string CouponDiscountAmount => IsRandomCouponsExperiment ? "30" : "10";
        
        /// <summary>
        /// 文本提示
        /// </summary>
        public string CouponDiscountText => IsRandomCouponsExperiment ? "新人优惠立减30元" : "永久会员限时立减10元";

        private bool _couponReceived = false;
        public bool CouponReceived
        {
            get => _couponReceived;
            set
            {
                _couponReceived = value;
                OnPropertyChanged(nameof(CouponReceived));
            }
        }

        private bool _randomCouponsChecked = false;

        private decimal _couponPrice;

        public decimal CouponPrice
        {
            get => _couponPrice;
            set
            {
                _couponPrice = value;
                OnPropertyChanged(nameof(CouponPrice));
            }
        }

        private System.TimeSpan _countDownTime;
        public System.TimeSpan CountDownTime
        {
            get => _countDownTime;
            set
            {
                _countDownTime = value;
                OnPropertyChanged(nameof(CountDownTime));
            }
        }

        private bool _isShowWxServer = false;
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
            // Lets the background task in the constructor fill these collections off the UI
            // thread. Locks on this.
            BindingOperations.EnableCollectionSynchronization(FakeVipUsers, this);
            BindingOperations.EnableCollectionSynchronization(FakeAskInfos, this);
            IsRandomCouponsExperiment = RandomCouponsHelper.IsCurrentExperimentGroup;

            // Runs in the background. CouponReceived is set from a pool thread.
            Task.Run(async () =>
            {
                CouponReceived = App.Config.CouponUsed20260615;
                CreateFakeUsers();
            });
        }

        private void ShowContactView()
        {
            HandyControl.Controls.Dialog.Show<ContactView>("DefaultVip")
                .Initialize<ContactViewModel>(s => { })
                .GetResultAsync<bool>();

            GeneralHelper.ReportButtonClickEvent("VIP页面", "联系客服");
        }

        private void GetTaskVip()
        {
            GeneralHelper.ReportQhTaskStimulateEvent("DefaultVipView", "打开任务页面");
            TaskVipView vip = new TaskVipView();
            vip.Owner = (Window)Program.CurrentApp.homeView;
            Window?.Close();
            vip.Show();
        }

        private void GoodsSelectionChanged(GoodsInfo goods)
        {
            if (goods == null) return;
            // The saving shown for the selected plan, e.g. 198 minus 88 gives 110.
            CouponPrice = goods.OrgPrice - goods.Price;

            string productId = goods.Id;
            string amount = goods.OrgPrice.ToString("F0");
            string vipType = goods.VipType.ToString();
            string appPlatform = AppManager.Current.AppInfo?.Platform.ToString();
            SDTrackHelper.ReportPaymentSelect(productId, amount, vipType, appPlatform);
        }

        /// <summary>
        /// The experiment group cannot claim this coupon. The flag is persisted only after the
        /// goods reload finishes.
        /// </summary>
        protected async void ReceiveCoupon()
        {
            if (this.IsRandomCouponsExperiment)
            {
                return;
            }
            CouponReceived = true;
            await LoadGoodsAsync();
            App.Config.CouponUsed20260615 = true;
        }

        private void CreateFakeUsers()
        {
            this.FakeVipUsers.Clear(); this.FakeAskInfos.Clear();
            List<FakeUser.FakeUserInfo> list = [];
            int vipUsersCount = 16;
            // Collects unique users until there are 16 buyers plus two per question, one to ask
            // and one to answer. The loop keeps going until it finds enough distinct IDs.
            while (list.Count < vipUsersCount + FakeAskInfo.Questions.Count * 2)
            {
                FakeUser.FakeUserInfo user = FakeUser.UserCreator.GetNewUserInfo();
                if (!list.Any(x => x.ID == user.ID)) list.Add(user);
            }
            for (int i = 0; i < vipUsersCount; i++)
            {
                var fakeUser = new FakeVipUser
                {
                    Name = list[i].Name,
                    Avatar = list[i].Avatar
                };
                this.FakeVipUsers.Add(fakeUser);
            }
            var questions = FakeAskInfo.Questions.ToArray();
            // Takes pairs after the first 16, so the pair index maps to each question in order.
            for (int i = vipUsersCount; i < list.Count - 1; i += 2)
            {
                var pair = questions[(i - vipUsersCount) / 2];
                var fakeUser = new FakeAskInfo
                {
                    AskAvatar = list[i].Avatar,
                    AnswerAvatar = list[i + 1].Avatar,
                    Ask = pair.Key,
                    Answer = pair.Value
                };
                this.FakeAskInfos.Add(fakeUser);
            }
        }

        /// <summary>
        /// window must not be null here.
        /// </summary>
        private void Close(Window window)
        {
            _cancelTokenSource?.Cancel(true);

            window.Close();
            // Non-VIP users, including logged-out ones, get the stay view. That is skipped when
            // another visible VIP window is still open.
            if (AppManager.Current.Account.IsLogin && AppManager.Current.Account.User.IsVip)
            {
            }
            else
            {
                bool find = Application.Current.Windows.OfType<Window>()
                    .Any(x => x != window && x.IsVisible && (x is DefaultVipView || x is NewVipWindow));
                if (find)
                {
                    return;
                }

                // 关闭弹窗跳转
                VIPManagHelper.OpenStayViewVIP();
            }
        }
        private void CustomerService()
        {
            IsShowWxServer = true;
        }
        private void ActivityRules()
        {
            string url = "https://policy.example/moreapps/privacy_policy/superdesktop/coupon_rules_windows.html";
            if (System.Globalization.CultureInfo.CurrentCulture.Name.ToLower() != "zh-cn")
                url = "https://policy.example/moreapps/privacy_policy/superdesktop/coupon_rules_windows_en.html";
            ExplorerHelper.Execute(url);
        }

        private void MembershipAgreement()
        {
            string url = "https://policy.example/moreapps/privacy_policy/superdesktop/subscription_instructions_windows.html";
            if (System.Globalization.CultureInfo.CurrentCulture.Name.ToLower() != "zh-cn")
                url = "https://policy.example/moreapps/privacy_policy/superdesktop/subscription_instructions_windows_en.html";
            ExplorerHelper.Execute(url);
        }
    }
}
