/*
 * Places WPF windows into the desktop window hierarchy and keeps them sized to the monitors.
 * Several helpers share one pattern: if the HWND does not exist yet, the change waits for
 * SourceInitialized, since WindowInteropHelper.Handle is zero before then. The icon-layer path
 * gets the SHELLDLL_DefView window from GetShellDLLDefViewHandle, reparents the window into it and
 * stretches it over the combined working area, redoing this whenever SystemParameters.WorkArea
 * changes. The wallpaper path reparents into a WorkerW or Progman instead. Conversion helpers turn
 * device-pixel screen rectangles into WPF DIPs through the window's composition-target transform.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using SuperDesktop.Interop;
using Point = System.Windows.Point;
using Screen = System.Windows.Forms.Screen;
using SystemInformation = System.Windows.Forms.SystemInformation;

namespace SuperDesktop.Helpers
{
    /// <summary>
    /// SuperDesktop窗口工具类 - Windows桌面窗口集成和层级管理
    /// 
    /// 【核心功能】
    /// - 将窗口嵌入桌面图标层（SHELLDLL_DefView）
    /// - 将窗口嵌入桌面壁纸层：Win10及以上设置为WorkerW的子窗口，否则设置为Progman的子窗口
    /// - 多显示器环境下的窗口定位和尺寸调整
    /// - AltTab可见性控制
    /// - 窗口激活行为管理和始终置底
    /// - DPI感知的坐标转换
    /// </summary>
    public static class WindowHelper
    {
        private const uint WS_EX_TOOLWINDOW = 0x00000080;
        private const int WM_SPAWN_WORKER = 0x052C;
        private const int SMTO_NORMAL = 0x0;
        private const int SPI_SETCLIENTAREAANIMATION = 0x1043;
        private const int HWND_BOTTOM = 1;       // 底层
        private const int WM_WINDOWPOSCHANGING = 0x0046;
        private const uint WS_EX_NOACTIVATE = 0x08000000;//不接受焦点
        private const int WS_EX_TRANSPARENT = 0x00000020;
        private const int WS_CHILD = 0x40000000; // 子窗口
        private const int WS_POPUP = unchecked((int)0x80000000L); // 弹出窗口

        /// <summary>
        /// 设置windows窗体为桌面图标显示层
        /// </summary>
        public static void SetToDesktopLayer()
        {
        }

        /// <summary>
        /// 判断窗口是否存在
        /// </summary>
        public static bool IsWindowExists(Window window)
        {
            // A window whose HWND has not been created yet counts as not existing; IsWindow then
            // checks that the handle still refers to a live window.
            if (window == null) return false;
            IntPtr handle = new WindowInteropHelper(window).Handle;
            if (handle == IntPtr.Zero) return false;
            return User32.IsWindow(handle);
        }

        /// <summary>
        /// 判断是否有某个窗口是最大化的（覆盖了桌面）
        /// </summary>
        public static bool IsAnyWindowMaximized()
        {
            var desktopHandle = Windows.Win32.Api.GetDesktopWindow();
            if (desktopHandle == IntPtr.Zero) return false;
            //判断前台窗口
            var hTopWindow = Windows.Win32.Api.GetForegroundWindow();
            // The desktop window itself is never counted as maximized.
            if (hTopWindow != desktopHandle && User32.IsZoomed(hTopWindow))
            {
                return true;
            }

            //否则遍历其他所有可见窗口
            var hWnd = IntPtr.Zero;
            while (true)
            {
                // With the desktop as parent and a null class and title, FindWindowEx walks the
                // top-level windows, each call continuing after the previous hWnd until it returns
                // zero.
                hWnd = User32.FindWindowEx(desktopHandle, hWnd, null, null);
                if (hWnd == IntPtr.Zero) break;
                bool isZoomed = User32.IsZoomed(hWnd);
                bool isVisible = User32.IsWindowVisible(hWnd);
                // A maximized window that is hidden does not count.
                if (isZoomed && isVisible)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsForegroundWindowFullScreen()
        {
            try
            {
                IntPtr hwnd = User32.GetForegroundWindow();
                // Desktop, shell, hidden and minimized foreground windows are never treated as
                // full screen.
                if (hwnd == IntPtr.Zero
                    || hwnd == User32.GetDesktopWindow()
                    || hwnd == User32.GetShellWindow()
                    || !User32.IsWindowVisible(hwnd)
                    || User32.IsIconic(hwnd))
                    return false;
                if (!User32.GetWindowRect(hwnd, out RECT winRect))
                    return false;
                // Compares against the monitor's full bounds, not its working area, with a 2-pixel
                // tolerance on each edge. A window at (0, 0, 1920, 1080) on a 1920 by 1080 monitor
                // matches; one sized to a working area above a taskbar does not.
                Rectangle screen = Screen.FromHandle(hwnd).Bounds;
                return Math.Abs(winRect.left - screen.Left) <= 2
                    && Math.Abs(winRect.top - screen.Top) <= 2
                    && Math.Abs(winRect.right - screen.Right) <= 2
                    && Math.Abs(winRect.bottom - screen.Bottom) <= 2;
            }
            catch
            {
                // Any exception is reported as not full screen.
                return false;
            }
        }

        /// <summary>
        /// 设置窗口在Alt+Tab中可见
        /// </summary>
        public static void SetAltTabVisible(Window window, bool visible)
        {
            var helper = new WindowInteropHelper(window);

            if (helper.Handle != IntPtr.Zero)
                ApplyAltTabVisibility(visible);
            else
                window.SourceInitialized += (_, _) => ApplyAltTabVisibility(visible);

            void ApplyAltTabVisibility(bool visible)
            {
                // Tool windows are left out of Alt+Tab, so hiding sets WS_EX_TOOLWINDOW and
                // showing clears it; the other extended style bits are kept.
                uint exStyle = (uint)User32.GetWindowLong(helper.Handle, GWL.EXSTYLE);
                if (visible)
                    exStyle &= ~WS_EX_TOOLWINDOW;
                else
                    exStyle |= WS_EX_TOOLWINDOW;

                User32.SetWindowLong(helper.Handle, GWL.EXSTYLE, new IntPtr(exStyle));
            }
        }

        public static void SetNoActivate(Window window)
        {
            var helper = new WindowInteropHelper(window);

            if (helper.Handle != IntPtr.Zero)
                ApplyNoActivate();
            else
                window.SourceInitialized += (_, _) => ApplyNoActivate();

            void ApplyNoActivate()
            {
                uint exStyle = (uint)User32.GetWindowLong(helper.Handle, GWL.EXSTYLE);
                // Only sets the bit; the other extended styles are preserved.
                exStyle |= WS_EX_NOACTIVATE;

                User32.SetWindowLong(helper.Handle, GWL.EXSTYLE, new IntPtr(exStyle));
            }
        }

        /// <summary>
        /// 获取桌面图标（SHELLDLL_DefView）的窗口句柄
        /// 这个句柄集成桌面背景和桌面图标在一起
        /// </summary>
        private static IntPtr GetShellDLLDefViewHandle()
        {// Progman
            // Returns zero when Progman is not found. The spawn message is sent before the icon
            // view is looked up.
            var hProgman = Windows.Win32.Api.FindWindow("Progman", "Program Manager");
            if (hProgman != IntPtr.Zero)
            {
                // 发送0x52C消息
                Task.Run(async () =>
                {
                    // Up to three attempts, each waiting at most 1000 ms for Progman to reply,
                    // with a 1-second pause after a failed attempt. A non-zero SendMessageTimeout
                    // result means success. Wait() blocks the caller until this ends, so the worst
                    // case is about six seconds.
                    for (var i = 0; i < 3; i++)
                    {
                        var handle = User32.SendMessageTimeout(
                            hProgman, WM_SPAWN_WORKER,
                            IntPtr.Zero, IntPtr.Zero,
                            SMTO_NORMAL, 1000,
                            out var _);
                        if (IntPtr.Zero != handle)
                        {
                            break;
                        }

                        await Task.Delay(1000);
                    }
                }).Wait();

                // First looks for the icon view directly under Progman.
                var shellDllDefView = User32.FindWindowEx(hProgman, IntPtr.Zero, "SHELLDLL_DefView", null);

                if (shellDllDefView == IntPtr.Zero)
                {
                    //如果找不到SHELLDLL_DefView的窗口句柄则遍历他的父窗口下的所有子窗口取获取图标窗口句柄在win10的win+tab和win+D的时候需要考虑那种情况
                    var hDesktop = Windows.Win32.Api.GetDesktopWindow();
                    IntPtr hWorkerW = IntPtr.Zero;

                    // Otherwise walks the top-level WorkerW windows in order until one hosts
                    // SHELLDLL_DefView. The loop also stops when the WorkerW list runs out,
                    // leaving zero.
                    do
                    {
                        hWorkerW = User32.FindWindowEx(hDesktop, hWorkerW, "WorkerW", null);
                        shellDllDefView = User32.FindWindowEx(hWorkerW, IntPtr.Zero, "SHELLDLL_DefView", null);
                    } while (shellDllDefView == IntPtr.Zero && hWorkerW != IntPtr.Zero);
                }
                else
                {
                    // Runs only when the icon view sat directly under Progman. It turns
                    // client-area animation on, writes it to the user profile and broadcasts the
                    // change.
                    User32.SystemParametersInfo(SPI_SETCLIENTAREAANIMATION, 0, true, SPIF.UPDATEINIFILE | SPIF.SENDCHANGE);
                }

                return shellDllDefView;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// 调整并移动窗口，以DPI相关清除表示窗口大小和位置
        /// </summary>
        public static void ResizeAndMoveWindow(Window window, Rectangle rect)
        {
            // Restores a maximized or minimized window first so its state does not override the
            // explicit bounds.
            window.WindowState = WindowState.Normal;
            if (Screen.AllScreens.Length > 1)
            {
                // 多屏时转换为相对于虚拟屏幕左上角的坐标
                rect.X = rect.X - SystemInformation.VirtualScreen.Left;
                rect.Y = rect.Y - SystemInformation.VirtualScreen.Top;
            }

            IntPtr handle = new WindowInteropHelper(window).Handle;
            // Arguments are device pixels, and a repaint is requested.
            User32.MoveWindow(handle, rect.X, rect.Y, rect.Width, rect.Height, true);
        }

        public static void ResizeAndMoveWindowInVirtualScreen(Window window, Rectangle rect)
        {
            window.WindowState = WindowState.Normal;

            IntPtr handle = new WindowInteropHelper(window).Handle;
            // Same as ResizeAndMoveWindow but without the virtual-screen shift, whatever the
            // monitor count.
            User32.MoveWindow(handle, rect.X, rect.Y, rect.Width, rect.Height, true);
        }

        public static Rectangle GetAllScreensWorkingArea()
        {
            // Bounding box of all working areas, which can include space no monitor covers.
            // Example: areas (0, 0, 1920, 1040) and (1920, 0, 1280, 984) give (0, 0, 3200, 1040).
            var areas = Screen.AllScreens.Select(screen => screen.WorkingArea).ToArray();

            if (areas.Length == 0) return SystemInformation.WorkingArea;

            return Rectangle.FromLTRB(areas.Min(area => area.Left), areas.Min(area => area.Top), areas.Max(area => area.Right), areas.Max(area => area.Bottom));
        }

        public static Screen GetScreenFromWindow(Window? window)
        {
            // With no window the primary screen is used, falling back to the first screen.
            if (window == null)
                return Screen.PrimaryScreen ?? Screen.AllScreens.FirstOrDefault()!;

            var center = GetWindowCenterInDevicePixels(window);
            // Screen.FromPoint returns the nearest screen when the center lies outside every
            // monitor.
            return Screen.FromPoint(new System.Drawing.Point((int)Math.Round(center.X), (int)Math.Round(center.Y)));
        }

        public static Rect GetScreenWorkingArea(Window window)
        {
            var screen = GetScreenFromWindow(window);
            var area = screen?.WorkingArea ?? SystemInformation.WorkingArea;
            return DeviceRectToDip(window, area);
        }

        public static Rect GetPrimaryScreenWorkingArea(Window window)
        {
            var screen = Screen.PrimaryScreen ?? Screen.AllScreens.FirstOrDefault()!;
            var area = screen?.WorkingArea ?? SystemInformation.WorkingArea;
            return DeviceRectToDip(window, area);
        }

        public static Rect DeviceRectToDipRelativeToPrimary(Window window, Rectangle rect)
        {
            var primaryArea = Screen.PrimaryScreen?.WorkingArea ?? SystemInformation.WorkingArea;
            return DeviceRectToDipRelativeToPrimary(window, rect, primaryArea);
        }

        public static Rect DeviceRectToDipRelativeToPrimary(Window window, Rectangle rect, Rectangle primaryArea)
        {
            // Moves the origin to the primary working area's top-left before converting. With the
            // primary area at (0, 40), a rect at (100, 140) becomes (100, 100) in device pixels.
            var relative = Rectangle.FromLTRB(
                rect.Left - primaryArea.Left,
                rect.Top - primaryArea.Top,
                rect.Right - primaryArea.Left,
                rect.Bottom - primaryArea.Top);
            return DeviceRectToDip(window, relative);
        }

        public static Rect DeviceRectToDip(Window window, Rectangle rect)
        {
            // Without a presentation source the identity matrix is used, so the rect comes back in
            // device pixels unchanged. At 150% scaling, device (0, 0)-(1920, 1080) becomes (0,
            // 0)-(1280, 720).
            var transformFromDevice = PresentationSource.FromVisual(window)?.CompositionTarget?.TransformFromDevice
                                      ?? System.Windows.Media.Matrix.Identity;
            var topLeft = transformFromDevice.Transform(new Point(rect.Left, rect.Top));
            var bottomRight = transformFromDevice.Transform(new Point(rect.Right, rect.Bottom));
            return new Rect(topLeft, bottomRight);
        }

        public static double GetRenderWidth(Window window)
        {
            // ActualWidth stays zero until layout has run, so the requested Width is used next,
            // then MinWidth, which may itself be zero.
            if (window.ActualWidth > 0)
                return window.ActualWidth;

            return (!double.IsNaN(window.Width) && window.Width > 0) ? window.Width : window.MinWidth;
        }

        public static double GetRenderHeight(Window window)
        {
            // Same fallback order as GetRenderWidth.
            if (window.ActualHeight > 0)
                return window.ActualHeight;

            return (!double.IsNaN(window.Height) && window.Height > 0) ? window.Height : window.MinHeight;
        }

        private static Point GetWindowCenterInDevicePixels(Window window)
        {
            var width = GetRenderWidth(window);
            var height = GetRenderHeight(window);

            try
            {
                // PointToScreen throws InvalidOperationException when the window is not connected
                // to a PresentationSource. The fallback maps Left/Top plus half the size through
                // TransformToDevice, which becomes the identity when there is no source.
                return window.PointToScreen(new Point(width / 2, height / 2));
            }
            catch (InvalidOperationException)
            {
                var transformToDevice = PresentationSource.FromVisual(window)?.CompositionTarget?.TransformToDevice
                                        ?? System.Windows.Media.Matrix.Identity;
                return transformToDevice.Transform(new Point(window.Left + width / 2, window.Top + height / 2));
            }
        }

        public static void RefreshDesktopIconLayerWindow(Window window)
        {
            if (!IsWindowExists(window)) return;

            var shellDllDefView = GetShellDLLDefViewHandle();
            if (shellDllDefView != IntPtr.Zero)
            {
                var desktopIconWinWindow = new WindowInteropHelper(window).Handle;
                // Reparenting into the icon view places the window among the desktop icons; when
                // the view is not found, only the resize happens.
                User32.SetParent(desktopIconWinWindow, shellDllDefView);
            }
            ResizeAndMoveWindow(window, GetAllScreensWorkingArea());
        }

        // 将窗口嵌入到桌面图标层
        public static void EmbedToDesktopIconLayer(Window window)
        {
            var helper = new WindowInteropHelper(window);

            if (helper.Handle != IntPtr.Zero)
                ApplyLayer();
            else
                window.SourceInitialized += (_, _) => ApplyLayer();

            // 当显示器工作区发生变化时(如新增了显示器），重新调整下窗口大小和位置，保证覆盖整个桌面
            System.ComponentModel.PropertyChangedEventHandler onWorkAreaChanged = (_, e) =>
            {
                // StaticPropertyChanged fires for many SystemParameters properties; only WorkArea
                // changes are acted on.
                if (e.PropertyName != nameof(SystemParameters.WorkArea)) return;

                RefreshDesktopIconLayerWindow(window);
            };
            SystemParameters.StaticPropertyChanged += onWorkAreaChanged;
            // The handler sits on a static event, which would otherwise keep the window referenced
            // after it closes. Each call to this method adds another subscription.
            window.Closed += (_, _) => SystemParameters.StaticPropertyChanged -= onWorkAreaChanged;

            void ApplyLayer()
            {
                RefreshDesktopIconLayerWindow(window);
            }
        }

        public static void EmbedToDesktopWallpaperLayer(Window window)
        {
            window.IsVisibleChanged += (_, _) =>
            {
                // The handler runs on every visibility change but acts only when the window
                // becomes hidden.
                if (window.IsVisible == false)
                {
                    LibVlcRelated.WallpaperDesktopHelper.RefreshWallpaper(null);
                }
            };

            var helper = new WindowInteropHelper(window);

            if (helper.Handle != IntPtr.Zero)
                ApplyLayer();
            else
                window.SourceInitialized += (_, _) => ApplyLayer();

            void ApplyLayer()
            {
                // On Windows 10 and later the window goes into the WorkerW that follows the icon
                // view's parent in the top-level list, because FindWindowEx with a child-after
                // handle returns the next match. Nothing is reparented when the icon view is not
                // found.
                if (App.Config.OsType == Models.OsType.Win10OrLater)
                {
                    var shellDllDefView = GetShellDLLDefViewHandle();
                    if (shellDllDefView != IntPtr.Zero)
                    {
                        var workerW = User32.GetParent(shellDllDefView);
                        workerW = User32.FindWindowEx(IntPtr.Zero, workerW, "WorkerW", null);
                        User32.SetParent(helper.Handle, workerW);
                    }
                }
                else
                {
                    // On older systems the window becomes a child of Progman, found by class name
                    // alone.
                    var hProgman = Windows.Win32.Api.FindWindow("Progman", null);
                    User32.SetParent(helper.Handle, hProgman);
                }
            }
        }

        public static nint FindWindowByTitle(string targetWindowTitle)
        {
            nint targetWindowHandle = IntPtr.Zero;

            User32.EnumWindows((hWnd, lParam) =>
            {
                // Capacity is the title length plus one for the terminating null that
                // GetWindowText writes.
                var windowTitleSb = new StringBuilder(User32.GetWindowTextLength(hWnd) + 1);
                User32.GetWindowText(hWnd, windowTitleSb, windowTitleSb.Capacity);

                // Exact, case-sensitive comparison. Returning false stops the enumeration at the
                // first match in EnumWindows order, and zero is returned if nothing matches.
                if (windowTitleSb.ToString() == targetWindowTitle)
                {
                    targetWindowHandle = hWnd;
                    return false;
                }

                return true;
            }, IntPtr.Zero);

            return targetWindowHandle;
        }

        public static void SetAlwaysOnBottom(Window window)
        {
            var helper = new WindowInteropHelper(window);

            if (helper.Handle != IntPtr.Zero)
                ApplyAlwaysOnBottom();
            else
                window.SourceInitialized += (_, _) => ApplyAlwaysOnBottom();

            void ApplyAlwaysOnBottom()
            {
                // Sends the window to the bottom of the z-order once, without moving, resizing or
                // activating it; the hook then keeps it there.
                User32.SetWindowPos(helper.Handle, new IntPtr(HWND_BOTTOM), 0, 0, 0, 0, SWP.NOSIZE | SWP.NOMOVE | SWP.NOACTIVATE);
                HwndSource src = HwndSource.FromHwnd(helper.Handle);
                src.AddHook(WndProc);
                // The hook is removed on Closing, before the HWND is destroyed.
                window.Closing += (_, _) => src.RemoveHook(WndProc);
            }
        }

        internal static IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_WINDOWPOSCHANGING)
            {
                var windowPos = (WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));
                // Adding SWP_NOZORDER to every pending position change keeps the current z-order,
                // so nothing can raise the window, while position and size still change.
                windowPos.flags |= SWP.NOZORDER;
                // The edited struct is written back into the message's buffer, which Windows reads
                // after the hook returns. handled stays false, so WPF's own processing continues.
                Marshal.StructureToPtr(windowPos, lParam, false);
            }
            return IntPtr.Zero;
        }
    }
}
