/*
 * Classifies screen sizes by pixel count, computes wallpaper scale factors from screen size and
 * DPI, and wraps Win32 calls for DPI lookup and window placement. AllScreens is captured once in
 * the static constructor, so GetScreenResolution sees the screens present when the class was first
 * used. Both ScaleRatio overloads take the larger of the width and height ratios, so a wallpaper
 * scaled by that factor covers the screen along both axes.
 */
using Netpower.Common;
using PInvoke;
using SuperDesktop.Enums;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using User32 = PInvoke.User32;

namespace SuperDesktop.Helpers
{
    public static class ResolutionHelper
    {
        public static Screen[] AllScreens;
        public static Screen CurrentScreen;
        public const int MDT_EFFECTIVE_DPI = 0;

        [DllImport("user32.dll")]
        private static extern int GetDpiForWindow(IntPtr hmonitor);

        static ResolutionHelper()
        {
            AllScreens = Screen.AllScreens;
        }

        /// <summary>
        /// Thresholds are compared with strict greater-than: 1920 × 1080 = 2073600 does not exceed
        /// 2073600 but exceeds 921600, giving _1080P; 2560 × 1440 = 3686400 gives _2K. Both of the
        /// first two branches return _4K.
        /// </summary>
        public static ResolutionType GetResolutionType(int width, int height)
        {
            var pix = width * height;
            if (pix > 8294400)
            {
                return ResolutionType._4K;
            }
            else if (pix > 3686400)
            {
                return ResolutionType._4K;
            }
            else if (pix > 2073600)
            {
                return ResolutionType._2K;
            }
            else if (pix > 921600)
            {
                return ResolutionType._1080P;
            }
            else if (pix > 230400)
            {
                return ResolutionType._720P;
            }
            else
            {
                return ResolutionType._360P;
            }
        }

        public static ResolutionType GetScreenResolution()
        {
            // Starting at _1080P means the result is never below it, and an empty screen list
            // returns _1080P.
            var maxScreenType = ResolutionType._1080P;
            foreach (var screen in AllScreens)
            {
                var resolutionType = GetResolutionType(screen.Bounds.Width, screen.Bounds.Height);
                // Compares the enum values numerically, keeping the largest class found.
                if (resolutionType > maxScreenType)
                    maxScreenType = resolutionType;
            }
            return maxScreenType;
        }

        /// <summary>
        /// 计算壁纸缩放系数
        /// </summary>
        /// <param name="width">壁纸宽度</param>
        /// <param name="height">壁纸高度</param>
        /// <returns></returns>
        public static double ScaleRatio(double width, double height)
        {
            // Converts the primary screen's size from 96-dpi units to physical pixels; at 144 dpi,
            // a 1920 width becomes 1920 * 144 / 96 = 2880, all in integer arithmetic before
            // dividing by the double wallpaper size. A 1920 × 1080 wallpaper then gets ratios 1.5
            // and 1.5.
            var dpi = GetDpiForSystem();
            var realW = (int)SystemParameters.PrimaryScreenWidth * dpi / 96;
            var realH = (int)SystemParameters.PrimaryScreenHeight * dpi / 96;
            var wRatio = realW / width;
            var hRatio = realH / height;
            var useR = Math.Max(wRatio, hRatio);
            return useR;
        }

        public static double ScaleRatio(double width, double height, Screen screen, IntPtr hwnd)
        {
            double dpi;
            // The primary screen's Bounds are used as-is; for other screens Bounds are divided by
            // the system scale, so at 144 dpi a width of 3840 becomes 2560.
            dpi = screen.Primary ? 1 : GetDpiForSystem() / 96.0;

            int realW = (int)(screen.Bounds.Width / dpi);
            int realH = (int)(screen.Bounds.Height / dpi);

            var wRatio = realW / width;
            var hRatio = realH / height;
            var useR = Math.Max(wRatio, hRatio);
            return useR;
        }

        public static int GetDpiForSystem()
        {
            return User32.GetDpiForSystem();
        }

        public static int GetDpiForWindowHandle(IntPtr hwnd)
        {
            return GetDpiForWindow(hwnd);
        }

        /// <summary>
        /// 修改窗口大小
        /// </summary>
        /// <param name="w"></param>
        /// <param name="h"></param>
        public static void ChangeWindowSize(IntPtr hwnd, int w, int h)
        {
            // The flags omit SWP_NOMOVE and SWP_NOZORDER, so the window also moves to (0, 0) and,
            // with IntPtr.Zero as the insert-after handle, goes to the top of the z-order.
            User32.SetWindowPos(hwnd, IntPtr.Zero, 0, 0, w, h,
                User32.SetWindowPosFlags.SWP_FRAMECHANGED | User32.SetWindowPosFlags.SWP_SHOWWINDOW);
        }

        /// <summary>
        /// 修改窗口大小
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        public static void ChangeWindowSize(IntPtr hwnd, int x, int y, int w, int h)
        {
            User32.SetWindowPos(hwnd, IntPtr.Zero, x, y, w, h,
                User32.SetWindowPosFlags.SWP_FRAMECHANGED | User32.SetWindowPosFlags.SWP_SHOWWINDOW);
        }

        /// <summary>
        /// 求最大公约数(Greatest Common Divisor)
        /// </summary>
        /// <param name="a">值一</param>
        /// <param name="b">值二</param>
        /// <returns></returns>
        private static int GetGreatestCommonDivisor(int a, int b)
        {
            // Euclid's algorithm: for 1920 and 1080 the remainders run 840, 240, 120, 0, returning
            // 120.
            while (b != 0)
            {
                int tempB = b;
                b = a % b;     //求余赋给b，将原b作为新的除数
                a = tempB; //将原b作为新的被除数  
            }
            return a;
        }
    }
}
