/*
 * Displays one proactive prompt as a bubble beside an anchor window. The bubble is hidden from
 * Alt+Tab, does not take activation, and hides itself after 8 seconds. Each ShowPrompt reports a
 * shown event, fills in the text, shows and lays out the window, positions it, and restarts the
 * timer. The action button hides the bubble, reports the click, and runs the prompt's action
 * through AIProactivePromptActionHelper. The close button and the timer only hide the window, so
 * the same instance can be shown again.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using SuperDesktop.Helpers;
using SuperDesktop.Models;

namespace SuperDesktop.Views
{
    public partial class AIProactivePromptWindow : Window
    {
        /// <summary>
        /// Eight-second auto-hide. It is restarted on every ShowPrompt, so each new prompt gets the
        /// full interval.
        /// </summary>
        private readonly DispatcherTimer closeTimer;
        /// <summary>
        /// The last prompt shown. The action button reads it to know which action to report and
        /// run.
        /// </summary>
        private AiProactivePromptInfo? currentPrompt;

        public AIProactivePromptWindow()
        {
            InitializeComponent();
            closeTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(8)
            };
            closeTimer.Tick += (_, _) => ClosePrompt();
            // SourceInitialized fires once the native window handle exists, which is when the
            // Alt+Tab and no-activate settings can be applied to it.
            SourceInitialized += (_, _) =>
            {
                Helpers.WindowHelper.SetAltTabVisible(this, false);
                WindowHelper.SetNoActivate(this);
            };
        }

        public void ShowPrompt(AiProactivePromptInfo prompt, Window anchorWindow)
        {
            if (prompt == null || anchorWindow == null) return;

            currentPrompt = prompt;
            ReportPromptShown(prompt.Type);
            messageText.Text = prompt.Message;
            actionButton.Content = prompt.ButtonText;
            closePromptButton.Visibility = Visibility.Visible;

            // Showing the window and then forcing layout gives ActualWidth and ActualHeight real
            // values. UpdatePosition can then use the measured size instead of the Width or
            // MinWidth fallback.
            if (!IsVisible) Show();
            UpdateLayout();
            UpdatePosition(anchorWindow);

            // Stop followed by Start resets the countdown even if the timer was already running.
            closeTimer.Stop();
            closeTimer.Start();
        }

        private static void ReportPromptShown(AiProactivePromptType type)
        {
            // Each known type reports once to each of two trackers. A type without a case reports
            // nothing.
            switch (type)
            {
                case AiProactivePromptType.FirstOpenGreeting:
                    GeneralHelper.ReportButtonClickEvent("AI助手", "首次打开问候气泡弹出");
                    SDTrackHelper.ReportAiPromptShown(type.ToString(), "first_open", isFirstPromptOfDay: true);
                    break;
                case AiProactivePromptType.DesktopArrange:
                    GeneralHelper.ReportButtonClickEvent("AI助手", "桌面整理提示气泡弹出");
                    SDTrackHelper.ReportAiPromptShown(type.ToString(), "desktop_arrange");
                    break;
                case AiProactivePromptType.Wallpaper:
                    GeneralHelper.ReportButtonClickEvent("AI助手", "壁纸提示气泡弹出");
                    SDTrackHelper.ReportAiPromptShown(type.ToString(), "wallpaper");
                    break;
                case AiProactivePromptType.FeatureDiscovery:
                    GeneralHelper.ReportButtonClickEvent("AI助手", "组件提示气泡弹出");
                    SDTrackHelper.ReportAiPromptShown(type.ToString(), "widget");
                    break;
                case AiProactivePromptType.EyeCare:
                    GeneralHelper.ReportButtonClickEvent("AI助手", "护眼提示气泡弹出");
                    SDTrackHelper.ReportAiPromptShown(type.ToString(), "eye_care");
                    break;
            }
        }

        public void UpdatePosition(Window anchorWindow)
        {
            if (anchorWindow == null) return;

            var workArea = Helpers.WindowHelper.GetScreenWorkingArea(anchorWindow);
            var windowWidth = GetRenderWidth(this);
            var windowHeight = GetRenderHeight(this);
            var floatWidth = GetRenderWidth(anchorWindow);
            var floatHeight = GetRenderHeight(anchorWindow);
            // The bubble's right edge lines up with the anchor's right edge, and it sits above the
            // anchor, overlapping it by 8. Example: anchor Left 1816, width 60, Top 900, and a
            // 240×80 bubble give a left of 1636 and a top of 828.
            var preferredLeft = anchorWindow.Left + floatWidth - windowWidth;
            var preferredTop = anchorWindow.Top - windowHeight + 8;

            // If there is no room above, the bubble moves to 8 DIPs below the anchor's bottom
            // edge.
            if (preferredTop < workArea.Top)
            {
                preferredTop = anchorWindow.Top + floatHeight + 8;
            }

            // Clamps the bubble inside the work area with an 8 DIP margin on every side.
            Left = Math.Max(workArea.Left + 8, Math.Min(preferredLeft, workArea.Right - windowWidth - 8));
            Top = Math.Max(workArea.Top + 8, Math.Min(preferredTop, workArea.Bottom - windowHeight - 8));
        }

        private static double GetRenderWidth(Window window)
        {
            // Before the first render ActualWidth is 0. The method then uses an explicit positive
            // Width, and otherwise MinWidth.
            if (window.ActualWidth > 0) return window.ActualWidth;
            return !double.IsNaN(window.Width) && window.Width > 0 ? window.Width : window.MinWidth;
        }

        private static double GetRenderHeight(Window window)
        {
            if (window.ActualHeight > 0) return window.ActualHeight;
            return !double.IsNaN(window.Height) && window.Height > 0 ? window.Height : window.MinHeight;
        }

        private void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            var prompt = currentPrompt;
            // The bubble is hidden before the click is reported and the action runs.
            ClosePrompt();

            if (prompt != null)
            {
                ReportActionButtonClick(prompt.Type);
                AIProactivePromptActionHelper.Execute(prompt.Type);
            }
        }

        private static void ReportActionButtonClick(AiProactivePromptType type)
        {
            switch (type)
            {
                case AiProactivePromptType.FirstOpenGreeting:
                    GeneralHelper.ReportButtonClickEvent("AI助手", "首次打开问候气泡按钮点击");
                    SDTrackHelper.ReportAiPromptButtonClick(type.ToString(), "action", "first_open_prompt");
                    break;
                case AiProactivePromptType.DesktopArrange:
                    GeneralHelper.ReportButtonClickEvent("AI助手", "桌面整理提示气泡按钮点击");
                    SDTrackHelper.ReportAiPromptButtonClick(type.ToString(), "action", "desktop_arrange_prompt");
                    break;
                case AiProactivePromptType.Wallpaper:
                    GeneralHelper.ReportButtonClickEvent("AI助手", "壁纸提示气泡按钮点击");
                    SDTrackHelper.ReportAiPromptButtonClick(type.ToString(), "action", "wallpaper_prompt");
                    break;
                case AiProactivePromptType.FeatureDiscovery:
                    GeneralHelper.ReportButtonClickEvent("AI助手", "组件提示气泡按钮点击");
                    SDTrackHelper.ReportAiPromptButtonClick(type.ToString(), "action", "widget_prompt");
                    break;
                case AiProactivePromptType.EyeCare:
                    GeneralHelper.ReportButtonClickEvent("AI助手", "护眼提示气泡按钮点击");
                    SDTrackHelper.ReportAiPromptButtonClick(type.ToString(), "action", "eye_care_prompt");
                    break;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            ClosePrompt();
        }

        /// <summary>
        /// Hides rather than closes, so the instance and its timer stay usable for the next
        /// ShowPrompt.
        /// </summary>
        private void ClosePrompt()
        {
            closeTimer.Stop();
            Hide();
        }

        protected override void OnClosed(EventArgs e)
        {
            closeTimer.Stop();
            base.OnClosed(e);
        }
    }
}
