/*
 * Shows a small floating ball near the bottom-right of the work area. A left press records the
 * press point and starts listening for moves. Moving more than 4 DIPs turns the press into a drag
 * that moves the window and keeps the prompt bubble attached. Releasing without a drag opens the
 * chat window, or brings an existing one forward, and places it beside the ball. The same window
 * keeps a single prompt-bubble window, which it finds or creates on demand and hides when closed.
 * The context menu and its close item are available only to VIP users.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SuperDesktop.Helpers;
using SuperDesktop.Models;

namespace SuperDesktop.Views
{
    public partial class AIFloatingWindow : Window
    {
        /// <summary>
        /// Becomes true only after the pointer moves more than 4 DIPs from the press point. On
        /// release it decides between a click, which opens chat, and a drag, which does nothing
        /// more.
        /// </summary>
        private bool isDragging;
        private Point mouseDownPoint;
        /// <summary>
        /// The screen point in DIPs and the window position are both captured at press time. Drag
        /// offsets are measured against them rather than against local coordinates, because the
        /// window moves under the cursor and local points would drift.
        /// </summary>
        private Point dragStartScreenPoint;
        private double dragStartLeft;
        private double dragStartTop;
        private AIProactivePromptWindow? promptWindow;

        public AIFloatingWindow()
        {
            InitializeComponent();
            Loaded += AIFloatingWindow_Loaded;
        }

        private void AIFloatingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var workArea = SystemParameters.WorkArea;
            // With a work area of 0–1920 and a Width of 60, Left becomes 1920 - 60 - 44 = 1816.
            // Math.Max stops the window from starting left of or above the work area when it is
            // larger than the space.
            Left = Math.Max(workArea.Left, workArea.Right - Width - 44);
            Top = Math.Max(workArea.Top, workArea.Bottom - Height - 100);
        }

        private void FloatBall_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mouseDownPoint = e.GetPosition(this);
            dragStartScreenPoint = GetScreenPointInDip(mouseDownPoint);
            dragStartLeft = Left;
            dragStartTop = Top;
            isDragging = false;

            // Capture keeps moves and the release coming to this window even when the cursor
            // leaves the small ball. The handlers are attached on each press and removed on
            // release, so they never pile up.
            CaptureMouse();
            MouseMove += AIFloatingWindow_MouseMove;
            MouseLeftButtonUp += AIFloatingWindow_MouseLeftButtonUp;
        }

        private void AIFloatingWindow_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            var currentPoint = e.GetPosition(this);
            // The threshold is measured in window-local coordinates. For example, a press at
            // (10,10) followed by a move to (13,15) has a Y difference of 5, which is more than 4,
            // so it becomes a drag.
            if (!isDragging &&
                (Math.Abs(currentPoint.X - mouseDownPoint.X) > 4 ||
                 Math.Abs(currentPoint.Y - mouseDownPoint.Y) > 4))
            {
                isDragging = true;
            }

            if (isDragging)
            {
                var currentScreenPoint = GetScreenPointInDip(e.GetPosition(this));
                Left = dragStartLeft + currentScreenPoint.X - dragStartScreenPoint.X;
                Top = dragStartTop + currentScreenPoint.Y - dragStartScreenPoint.Y;
                // Keeps the bubble anchored to the ball while it moves.
                promptWindow?.UpdatePosition(this);
            }
        }

        private void AIFloatingWindow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
            MouseMove -= AIFloatingWindow_MouseMove;
            MouseLeftButtonUp -= AIFloatingWindow_MouseLeftButtonUp;

            if (!isDragging)
            {
                OpenChatWindow();
            }
        }

        private void CloseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Non-VIP users go through ShowAIFloatingWindow(false, false) and return early,
            // skipping the capture and handler cleanup below.
            if (!App.IsCurrentUserVip())
            {
                Program.CurrentApp.ShowAIFloatingWindow(false, false);
                return;
            }

            // Ends any press still in progress, so no capture or drag handlers stay active after
            // the ball is hidden.
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }

            MouseMove -= AIFloatingWindow_MouseMove;
            MouseLeftButtonUp -= AIFloatingWindow_MouseLeftButtonUp;
            isDragging = false;
            HidePrompt();
            Program.CurrentApp.HideAIFloatingWindow(true);
        }

        private void FloatBall_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (!App.IsCurrentUserVip())
            {
                // Marking the event handled stops the context menu from opening at all for non-VIP
                // users.
                e.Handled = true;
            }
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            closeMenuItem.Visibility = App.IsCurrentUserVip()
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        public void ShowPrompt(AiProactivePromptType type)
        {
            var prompt = AiProactivePromptInfo.Create(type);
            if (prompt == null) return;

            // Looks first at the cached field, then at any open prompt window, and creates one
            // only if neither exists. This keeps a single bubble shared across calls.
            if (!Helpers.WindowHelper.IsWindowExists(promptWindow))
            {
                promptWindow = Application.Current.Windows
                    .OfType<AIProactivePromptWindow>()
                    .FirstOrDefault();
            }

            if (!Helpers.WindowHelper.IsWindowExists(promptWindow))
            {
                promptWindow = new AIProactivePromptWindow();
            }

            promptWindow.ShowPrompt(prompt, this);
        }

        public void HidePrompt()
        {
            promptWindow?.Hide();
        }

        private void OpenChatWindow()
        {
            GeneralHelper.ReportButtonClickEvent("AI助手", "入口");
            SDTrackHelper.ReportAiAssistantClick("floating_window", "manual", "ai_floating_window");

            var existingWindow = Application.Current.Windows
                .OfType<AiChatWindow>()
                .FirstOrDefault();

            if (existingWindow != null)
            {
                if (existingWindow.WindowState == WindowState.Minimized)
                    existingWindow.WindowState = WindowState.Normal;
                PositionChatWindow(existingWindow);
                existingWindow.Activate();
                return;
            }

            var chatWindow = new AiChatWindow();
            PositionChatWindow(chatWindow);
            chatWindow.Show();
            chatWindow.Activate();
        }

        private void PositionChatWindow(AiChatWindow window)
        {
            var workArea = Helpers.WindowHelper.GetScreenWorkingArea(this);
            var windowWidth = Helpers.WindowHelper.GetRenderWidth(window);
            var windowHeight = Helpers.WindowHelper.GetRenderHeight(window);
            var ballWidth = Helpers.WindowHelper.GetRenderWidth(this);
            var ballHeight = Helpers.WindowHelper.GetRenderHeight(this);
            // If the ball's centre is in the right half of the work area, the chat window goes to
            // the ball's left with a 12 DIP gap; otherwise it goes to the right. Example: work
            // area 0–1920, Left 1816, ball width 60. The centre is 1846, which is at least 960, so
            // a 400-wide chat window gets 1816 - 400 - 12 = 1404.
            var targetLeft = Left + ballWidth / 2 >= workArea.Left + workArea.Width / 2
                ? Left - windowWidth - 12
                : Left + ballWidth + 12;
            // If the left placement would cross the left margin, the window flips to the right of
            // the ball. The next line pulls it back if it then overflows the right margin.
            if (targetLeft < workArea.Left + 12) targetLeft = Left + ballWidth + 12;
            if (targetLeft + windowWidth > workArea.Right - 12) targetLeft = workArea.Right - windowWidth - 12;
            // Centres the chat window vertically on the ball before clamping.
            var targetTop = Top + (ballHeight - windowHeight) / 2;

            window.Left = Clamp(targetLeft, workArea.Left + 12, workArea.Right - windowWidth - 12);
            window.Top = Clamp(targetTop, workArea.Top + 12, workArea.Bottom - windowHeight - 12);
        }

        private static double Clamp(double value, double min, double max)
        {
            // When the window is larger than the work area, max falls below min. Returning min
            // pins the window to the top or left margin instead of letting Math.Max and Math.Min
            // disagree.
            if (max < min) return min;
            return Math.Max(min, Math.Min(value, max));
        }

        protected override void OnClosed(EventArgs e)
        {
            HidePrompt();
            base.OnClosed(e);
        }

        private Point GetScreenPointInDip(Point localPoint)
        {
            // PointToScreen returns device pixels. TransformFromDevice converts them to DIPs so
            // they match Left and Top under DPI scaling. Without a composition target, the raw
            // pixel point is used as it is.
            var screenPoint = PointToScreen(localPoint);
            var source = PresentationSource.FromVisual(this);
            return source?.CompositionTarget == null
                ? screenPoint
                : source.CompositionTarget.TransformFromDevice.Transform(screenPoint);
        }
    }
}
