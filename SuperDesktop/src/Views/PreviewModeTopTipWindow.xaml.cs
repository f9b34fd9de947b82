/*
 * Shows a tip bar centered near the top of the primary screen while preview mode runs, either with
 * a countdown or in a plain use-only form. Callers switch between the two through ShowUseOnlyMode
 * or UpdateRemainingSeconds. Each of these sets useOnlyMode, shows or hides the countdown panel,
 * recomputes which buttons appear, and repositions the window. The buttons report a click event
 * and then hand control to the VIP page or to the application's preview-mode cancel and accept
 * methods.
 */
using Netpower.AppBase;
using SuperDesktop.Helpers;
using System;
using System.Windows;

namespace SuperDesktop.Views
{
    public partial class PreviewModeTopTipWindow : Window
    {
        /// <summary>
        /// When true, the countdown is hidden and RefreshActionArea shows the use button just as it
        /// would for a VIP user.
        /// </summary>
        private bool useOnlyMode;

        public PreviewModeTopTipWindow()
        {
            InitializeComponent();
            Loaded += (_, _) => PositionAtScreenTop();
            // Hides the window from Alt+Tab once its native handle exists.
            SourceInitialized += (_, _) => WindowHelper.SetAltTabVisible(this, false);
        }

        public void ShowUseOnlyMode()
        {
            useOnlyMode = true;
            countdownPanel.Visibility = Visibility.Collapsed;
            RefreshActionArea();
            PositionAtScreenTop();
        }

        public void UpdateRemainingSeconds(int remainingSeconds)
        {
            useOnlyMode = false;
            countdownPanel.Visibility = Visibility.Visible;
            // Negative remaining values are shown as 0.
            remainingSecondsText.Text = string.Format(Application.Current.Resources["PreviewModeRemainingSecondsFormat"].ToString(), Math.Max(0, remainingSeconds));
            RefreshActionArea();
            PositionAtScreenTop();
        }

        private void RefreshActionArea()
        {
            // Non-VIP users see the upgrade and cancel actions; VIP users and use-only mode see
            // only the use button.
            bool isVip = useOnlyMode || AppManager.Current.Account.User.IsVip;
            notVipActions.Visibility = isVip ? Visibility.Collapsed : Visibility.Visible;
            vipUseButton.Visibility = isVip ? Visibility.Visible : Visibility.Collapsed;
        }

        private void PositionAtScreenTop()
        {
            // Width is the screen width less 48, clamped to 360..720. A 1920 screen gives 720, 600
            // gives 552, and 300 gives 360, which is wider than the screen, so Left becomes -30.
            Width = Math.Min(720, Math.Max(360, SystemParameters.PrimaryScreenWidth - 48));
            Left = (SystemParameters.PrimaryScreenWidth - Width) / 2;
            Top = 12;
        }

        private void OpenVipButton_Click(object sender, RoutedEventArgs e)
        {
            GeneralHelper.ReportButtonClickEvent("预览模式顶部提示", "升级权益");
            VIPManagHelper.OpenDefaultVIP("PreviewModeTopTip");
        }

        private void CancelPreviewButton_Click(object sender, RoutedEventArgs e)
        {
            GeneralHelper.ReportButtonClickEvent("预览模式顶部提示", "取消预览");
            Program.CurrentApp.CancelPreviewModeCountDown();
        }

        private void UseButton_Click(object sender, RoutedEventArgs e)
        {
            GeneralHelper.ReportButtonClickEvent("预览模式顶部提示", "使用");
            Program.CurrentApp.AcceptPreviewModeUse();
        }
    }
}
