/*
 * Backs the VIP purchase window. It exposes coupon, discount, countdown and purchase-tip
 * properties for binding, and fills two review collections when it is constructed. The constructor
 * wires the commands, sets the countdown and the tip once, then starts a 1-second timer and a
 * 5-second timer whose ticks refresh them; Dispose detaches and stops both timers, and Close calls
 * it first. A goods selection goes through UpdateDiscount, which sets the discount text and the
 * free-item flag, and LoadQrcodeAsync skips the base QR load while that free item is selected.
 */
using CamoryUI;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SuperDesktop.Helpers;
using SuperDesktop.VipViews;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SuperDesktop.Models;
using SuperDesktop.ViewModels;
using SuperDesktop.Converters;
using Netpower.AppBase;
using Netpower.Models.App;

namespace SuperDesktop.VipViewModel
{
    internal sealed class NewVipWindowViewModel : VipViewModelBase, IDisposable
    {
        /// <summary>
        /// Pack URI prefix into this assembly's resources; avatar file names are appended to it for
        /// reviews, comments and the purchase tip.
        /// </summary>
        private const string ImageRoot = "pack://application:,,,/SuperDesktop;component/Images/NewVipWindow/";
        private const string EnabledBenefitIcon = "pack://application:,,,/SuperDesktop;component/Images/NewVipWindow/vip_qy_gou@2x.png";
        private const string DisabledBenefitIcon = "pack://application:,,,/SuperDesktop;component/Images/NewVipWindow/vip_qy_cha@2x.png";

        private bool _isShowWxServer;
        private bool _couponReceived;
        private bool _isFreeGoodsSelected;
        private bool _randomCouponsChecked;
        /// <summary>
        /// Ticks on the dispatcher of the thread that builds the view model, so its handler can set
        /// bound properties directly.
        /// </summary>
        private readonly DispatcherTimer _countdownTimer = new DispatcherTimer(DispatcherPriority.Render)
        {
            Interval = TimeSpan.FromSeconds(1)
        };
        private readonly DispatcherTimer _purchaseTimer = new DispatcherTimer(DispatcherPriority.Render)
        {
            Interval = TimeSpan.FromSeconds(5)
        };

        private readonly Random _random = new Random();
        /// <summary>
        /// Ten entries, which matches the avatar files numbered 1 to 10 that UpdatePurchaseTip
        /// pairs with each index.
        /// </summary>
        private readonly string[] _purchaseVipUserNames = new[]
        {
            "林**远", "张**", "a**b", "li**a", "zs**1",
            "陈**mo", "an**na", "Aur**o", "7a**@", "a**a"
        };

        private string _firstNum = "00";
        private string _secondNum = "00";
        private string _thirdNum = "00";
        /// <summary>
        /// Discount text shown for the selected goods, as a whole-number string; it stays "0" until
        /// UpdateDiscount runs.
        /// </summary>
        private string _isForeverDiscount = "0";
        private ImageSource _purchaseVipImg;
        /// <summary>
        /// Placeholder only: the constructor calls UpdatePurchaseTip, which replaces it before the
        /// window is shown.
        /// </summary>
        private string _purchaseVipTip = "匿名用户 5分钟前购买了终身VIP";

        public override string WindowName => "Vip界面";

        public ICommand CustomerServiceCommand { get; }

        public ICommand ReceiveCouponCommand { get; }

        public ICommand GoodsSelectionChangedCommand { get; }

        public ICommand CloseCommand { get; }

        /// <summary>
        /// 返回当前用户所属的实验组。
        /// </summary>
        public bool IsRandomCouponsExperiment { get; }

        /// <summary>
        /// IsRandomCouponsExperiment is set once in the constructor and has no setter, so these two
        /// texts never change for an instance and raise no change notification.
        /// </summary>
        public string CouponDiscountAmount => IsRandomCouponsExperiment ? "30" : "10";
        public string CouponDiscountText => IsRandomCouponsExperiment ? "新人优惠立减30元" : "永久会员限时立减10元";

        public bool CouponReceived
        {
            get => _couponReceived;
            set
            {
                _couponReceived = value;
                OnPropertyChanged(nameof(CouponReceived));
            }
        }

        public string IsForeverDiscount
        {
            get => _isForeverDiscount;
            set
            {
                _isForeverDiscount = value;
                OnPropertyChanged(nameof(IsForeverDiscount));
            }
        }

        public bool IsFreeGoodsSelected
        {
            get => _isFreeGoodsSelected;
            set
            {
                _isFreeGoodsSelected = value;
                OnPropertyChanged(nameof(IsFreeGoodsSelected));
            }
        }

