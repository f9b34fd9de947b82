/*
 * A tint window placed over a given rectangle, where strength sets the alpha of a fixed colour.
 * Once its native handle exists, it becomes a click-through overlay by adding extended window
 * styles. UpdateBounds and UpdateStrength can be called again later to move or re-tint the same
 * window.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using SuperDesktop.Interop;

namespace SuperDesktop.Views
{
    /// <summary>
    /// 护眼色温层，只绘制暖色遮罩，不拦截鼠标和键盘。
    /// </summary>
    public partial class EyeCareOverlayWindow : Window
    {
        private const int WS_EX_TRANSPARENT = 0x00000020;
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int WS_EX_LAYERED = 0x00080000;
        private const int WS_EX_NOACTIVATE = 0x08000000;

        public EyeCareOverlayWindow(Rectangle bounds, int strength)
        {
            InitializeComponent();
            UpdateBounds(bounds);
            UpdateStrength(strength);
            SourceInitialized += OnSourceInitialized;
        }

        public void UpdateBounds(Rectangle bounds)
        {
            Left = bounds.Left;
            Top = bounds.Top;
            Width = bounds.Width;
            Height = bounds.Height;
        }

        public void UpdateStrength(int strength)
        {
            byte alpha = StrengthToAlpha(strength);
            OverlayRoot.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(alpha, 0xFF, 0xB8, 0x5C));
        }

        private static byte StrengthToAlpha(int strength)
        {
            switch (strength)
            {
                case 1:
                    return 0x18;
                case 2:
                    return 0x28;
                case 3:
                    return 0x38;
                case 4:
                    return 0x48;
                case 5:
                    return 0x58;
                default:
                    // Strengths 1 to 5 raise the alpha in equal steps of 0x10. Any other value,
                    // including 0 or a negative number, falls back to the level-2 alpha.
                    return 0x28;
            }
        }

        private void OnSourceInitialized(object sender, EventArgs e)
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            int exStyle = User32.GetWindowLong(handle, GWL.EXSTYLE);
            // LAYERED with TRANSPARENT lets mouse input pass through, TOOLWINDOW keeps the window
            // off the taskbar, and NOACTIVATE stops it taking focus. This runs in
            // SourceInitialized because the handle does not exist before then.
            exStyle |= WS_EX_TRANSPARENT | WS_EX_TOOLWINDOW | WS_EX_LAYERED | WS_EX_NOACTIVATE;
            User32.SetWindowLong(handle, GWL.EXSTYLE, (IntPtr)exStyle);
        }
    }
}
