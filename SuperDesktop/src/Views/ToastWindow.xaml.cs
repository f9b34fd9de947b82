/*
 * Shows a message in a small window that fades in to 0.8 opacity over one second, waits, fades out
 * over one second, and then closes itself. The timer starts in the constructor, so the wait
 * includes the fade-in: with showTimer 3, the fade-in ends at 1s, the fade-out starts at 3s and
 * the window closes at about 4s. ShowToast creates and shows the toast, then places it relative to
 * the owner window.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace SuperDesktop.Views
{
    /// <summary>
    /// ToastWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ToastWindow : System.Windows.Window
    {
        public ToastWindow(string message, double showTimer = 3)
        {
            InitializeComponent();
            messageTextBlock.Text = message;

            // 首次加载：从0淡入到0.8
            var fadeInAnimation = new DoubleAnimation(0, 0.8, TimeSpan.FromSeconds(1));
            this.BeginAnimation(OpacityProperty, fadeInAnimation);


            // 创建一个 DispatcherTimer，用于在显示一段时间后开始淡出
            var timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(showTimer); // 设置显示时间
            timer.Tick += (s, e) =>
            {
                // Stopping the timer makes the tick run only once; otherwise the fade-out would
                // start again on every interval.
                timer.Stop();
                // 启动淡出动画并在完成后关闭窗口
                StartFadeOut();
            };

            timer.Start();
        }

        private void StartFadeOut()
        {
            // 淡出：从0.8到0
            var fadeOutAnimation = new DoubleAnimation(0.8, 0, TimeSpan.FromSeconds(1));

            // 关闭窗口
            fadeOutAnimation.Completed += (s, e) => Close();

            this.BeginAnimation(OpacityProperty, fadeOutAnimation);
        }
        public static void ShowToast(string message, Window owner, double showTimer = 3)
        {
            var toastWindow = new ToastWindow(message, showTimer);
            // The toast is shown before it is positioned, so that its ActualWidth and ActualHeight
            // can be used below.
            toastWindow.Show();
            // 显示在父窗口顶部1/3处，水平居中
            double parentWidth = owner.ActualWidth;
            double parentHeight = owner.ActualHeight;
            double parentTop = owner.Top;
            double parentLeft = owner.Left;

            toastWindow.Left = parentLeft + (parentWidth - toastWindow.ActualWidth) / 2;
            // The toast's center is placed one third of the way down the owner. For example, with
            // owner Top 100, owner height 600 and toast height 60, Top = 100 + 200 - 30 = 270.
            toastWindow.Top = parentTop + parentHeight * 1.0 / 3 - toastWindow.ActualHeight / 2;
        }
    }
}