        public bool IsShowWxServer
        {
            get => _isShowWxServer;
            set
            {
                _isShowWxServer = value;
                OnPropertyChanged(nameof(IsShowWxServer));
            }
        }

        public string FirstNum
        {
            get => _firstNum;
            set
            {
                _firstNum = value;
                OnPropertyChanged(nameof(FirstNum));
            }
        }

        public string SecondNum
        {
            get => _secondNum;
            set
            {
                _secondNum = value;
                OnPropertyChanged(nameof(SecondNum));
            }
        }

        public string ThirdNum
        {
            get => _thirdNum;
            set
            {
                _thirdNum = value;
                OnPropertyChanged(nameof(ThirdNum));
            }
        }

        public ImageSource PurchaseVipImg
        {
            get => _purchaseVipImg;
            set
            {
                _purchaseVipImg = value;
                OnPropertyChanged(nameof(PurchaseVipImg));
            }
        }

        public string PurchaseVipTip
        {
            get => _purchaseVipTip;
            set
            {
                _purchaseVipTip = value;
                OnPropertyChanged(nameof(PurchaseVipTip));
            }
        }

        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so each window instance gets its own
        /// dialog host token.
        /// </summary>
        public string DialogToken { get; } =
            "NewVipWindow_" + Guid.NewGuid().ToString("N");

        public ObservableCollection<UserReviewItem> UserReviewItems { get; }
            = new ObservableCollection<UserReviewItem>();

        public ObservableCollection<QuestionCommentItem> CommentItems { get; }
            = new ObservableCollection<QuestionCommentItem>();

        /// <summary>
        /// Steps run in this order: commands, then collection locking, then coupon state, then the
        /// data that the timers refresh.
        /// </summary>
        public NewVipWindowViewModel()
        {
            CustomerServiceCommand = new RelayCommand(() => IsShowWxServer = true);
            ReceiveCouponCommand = new RelayCommand(ReceiveCoupon);
            GoodsSelectionChangedCommand = new RelayCommand<GoodsInfo>(GoodsSelectionChanged);
            CloseCommand = new RelayCommand<Window>(Close);

            // WPF bindings lock on this view model instance whenever they read these collections,
            // so code on any other thread that changes them must lock on the same object.
            BindingOperations.EnableCollectionSynchronization(UserReviewItems, this);
            BindingOperations.EnableCollectionSynchronization(CommentItems, this);

            IsRandomCouponsExperiment = RandomCouponsHelper.IsCurrentExperimentGroup;
            // Taken from persisted config, so a coupon claimed in an earlier session shows as
            // already received.
            CouponReceived = App.Config.CouponUsed20260615;

            CreateUserReviews();
            CreateQuestionComments();

            // Runs both updates once before the timers start, so the first values appear at once
            // instead of after 1 and 5 seconds.
            UpdateCountdown();
            UpdatePurchaseTip();

            _countdownTimer.Tick += CountdownTimer_Tick;
            _purchaseTimer.Tick += PurchaseTimer_Tick;
            _countdownTimer.Start();
            _purchaseTimer.Start();
        }

        /// <summary>
        /// Dispose comes first so the timers stop even when the rest of the method returns early.
        /// </summary>
        private void Close(Window window)
        {
            Dispose();
            window?.Close();
            // A logged-in VIP user gets no follow-up window.
            if (AppManager.Current.Account.IsLogin && AppManager.Current.Account.User.IsVip)
                return;

            // Looks for another visible VIP window, leaving out the one just closed; if one is
            // found, the retention view is not opened.
            var isOpen = Application.Current.Windows.OfType<Window>().Any(
                x => x != window && x.IsVisible && (x is DefaultVipView || x is NewVipWindow));
            if (isOpen)
                return;

            VIPManagHelper.OpenStayViewVIP();
        }

        public void Dispose()
        {
            _countdownTimer.Tick -= CountdownTimer_Tick;
            _purchaseTimer.Tick -= PurchaseTimer_Tick;
            _countdownTimer.Stop();
            _purchaseTimer.Stop();
        }

        /// <summary>
        /// When the free item is selected, the QR state is cleared and the base load is skipped, so
        /// no payment code is requested for a zero-price item.
        /// </summary>
        protected override Task LoadQrcodeAsync()
        {
            if (IsFreeGoods(SelectedGoods))
            {
                QrcodeImage = null;
                QrcodeError = false;
                IsQrcodeLoading = false;
                return Task.CompletedTask;
            }

            return base.LoadQrcodeAsync();
        }

