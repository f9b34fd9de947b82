/*
 * Drives a coupon reveal dialog. The first Receive command plays a rolling-number animation that
 * ends on RandomCouponsTemp, and a second Receive closes the dialog with Result set to true.
 * ReceiveWithRollingAsync sets IsRolling and CanReceiveClick around PlayRollingNumberAsync. That
 * method writes a random candidate into RandomCoupons on each of 32 frames, with pacing from
 * GetRollingDelayMilliseconds and values from CreateRollingCouponText. RandomCouponsTemp and
 * CloseAction are read only at click time, so the caller must set them before the user clicks.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using HandyControl.Tools.Extension;
using SuperDesktop.Helpers;

namespace SuperDesktop.VipViewModel
{
    public sealed class RandomCouponsViewModel : ViewModelBase, IDialogResultable<bool>
    {
        /// <summary>
        /// Upper bound of every rolled candidate, used both to clamp the numeric range and as the
        /// top of the fallback range 1 to 20.
        /// </summary>
        private const int MaxRollingCoupon = 20;
        /// <summary>
        /// One generator shared by all instances of the dialog.
        /// </summary>
        private static readonly Random CouponRollingRandom = new Random();

        private string discount;
        private bool isReceive;
        private bool isRolling;
        /// <summary>
        /// Placeholder shown until the first animation frame replaces it; it is also the first
        /// "current" value that CreateRollingCouponText compares against.
        /// </summary>
        private string randomCoupons = "??";
        private string couponText = "免费膨胀";
        private bool canReceiveClick = true;

        public RandomCouponsViewModel()
        {
            CloseCommand = new RelayCommand(Close);
            ReceiveCommand = new RelayCommand(Receive);
        }

        public bool Result { get; set; }

        public Action CloseAction { get; set; }

        /// <summary>
        /// Final value the animation lands on, read when the first Receive runs; null or whitespace
        /// lands on "0".
        /// </summary>
        public string RandomCouponsTemp { get; set; }

        public ICommand CloseCommand { get; }

        public ICommand ReceiveCommand { get; }

        public string Discount
        {
            get => discount;
            set => Set(nameof(Discount), ref discount, value);
        }

        public string RandomCoupons
        {
            get => randomCoupons;
            set => Set(nameof(RandomCoupons), ref randomCoupons, value);
        }

        public string CouponText
        {
            get => couponText;
            set => Set(nameof(CouponText), ref couponText, value);
        }

        public bool IsReceive
        {
            get => isReceive;
            set => Set(nameof(IsReceive), ref isReceive, value);
        }

        public bool IsRolling
        {
            get => isRolling;
            set => Set(nameof(IsRolling), ref isRolling, value);
        }

        public bool CanReceiveClick
        {
            get => canReceiveClick;
            set => Set(nameof(CanReceiveClick), ref canReceiveClick, value);
        }

        private void Close()
        {
            CloseAction?.Invoke();
        }

        /// <summary>
        /// Click handler with three states: while rolling, a click only reports an event; after the
        /// reveal (IsReceive), it accepts and closes; otherwise it starts the reveal without
        /// awaiting it.
        /// </summary>
        private void Receive()
        {
            if (IsRolling)
            {
                GeneralHelper.ReportButtonClickEvent("膨胀会员", "点击开始膨胀");
                return;
            }

            if (IsReceive)
            {
                GeneralHelper.ReportButtonClickEvent("膨胀会员", "收下膨胀优惠券");
                Result = true;
                CloseAction?.Invoke();
                return;
            }

            // Started without awaiting so the command returns at once; ReceiveWithRollingAsync
            // resets the flags in its finally block.
            _ = ReceiveWithRollingAsync();
        }

        private async Task ReceiveWithRollingAsync()
        {
            try
            {
                IsRolling = true;
                CanReceiveClick = false;
                await PlayRollingNumberAsync(RandomCouponsTemp);
                // Set only after the animation completes, so the next click takes the accept
                // branch in Receive.
                IsReceive = true;
                CouponText = "收下优惠";
            }
            finally
            {
                // Runs even if the animation throws, so the button does not stay disabled.
                IsRolling = false;
                CanReceiveClick = true;
            }
        }

        private async Task PlayRollingNumberAsync(string finalCoupon)
        {
            var targetCoupon = string.IsNullOrWhiteSpace(finalCoupon) ? "0" : finalCoupon;
            const int frames = 32;
            for (var i = 0; i < frames; i++)
            {
                RandomCoupons = CreateRollingCouponText(targetCoupon, RandomCoupons);
                // ConfigureAwait(true) resumes on the captured UI context, so each RandomCoupons
                // change notification is raised there.
                await Task.Delay(GetRollingDelayMilliseconds(i, frames)).ConfigureAwait(true);
            }

            // The last frame shows the exact target text rather than a rolled number.
            RandomCoupons = targetCoupon;
        }

        /// <summary>
        /// Holds 70 ms for the first 30% of frames, then eases out on a cubic curve up to 370 ms.
        /// With 32 frames, index 8 gives progress 0.28 and 70 ms. Index 20 gives progress 0.656,
        /// landing 0.509, cubed 0.132, so 70 + 39 = 109 ms. Index 31 gives 70 + 300.
        /// </summary>
        private static int GetRollingDelayMilliseconds(int index, int totalFrames)
        {
            var progress = (index + 1d) / totalFrames;
            if (progress < 0.3)
            {
                return 70;
            }

            var landingProgress = (progress - 0.3) / 0.7;
            return 70 + (int)(landingProgress * landingProgress * landingProgress * 300);
        }

        /// <summary>
        /// Parses with the invariant culture, then the current culture, and draws from a range
        /// scaled around the target. Target 5 gives min floor(5/3) = 1 and max min(20, max(9, 15))
        /// = 15, so 1 to 15. Target 10 gives 3 to 20, and target 2 gives 1 to 9. Text that fails
        /// both parses draws from 1 to 20.
        /// </summary>
        private static string CreateRollingCouponText(string targetCoupon, string currentCoupon)
        {
            string rolledCoupon;
            if (decimal.TryParse(targetCoupon, NumberStyles.Number, CultureInfo.InvariantCulture, out var targetValue) ||
                decimal.TryParse(targetCoupon, NumberStyles.Number, CultureInfo.CurrentCulture, out targetValue))
            {
                var minRollingValue = targetValue <= 3 ? 1 : Math.Min(MaxRollingCoupon, Math.Max(1, (int)Math.Floor(targetValue / 3)));
                var maxRollingValue = Math.Min(MaxRollingCoupon, Math.Max(9, (int)Math.Ceiling(targetValue * 3)));
                rolledCoupon = CouponRollingRandom.Next(minRollingValue, maxRollingValue + 1).ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                rolledCoupon = CouponRollingRandom.Next(1, MaxRollingCoupon + 1).ToString(CultureInfo.InvariantCulture);
            }

            // If the draw repeats the text already shown, one redraw from 1 to 20 is made so
            // consecutive frames usually differ; the redraw can still match.
            return rolledCoupon == currentCoupon
                ? CouponRollingRandom.Next(1, MaxRollingCoupon + 1).ToString(CultureInfo.InvariantCulture)
                : rolledCoupon;
        }
    }
}
