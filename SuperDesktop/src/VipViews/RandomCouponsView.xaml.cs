/*
 * Shows a coupon amount that rolls up to its new value whenever the view model raises a change for
 * RandomCoupons. While loaded, the view listens to PropertyChanged on its DataContext and moves to
 * a new one when the DataContext changes. Two stacked text runs carry the roll: the current one
 * slides up by RollDistance while the next one rises from RollDistance below to 0 over 70 ms,
 * after which both are reset. A version counter lets only the newest roll's completion do that
 * reset.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using SuperDesktop.VipViewModel;

namespace SuperDesktop.VipViews
{
    public partial class RandomCouponsView : UserControl
    {
        /// <summary>
        /// Both runs travel this far; the next run waits this far below between rolls.
        /// </summary>
        private const double RollDistance = 104;
        private INotifyPropertyChanged viewModel;
        /// <summary>
        /// Raised on each roll; a completion handler from an older roll sees a different value and
        /// does nothing.
        /// </summary>
        private int rollingVersion;
        /// <summary>
        /// The last amount shown, used as the outgoing text of the next roll.
        /// </summary>
        private string currentCouponText = "??";

        public RandomCouponsView()
        {
            InitializeComponent();
            this.Loaded += RandomCouponsView_Loaded;
            this.Unloaded += RandomCouponsView_Unloaded;
            this.DataContextChanged += RandomCouponsView_DataContextChanged;
        }

        private void RandomCouponsView_Loaded(object sender, RoutedEventArgs e)
        {
            AttachViewModel(this.DataContext as INotifyPropertyChanged);
        }

        /// <summary>
        /// Detaching on Unloaded keeps an unloaded view from staying subscribed to the view model.
        /// </summary>
        private void RandomCouponsView_Unloaded(object sender, RoutedEventArgs e)
        {
            AttachViewModel(null);
        }

        private void RandomCouponsView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AttachViewModel(e.NewValue as INotifyPropertyChanged);
        }

        private void AttachViewModel(INotifyPropertyChanged nextViewModel)
        {
            // When Loaded and DataContextChanged report the same object, this avoids subscribing
            // twice.
            if (ReferenceEquals(viewModel, nextViewModel))
            {
                return;
            }

            if (viewModel != null)
            {
                viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            viewModel = nextViewModel;

            if (viewModel != null)
            {
                viewModel.PropertyChanged += ViewModel_PropertyChanged;
            }

            // Other INotifyPropertyChanged objects are subscribed, but only a
            // RandomCouponsViewModel sets the shown amount.
            if (viewModel is RandomCouponsViewModel couponViewModel)
            {
                ResetCouponAmount(couponViewModel.RandomCoupons);
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(RandomCouponsViewModel.RandomCoupons))
            {
                return;
            }

            if (sender is not RandomCouponsViewModel couponViewModel)
            {
                return;
            }

            // Invoke runs the roll on the UI thread when the event is raised on another thread,
            // and blocks the caller until it has run.
            this.Dispatcher.Invoke(() => PlayCouponNumberRollAnimation(couponViewModel.RandomCoupons));
        }

        private void ResetCouponAmount(string couponText)
        {
            currentCouponText = string.IsNullOrWhiteSpace(couponText) ? "??" : couponText;
            CurrentCouponAmountRun.Text = currentCouponText;
            NextCouponAmountRun.Text = string.Empty;
            // Passing null removes any running animation so the Y values set below take effect.
            CurrentCouponAmountTranslate.BeginAnimation(System.Windows.Media.TranslateTransform.YProperty, null);
            NextCouponAmountTranslate.BeginAnimation(System.Windows.Media.TranslateTransform.YProperty, null);
            CurrentCouponAmountTranslate.Y = 0;
            NextCouponAmountTranslate.Y = RollDistance;
        }

        private void PlayCouponNumberRollAnimation(string nextCouponText)
        {
            // A blank value rolls in as "0", while a blank value on reset shows "??".
            string nextText = string.IsNullOrWhiteSpace(nextCouponText) ? "0" : nextCouponText;
            string previousText = currentCouponText;
            currentCouponText = nextText;
            int version = ++rollingVersion;
            Duration duration = TimeSpan.FromMilliseconds(70);

            // A roll that starts mid-way through another one begins again from the last set text:
            // "5" then quickly "8" shows "5" at 0 with "8" rising in.
            CurrentCouponAmountRun.Text = previousText;
            NextCouponAmountRun.Text = nextText;
            CurrentCouponAmountTranslate.Y = 0;
            NextCouponAmountTranslate.Y = RollDistance;

            DoubleAnimation currentAnimation = new DoubleAnimation(0, -RollDistance, duration);
            DoubleAnimation nextAnimation = new DoubleAnimation(RollDistance, 0, duration);
            nextAnimation.Completed += (s, e) =>
            {
                // Stops an older roll's completion from overwriting a newer roll.
                if (version != rollingVersion)
                {
                    return;
                }

                // Leaves the new amount in the current run at rest, ready for the next roll.
                CurrentCouponAmountRun.Text = nextText;
                NextCouponAmountRun.Text = string.Empty;
                CurrentCouponAmountTranslate.BeginAnimation(System.Windows.Media.TranslateTransform.YProperty, null);
                NextCouponAmountTranslate.BeginAnimation(System.Windows.Media.TranslateTransform.YProperty, null);
                CurrentCouponAmountTranslate.Y = 0;
                NextCouponAmountTranslate.Y = RollDistance;
            };

            CurrentCouponAmountTranslate.BeginAnimation(System.Windows.Media.TranslateTransform.YProperty, currentAnimation, HandoffBehavior.SnapshotAndReplace);
            NextCouponAmountTranslate.BeginAnimation(System.Windows.Media.TranslateTransform.YProperty, nextAnimation, HandoffBehavior.SnapshotAndReplace);
        }
    }
}