        /// <summary>
        /// Each paid type returns seven rows, all enabled. Lifetime and Year differ only in their
        /// last row, and ThreeMonths and Month differ only in their sixth row. Free and any other
        /// value fall to the default: six rows, where only the first is enabled.
        /// </summary>
        internal IReadOnlyList<NewestVipBenefitItem> GetBenefitItems(VipType vipType)
        {
            switch (vipType)
            {
                case VipType.Lifetime:
                    return new[]
                    {
                        Benefit("定制化桌面整理", true),
                        Benefit("无限高清壁纸", true),
                        Benefit("应用高清动态壁纸", true),
                        Benefit("自定义本地壁纸", true),
                        Benefit("个人AI助手", true),
                        Benefit("专属客服支持", true),
                        Benefit("终身会员权益", true)
                    };
                case VipType.Year:
                    return new[]
                    {
                        Benefit("定制化桌面整理", true),
                        Benefit("无限高清壁纸", true),
                        Benefit("应用高清动态壁纸", true),
                        Benefit("自定义本地壁纸", true),
                        Benefit("个人AI助手", true),
                        Benefit("专属客服支持", true),
                        Benefit("一年会员权益", true)
                    };
                case VipType.ThreeMonths:
                    return new[]
                    {
                        Benefit("无限桌面分区", true),
                        Benefit("自动整理文件", true),
                        Benefit("高清动态壁纸", true),
                        Benefit("桌面组件工具", true),
                        Benefit("会员高级功能", true),
                        Benefit("三个月会员权益", true),
                        Benefit("专属客服支持", true)
                    };
                case VipType.Month:
                    return new[]
                    {
                        Benefit("无限桌面分区", true),
                        Benefit("自动整理文件", true),
                        Benefit("高清动态壁纸", true),
                        Benefit("桌面组件工具", true),
                        Benefit("会员高级功能", true),
                        Benefit("一个月会员权益", true),
                        Benefit("专属客服支持", true)
                    };
                default:
                    return new[]
                    {
                        Benefit("常规桌面整理", true),
                        Benefit("无限高清壁纸", false),
                        Benefit("应用高清动态壁纸", false),
                        Benefit("自定义本地壁纸", false),
                        Benefit("个人AI助手", false),
                        Benefit("专属客服支持", false)
                    };
            }
        }

        private void CountdownTimer_Tick(object sender, EventArgs e)
        {
            UpdateCountdown();
        }

        private void PurchaseTimer_Tick(object sender, EventArgs e)
        {
            UpdatePurchaseTip();
        }

        /// <summary>
        /// UpdateDiscount runs before the null check, so clearing the selection resets the discount
        /// to "0" and the free flag to false without sending a report.
        /// </summary>
        private void GoodsSelectionChanged(GoodsInfo goods)
        {
            UpdateDiscount(goods);
            if (goods == null) return;
            // The original price is sent as a whole number in the current culture, so an OrgPrice
            // of 199.00 gives "199". The platform argument is null when AppInfo is null.
            SDTrackHelper.ReportPaymentSelect(
                goods.Id,
                goods.OrgPrice.ToString("F0"),
                goods.VipType.ToString(),
                AppManager.Current.AppInfo?.Platform.ToString());
        }

        private async void ReceiveCoupon()
        {
            // Experiment-group users cannot claim through this command; CouponReceived and the
            // config stay as they are.
            if (IsRandomCouponsExperiment)
                return;

            // The flag is raised before the goods reload. Config is written only after
            // LoadGoodsAsync completes, so if the reload throws, the claim is not persisted.
            CouponReceived = true;
            await LoadGoodsAsync();
            App.Config.CouponUsed20260615 = true;
        }

        /// <summary>
        /// For OrgPrice 199 and Price 169, the discount is 30 and the text is "30". A price above
        /// the original price is clamped to "0", and so is a null goods.
        /// </summary>
        private void UpdateDiscount(GoodsInfo goods)
        {
            IsFreeGoodsSelected = IsFreeGoods(goods);

            var totalDiscount = goods == null ? decimal.Zero : Math.Max(decimal.Zero, goods.OrgPrice - goods.Price);

            IsForeverDiscount = totalDiscount.ToString("F0");
        }

        private void EnsureFreeGoodsItem()
        {
            if (GoodsCollection == null)
                return;

            for (var i = GoodsCollection.Count - 1; i >= 0; i--)
            {
                if (IsFreeGoods(GoodsCollection[i]))
                    GoodsCollection.RemoveAt(i);
            }

            var freeGoods = new GoodsInfo();
            var unit = GoodsCollection.FirstOrDefault(t => t.VipType == VipType.Lifetime)?.Unit ?? "¥";
            ConfigureFreeGoods(freeGoods, unit);
            GoodsCollection.Add(freeGoods);

            UpdateDiscount(SelectedGoods);
        }

