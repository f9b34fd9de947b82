/*
 * Scales its child through a LayoutTransform so that layout size follows the screen rather than
 * the system DPI setting. The transform is rebuilt on load and whenever WPF reports a DPI change.
 * When ScaleWithScreenResolution is on, it is also rebuilt when the owning window moves onto a
 * screen whose bounds differ from those cached by the last scale computation. Unloading removes
 * the LocationChanged handler that loading added.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace SuperDesktop.Views
{
    /// <summary>
    /// DPI装饰器。1920x1080下倍率为1，大屏幕时按窗口所在屏幕等比放大UI。
    /// </summary>
    internal sealed class DpiDecorator : System.Windows.Controls.Decorator
    {
        /// <summary>大屏等比缩放的基准分辨率宽度。</summary>
        private const double BaseScreenWidth = 1920;

        /// <summary>大屏等比缩放的基准分辨率高度。</summary>
        private const double BaseScreenHeight = 1080;

        /// <summary>所属窗口，用于监听跨屏移动。</summary>
        private Window window;

        /// <summary>
        /// 当前屏幕分辨率。只有分辨率变化时才重建变换，避免普通窗口移动触发大量重排。
        /// </summary>
        private System.Drawing.Rectangle screenBounds;

        /// <summary>
        /// 是否按屏幕分辨率进行大屏等比缩放。
        /// </summary>
        public bool ScaleWithScreenResolution { get; set; }

        /// <summary>
        /// 初始化 <see cref="DpiDecorator"/>。
        /// </summary>
        public DpiDecorator()
        {
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        /// <summary>
        /// 当DPI发生改变时调用
        /// </summary>
        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            base.OnDpiChanged(oldDpi, newDpi);
            ResetScaleTransform();
        }

        /// <summary>
        /// 设置图层比例变换
        /// </summary>
        private void ResetScaleTransform()
        {
            PresentationSource source = PresentationSource.FromVisual(this);
            // Before the decorator is attached to a presentation source there is no device
            // transform to read, so the call does nothing here; OnLoaded calls it again once the
            // decorator is attached.
            if (source == null || source.CompositionTarget == null)
                return;
            Matrix dpi = source.CompositionTarget.TransformToDevice;
            // Example: a 3840x2160 screen at 150% system scaling gives screenScale 2 and M11 1.5,
            // so the transform is 2 / 1.5 ≈ 1.33. With screen scaling off the transform is 1 /
            // 1.5, which cancels the DPI factor.
            double screenScale = ScaleWithScreenResolution ? GetScreenScale() : 1;

            // 1920x1080（屏幕缩放 100%）下显式保持原始尺寸。
            // 其它分辨率下，目标倍率 = 系统DPI倍率 × 大屏等比倍率；
            // 反向除去 WPF 已应用的系统DPI倍率，避免 DPI 和大屏倍率叠加。
            ScaleTransform scale = new ScaleTransform(
                screenScale / dpi.M11,
                screenScale / dpi.M22);

            if (scale.CanFreeze)
                scale.Freeze();
            this.LayoutTransform = scale;
        }

        /// <summary>根窗口加载完成后启用屏幕级UI缩放。</summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            window = Window.GetWindow(this);
            if (ScaleWithScreenResolution && window != null)
                window.LocationChanged += Window_LocationChanged;
            ResetScaleTransform();
        }

        /// <summary>释放窗口事件关联。</summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (window != null)
                window.LocationChanged -= Window_LocationChanged;
            window = null;
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            System.Drawing.Rectangle currentBounds = GetCurrentScreen().Bounds;
            if (currentBounds == screenBounds)
                return;
            ResetScaleTransform();
        }

        private double GetScreenScale()
        {
            System.Drawing.Rectangle bounds = GetCurrentScreen().Bounds;
            // The bounds are cached only here, so Window_LocationChanged compares against the
            // screen used for the last computed scale.
            screenBounds = bounds;
            double widthScale = bounds.Width / BaseScreenWidth;
            double heightScale = bounds.Height / BaseScreenHeight;
            // Taking the smaller ratio keeps the UI within both dimensions, and the floor of 1
            // means smaller screens are never shrunk. For example, 1280x720 gives 0.67 and stays
            // at 1, and 2560x1080 gives min(1.33, 1) = 1.
            return Math.Max(1, Math.Min(widthScale, heightScale));
        }

        private System.Windows.Forms.Screen GetCurrentScreen()
        {
            IntPtr handle = window == null
                ? IntPtr.Zero
                : new WindowInteropHelper(window).Handle;
            return handle == IntPtr.Zero
                ? System.Windows.Forms.Screen.PrimaryScreen
                : System.Windows.Forms.Screen.FromHandle(handle);
        }
    }
}
