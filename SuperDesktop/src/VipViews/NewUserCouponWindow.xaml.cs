/*
 * Shows a small window in the bottom-right corner of the work area, hidden from Alt+Tab, that
 * fades in once rendered. Its view model can close it through CloseAction, which is cleared again
 * when the window closes.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using SuperDesktop.Helpers;
using SuperDesktop.VipViewModel;

namespace SuperDesktop.VipViews
{
    public partial class NewUserCouponWindow : Window
    {
        private const double WorkAreaMargin = 16.0;

        public NewUserCouponWindow()
        {
            InitializeComponent();
            // Placed three times because the real size is known only later: here from Width and
            // Height, again once the handle exists, and finally after rendering from ActualWidth
            // and ActualHeight.
            PositionAboveTaskbar();
            SourceInitialized += (_, _) =>
            {
                WindowHelper.SetAltTabVisible(this, false);
                PositionAboveTaskbar();
            };
            if (DataContext is NewUserCouponViewModel viewModel)
            {
                viewModel.CloseAction = Close;
                Closed += (_, _) => viewModel.CloseAction = null;
            }
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            PositionAboveTaskbar();
            // Opacity is set first so the window is visible when client-area animations are off.
            Opacity = 1;
            if (SystemParameters.ClientAreaAnimation)
            {
                BeginAnimation(OpacityProperty,
                    new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(220)));
            }
        }

        private void PositionAboveTaskbar()
        {
            var area = SystemParameters.WorkArea;
            var actualWidth = ActualWidth > 0 ? ActualWidth : Width;
            var actualHeight = ActualHeight > 0 ? ActualHeight : Height;
            // For a 1920-wide work area and a 360-wide window, Left is 1920 - 360 - 16 = 1544;
            // Math.Max keeps a window wider than the area pinned to the area's left edge.
            Left = Math.Max(area.Left, area.Right - actualWidth - WorkAreaMargin);
            Top = Math.Max(area.Top, area.Bottom - actualHeight - WorkAreaMargin);
        }
    }
}