        /// <summary>
        /// All four tests must pass. A Free-type item that carries a non-empty Id, or that has a
        /// positive price, counts as paid here, so it gets a QR code.
        /// </summary>
        private static bool IsFreeGoods(GoodsInfo goods)
        {
            return goods != null
                && goods.VipType == VipType.Free
                && goods.Price <= decimal.Zero
                && string.IsNullOrWhiteSpace(goods.Id);
        }

        private static void ConfigureFreeGoods(GoodsInfo goods, string unit)
        {
            goods.Id = string.Empty;
            goods.FunctionId = string.Empty;
            goods.Name = "普通会员";
            goods.OrgName = "普通会员";
            goods.Desc1 = "免费使用";
            goods.Price = decimal.Zero;
            goods.OrgPrice = decimal.Zero;
            goods.FormattedPrice = "0";
            goods.Unit = unit;
            goods.Recommended = false;
            goods.VipType = VipType.Free;
        }

        /// <summary>
        /// The final argument is the like count shown as text; the avatar names are resolved
        /// against ImageRoot when a review is built.
        /// </summary>
        private void CreateUserReviews()
        {
            AddUserReview("头像1.png", "今晚月亮有点亮", "终身会员", "平时经常用超级桌面整理工作区，分区和壁纸都顺手。很早就买了终身会员，自动整理和桌面组件这些功能一直在更新，也没有重复收费过。", "9572");
            AddUserReview("头像2.png", "大包小丫头", "年度会员", "本来只是想试试看自动整理，没想到壁纸、组件、分区管理也都能用上。后悔之前只买了年度会员，等到期后准备直接换终身会员。", "8788");
            AddUserReview("头像3.png", "木子今天早睡", "终身会员", "桌面文件多的时候很省心，自动归类以后找东西快很多。永久会员买完之后不用想着续费，这点对我挺重要。", "6352");
            AddUserReview("头像4.png", "风也温柔", "终身会员", "平时要处理很多文件和快捷方式，开了会员之后分区、整理和壁纸都很省心，操作简单，速度也稳定。", "4218");
            AddUserReview("头像5.png", "小陈同学", "年度会员", "试用以后感觉功能覆盖挺全，桌面整理和组件很好用，后面应该会考虑升级终身会员。", "3860");
        }

        private void CreateQuestionComments()
        {
            AddQuestionComment("终身会员是否划算？", "使用时长无限制，会员功能无限次使用，产品持续更新，后续不收取额外费用。几杯奶茶钱使用一辈子，划算！", "头像1.png", "头像2.png");
            AddQuestionComment("这个永久是付完钱之后，一直可以用吗？", "是的，我都用了好几年了，没有再付过钱，一直在新增功能，也没有额外收费。", "头像3.png", "头像4.png");
            AddQuestionComment("买了终身会员后，新功能还要再付费吗？", "不用，我买完之后功能一直更新，会员权益会同步生效，没有碰到重复收费。", "头像5.png", "头像6.png");
            AddQuestionComment("换电脑之后还能继续用吗？", "登录同一个账号就可以继续使用，我自己公司电脑和家里电脑都用过。", "头像7.png", "头像8.png");
            AddQuestionComment("年度会员和永久会员怎么选？", "如果只是临时用，年度会员够用；经常整理桌面和使用组件的话，永久会员更省心，后续不用惦记续费。", "头像9.png", "头像10.png");
            AddQuestionComment("桌面文件很多会卡吗？", "我桌面文件和快捷方式不少，用下来整理和切换都挺顺，日常办公没什么压力。", "头像11.png", "头像12.png");
            AddQuestionComment("壁纸和组件会持续更新吗？", "会的，买完之后也能看到新壁纸和组件入口，功能更新后会员权益会一起生效。", "头像13.png", "头像39.png");
            AddQuestionComment("购买之后客服响应快吗？", "我之前遇到过设置问题，客服回复挺及时，按步骤处理后就解决了。", "头像42.png", "头像.png");
        }

        /// <summary>
        /// The review keeps a path string, which the view resolves when it binds. Comments instead
        /// get image sources loaded right away by LoadImage.
        /// </summary>
        private void AddUserReview(string avatar, string userName, string memberTag, string content, string likeCount)
        {
            UserReviewItems.Add(new UserReviewItem
            {
                AvatarPath = ImageRoot + avatar,
                UserName = userName,
                MemberTag = memberTag,
                Content = content,
                LikeCount = likeCount
            });
        }

        private void AddQuestionComment(string question, string answer, string questionAvatar, string answerAvatar)
        {
            CommentItems.Add(new QuestionCommentItem
            {
                Question = question,
                Answer = answer,
                QuestionImage = LoadImage(questionAvatar),
                AnswerImage = LoadImage(answerAvatar)
            });
        }

        private void UpdatePurchaseTip()
        {
            // Next with an exclusive upper bound gives 1 to 9 minutes and an index from 0 to the
            // last name; file numbers are shifted by one to match avatars 1 to 10.
            var minutes = _random.Next(1, 10);
            var userIndex = _random.Next(0, _purchaseVipUserNames.Length);
            var fileIndex = userIndex + 1;
            PurchaseVipTip = $"{_purchaseVipUserNames[userIndex]} {minutes}分钟前购买了终身VIP";
            // If the numbered avatar returns null, the generic avatar is used instead.
            PurchaseVipImg = LoadImage($"头像{fileIndex}.png") ?? LoadImage("头像.png");
        }

        /// <summary>
        /// Counts down to the next local midnight. At 21:15:30 the remaining time is 2:44:30, shown
        /// as "02", "44", "30".
        /// </summary>
        private void UpdateCountdown()
        {
            // Today is read before Now. If midnight passes between the two reads, the difference
            // is negative and is clamped to zero.
            var remaining = DateTime.Today.AddDays(1) - DateTime.Now;
            if (remaining < TimeSpan.Zero) remaining = TimeSpan.Zero;

            // Days are folded into hours, so exactly at midnight the 24-hour span shows as "24"
            // and not "00".
            FirstNum = (remaining.Days * 24 + remaining.Hours).ToString("D2");
            SecondNum = remaining.Minutes.ToString("D2");
            ThirdNum = remaining.Seconds.ToString("D2");
        }

        private static ImageSource LoadImage(string fileName)
        {
            return ImageHelper.GetBitImageSource(ImageRoot + fileName);
        }

        /// <summary>
        /// The enabled flag only picks which icon is used; the item holds no separate enabled
        /// state.
        /// </summary>
        private static NewestVipBenefitItem Benefit(string text, bool enabled)
        {
            return new NewestVipBenefitItem
            {
                IconPath = enabled ? EnabledBenefitIcon : DisabledBenefitIcon,
                Text = text
            };
        }
    }

    internal sealed class UserReviewItem
    {
        public string AvatarPath { get; set; }

        public string UserName { get; set; }

        public string MemberTag { get; set; }

        public string Content { get; set; }

        public string LikeCount { get; set; }
    }

    internal sealed class QuestionCommentItem
    {
        public string Question { get; set; }

        public string Answer { get; set; }

        public ImageSource QuestionImage { get; set; }

        public ImageSource AnswerImage { get; set; }
    }

    /// <summary>
    /// Splits a seconds value into two digits for display; it starts at 30, so the digits are 3 and
    /// 0.
    /// </summary>
    public class PreviewCountDownViewModel : UIVm
    {
        private int _remainingSeconds = 30;
        private int _tensDigit;
        private int _unitsDigit;

        public PreviewCountDownViewModel()
        {
            RemainingSeconds = _remainingSeconds;
        }

        public int RemainingSeconds
        {
            get => _remainingSeconds;
            // Both digits are recomputed on every set, and notifications fire even when the value
            // has not changed. For 27 the digits are 2 and 7; for 125 they are 12 and 5, since the
            // tens digit is not capped.
            set
            {
                _remainingSeconds = value;
                TensDigit = value / 10;
                UnitsDigit = value % 10;
                OnPropertyChanged(nameof(RemainingSeconds));
            }
        }

        public int TensDigit
        {
            get => _tensDigit;
            private set { _tensDigit = value; OnPropertyChanged(nameof(TensDigit)); }
        }

        public int UnitsDigit
        {
            get => _unitsDigit;
            private set { _unitsDigit = value; OnPropertyChanged(nameof(UnitsDigit)); }
        }

        /// <summary>
        /// Progress&lt;int&gt; captures the synchronization context that exists when it is created,
        /// so reports are posted back to that thread. Create it on the UI thread so
        /// RemainingSeconds changes there.
        /// </summary>
        public IProgress<int> CreateProgressReporter() =>
            new Progress<int>(sec => RemainingSeconds = sec);
    }
}
