/*
 * Queries and reshapes top-level windows through Win32 calls for a desktop-enhancement UI. The
 * occupancy checks (foreground full screen, visible maximized, and a per-screen map) share
 * IsUserVisibleMaximized and IsWindowCloaked, so every test applies the same visibility rules.
 * Embedding finds the icon host through GetShellDLLDefViewHandle, which can block while it asks
 * Progman to spawn a WorkerW, then reparents the WPF window and sizes it in device pixels. The DIP
 * helpers convert screen rectangles back to WPF units. Style setters wait for SourceInitialized
 * when the HWND does not exist yet, and the diagnostics use their own P/Invoke set to build text
 * snapshots.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using SuperDesktop.Interop;
using SuperDesktop.LibVlcRelated;
using SuperDesktop.Models;
using Microsoft.Extensions.Configuration;
using System.Runtime.InteropServices;
using Windows.Win32;
using Windows.Win32.Foundation;
using System.Runtime.Versioning;
using System.Text;
using System.Collections.Generic;

namespace SuperDesktop.Helpers
{
    public static class WindowHelper
    {
        private const uint WS_EX_TOOLWINDOW = 0x80u;
        /// <summary>
        /// Read once when the type initializes. The full-screen check compares a window's owning
        /// process id with it to skip this app's own windows, and DescribeWindow uses it to tag
        /// them OWN.
        /// </summary>
        private static readonly int CurrentProcessId = Process.GetCurrentProcess().Id;
        private const int WM_SPAWN_WORKER = 1324;
        private const int SMTO_NORMAL = 0;
        private const int SPI_SETCLIENTAREAANIMATION = 4163;
        private const int DWMWA_CLOAKED = 14;
        private const int WS_CHILD = 1073741824;
        private const int WS_POPUP = -2147483648;


        [DllImport("dwmapi.dll", PreserveSig = true)]
        private static extern int DwmGetWindowAttribute(IntPtr hwnd, int attribute, out int value, int size);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder className, int maxCount);

        public static void SetToDesktopLayer()
        {

        }


        /// <summary>
        /// Returns false for a null window, for a window whose HWND is not created yet (Handle is
        /// zero before SourceInitialized), and for a handle the system no longer recognizes.
        /// </summary>
        public static bool IsWindowExists(Window window)
        {
            if (window == null) return false;
            var hwnd = new WindowInteropHelper(window).Handle;
            if (hwnd == IntPtr.Zero) return false;
            return User32.IsWindow(hwnd);
        }

        /// <summary>
        /// Uses the same search and visibility rules as FindVisibleMaximizedWindow; only whether a
        /// handle was found matters.
        /// </summary>
        public static bool IsAnyWindowMaximized()
        {
            return FindVisibleMaximizedWindow() != IntPtr.Zero;
        }

        /// <summary>
        /// 寻找"存在感"的最大化窗口：既要DWM报未cloak(排除Win11虚拟桌面背后的常驻最大化窗口),
        /// 也要排除最小化进任务栏/托盘的窗口。
        /// 优先检查前台窗口(用户正在用的那个)。
        /// </summary>
        public static nint FindVisibleMaximizedWindow()
        {
            var desktopWindow = Api.GetDesktopWindow();
            if ((nint)desktopWindow == IntPtr.Zero) return IntPtr.Zero;

            var foregroundWindow = Api.GetForegroundWindow();
            if (foregroundWindow != desktopWindow && IsUserVisibleMaximized((nint)foregroundWindow))
            {
                return (nint)foregroundWindow;
            }

            IntPtr hWnd = IntPtr.Zero;
            // FindWindowEx with the desktop as parent returns top-level windows. Passing the
            // previous hit as childAfter steps to the next one, a zero result ends the walk, and
            // the first window that passes is returned.
            while ((hWnd = User32.FindWindowEx((nint)desktopWindow, hWnd, null, null)) != IntPtr.Zero)
            {
                if (IsUserVisibleMaximized(hWnd)) return hWnd;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// 获取被全屏前台窗口/可见最大化窗口占用的屏幕(设备名 → 命中原因及窗口)。
        /// </summary>
        public static Dictionary<string, string> GetOccupiedScreens(bool includeFullScreen, bool includeMaximized)
        {
            // Keyed by monitor device name, ignoring case. AddOccupiedScreen keeps the first
            // reason per screen, so a full-screen hit, which is added first, is not overwritten by
            // a maximized window on the same monitor.
            Dictionary<string, string> result = new(StringComparer.OrdinalIgnoreCase);
            try
            {
                if (includeFullScreen)
                {
                    nint fullScreenWindow = GetFullScreenForegroundWindow();
                    if (fullScreenWindow != IntPtr.Zero) AddOccupiedScreen(result, fullScreenWindow, "fullscreen");
                }
                if (includeMaximized)
                {
                    var desktopWindow = Api.GetDesktopWindow();
                    nint hWnd = IntPtr.Zero;
                    // The desktop check sits in the loop condition, so a zero desktop handle skips
                    // the walk entirely. Each visible maximized window tags its own screen, so
                    // several monitors can be reported at once.
                    while ((nint)desktopWindow != IntPtr.Zero &&
                           (hWnd = User32.FindWindowEx((nint)desktopWindow, hWnd, null, null)) != IntPtr.Zero)
                    {
                        if (IsUserVisibleMaximized(hWnd)) AddOccupiedScreen(result, hWnd, "maximized");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged, and the entries collected before it are still returned.
                Netpower.Common.NetpowerDev.Logger.Debug($"Detect occupied screens failed: {ex.Message}", "DynamicWallpaper");
            }
            return result;
        }

        private static void AddOccupiedScreen(Dictionary<string, string> result, IntPtr hwnd, string reason)
        {
            // Screen.FromHandle maps the window to the monitor holding most of it. Screens already
            // recorded are skipped, so the first reason stays.
            var deviceName = Screen.FromHandle(hwnd)?.DeviceName;
            if (string.IsNullOrEmpty(deviceName) || result.ContainsKey(deviceName)) return;
            // Example: reason maximized, handle 0x1A2B and class Notepad give "maximized
            // 0x1A2B[Notepad]".
            result[deviceName] = $"{reason} 0x{hwnd.ToInt64():X}[{GetWindowClassName(hwnd)}]";
        }

        private static string GetWindowClassName(nint hwnd)
        {
            StringBuilder className = new(64);
            // The 64-character buffer caps the name, and a zero return (failure) yields "?".
            return GetClassName(hwnd, className, className.Capacity) == 0 ? "?" : className.ToString();
        }

        // 最大化 && 可见 && 未最小化 && DWM没cloak(Win10/11) —— 同时参与全屏/最大化判定,统一可见性标准
        private static bool IsUserVisibleMaximized(nint hwnd)
        {
            // The checks short-circuit: a zero, non-maximized, hidden or minimized window is
            // rejected before the DWM query runs.
            return hwnd != IntPtr.Zero && User32.IsZoomed(hwnd) && User32.IsWindowVisible(hwnd) &&
                   !User32.IsIconic(hwnd) && !IsWindowCloaked(hwnd);
        }

        // DWM cloaked 窗口(如Win11其它虚拟桌面里的窗口)IsWindowVisible=true但实际不可见
        public static bool IsWindowCloaked(nint hwnd)
        {
            try
            {
                // A window counts as cloaked only when the call returns S_OK (0) and writes a
                // nonzero value; any error HRESULT reads as not cloaked.
                return DwmGetWindowAttribute(hwnd, DWMWA_CLOAKED, out var cloaked, sizeof(int)) == 0 && cloaked != 0;
            }
            catch
            {
                return false; // DwmGetWindowAttribute 不可用则不屏蔽
            }
        }

        private static bool IsDesktopWindow(nint hwnd)
        {
            // A failed class lookup counts as not a desktop host, so the caller goes on to the
            // size test.
            StringBuilder className = new(32);
            if (GetClassName(hwnd, className, className.Capacity) == 0) return false;
            string name = className.ToString();
            return name == "Progman" || name == "WorkerW";
        }

        /// <summary>
        /// 判定"交互式全屏"窗口：可见、未最小化、未被 DWM cloak，
        /// 且矩形与前台窗口所在显示器 Bounds 一致（差值 ≤ 2 px 容忍 DWM 阴影/描边）。
        /// 桌面"托管层"(Progman/WorkerW)虽然铺满屏幕但只是壁纸底板,不算。
        /// </summary>
        public static bool IsForegroundWindowFullScreen()
        {
            return GetFullScreenForegroundWindow() != IntPtr.Zero;
        }

        /// <summary>
        /// 返回命中的全屏前台窗口句柄(不全屏返回 0),供日志快照记录是哪个窗口触发的。
        /// </summary>
        public static nint GetFullScreenForegroundWindow()
        {
            try
            {
                nint hWnd = User32.GetForegroundWindow();
                // Rejects a missing foreground window, the desktop and shell windows, and any
                // window that is hidden, minimized or cloaked; each of these returns zero.
                if (hWnd == IntPtr.Zero || hWnd == (nint)User32.GetDesktopWindow()
                    || hWnd == (nint)User32.GetShellWindow()
                    || !User32.IsWindowVisible(hWnd) || User32.IsIconic(hWnd)
                    || IsWindowCloaked(hWnd))
                {
                    return IntPtr.Zero;
                }

                // Progman/WorkerW"托管层"的矩形铺满整个屏幕，下面的判定会误命中它们自己，这里直接排除。
                if (IsDesktopWindow(hWnd)) return IntPtr.Zero;

                User32.GetWindowThreadProcessId(hWnd, out var pid);
                if (pid == CurrentProcessId) return IntPtr.Zero; // 自己的窗口不算遮挡

                // A failed rectangle read counts as not full screen.
                if (!User32.GetWindowRect(hWnd, out var windowRect)) return IntPtr.Zero;
                var monitorRect = Screen.FromHandle(hWnd).Bounds;

                // Each edge may differ by at most 2 pixels. Example: with monitor (0,0,1920,1080),
                // a window at (-1,-1,1921,1081) passes. A maximized window at (0,0,1920,1040)
                // fails on the bottom edge by 40, so a window that leaves the taskbar showing is
                // not full screen.
                return Math.Abs(windowRect.left - monitorRect.Left) <= 2
                    && Math.Abs(windowRect.top - monitorRect.Top) <= 2
                    && Math.Abs(windowRect.right - monitorRect.Right) <= 2
                    && Math.Abs(windowRect.bottom - monitorRect.Bottom) <= 2
                    ? hWnd : IntPtr.Zero;
            }
            catch
            {
                // Any exception from the Win32 or Screen calls reports not full screen.
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// WS_EX_TOOLWINDOW keeps a window out of Alt+Tab and the taskbar, so visible=false sets
        /// the bit and true clears it. Other extended styles are kept.
        /// </summary>
        public static void SetAltTabVisible(Window window, bool visible)
        {
            WindowInteropHelper helper = new(window);
            // Before SourceInitialized the HWND is zero, so the change waits for that event. The
            // local function reads helper.Handle when it runs, which is after the handle exists.
            if (helper.Handle != IntPtr.Zero) SetExStyle();
            else window.SourceInitialized += (_, _) => SetExStyle();

            void SetExStyle()
            {
                uint exStyle = (uint)User32.GetWindowLong(helper.Handle, GWL.EXSTYLE);
                if (visible) exStyle &= ~WS_EX_TOOLWINDOW;
                else exStyle |= WS_EX_TOOLWINDOW;
                User32.SetWindowLong(helper.Handle, GWL.EXSTYLE, (IntPtr)exStyle);
            }
        }


        private const int WS_EX_TRANSPARENT = 0x00000020;
        private const uint WS_EX_NOACTIVATE = 0x08000000u;
        /// <summary>
        /// Only ORs WS_EX_NOACTIVATE in, so clicking the window does not activate it; the other
        /// extended styles are kept.
        /// </summary>
        public static void SetNoActivate(Window window)
        {
            WindowInteropHelper helper = new(window);
            if (helper.Handle != IntPtr.Zero) SetExStyle();
            else window.SourceInitialized += (_, _) => SetExStyle();

            void SetExStyle()
            {
                uint exStyle = (uint)User32.GetWindowLong(helper.Handle, GWL.EXSTYLE);
                exStyle |= WS_EX_NOACTIVATE;
                User32.SetWindowLong(helper.Handle, GWL.EXSTYLE, (IntPtr)exStyle);
            }
        }


        /// <summary>
        /// Returns the SHELLDLL_DefView that hosts the desktop icons, or zero when Progman or the
        /// view cannot be found.
        /// </summary>
        private static IntPtr GetShellDLLDefViewHandle()
        {
            // Progman 窗口（图标的承载窗口）
            HWND hProgman = Api.FindWindow("Progman", "Program Manager");
            if ((nint)hProgman != IntPtr.Zero)
            {
                // Blocks the caller until the spawn loop ends. Each SendMessageTimeout waits at
                // most 1000 ms and each failed try adds a 1000 ms delay, so three failures hold
                // the thread for about 6 s.
                Task.Run(async () =>
                {
                    // 发送 0x52C 到 Progman，让其重新生成一个 WorkerW 用来放图标
                    for (int i = 0; i < 3; i++)
                    {
                        // A nonzero return means Progman handled the message within the timeout,
                        // which ends the retries.
                        if (IntPtr.Zero != User32.SendMessageTimeout((nint)hProgman, WM_SPAWN_WORKER, IntPtr.Zero, IntPtr.Zero, SMTO_NORMAL, 1000, out _))
                        {
                            break;
                        }
                        await Task.Delay(1000);
                    }
                }).Wait();
                // 尝试获取SHELLDLL_DefView 窗口（图标）
                nint shellDLLDefView = User32.FindWindowEx((nint)hProgman, IntPtr.Zero, "SHELLDLL_DefView", null);
                if (shellDLLDefView == IntPtr.Zero)
                {
                    // 如果没找到，则遍历所有 WorkerW
                    HWND desktopWindow = Api.GetDesktopWindow();
                    nint findWorkW = IntPtr.Zero;
                    // Walks the top-level WorkerW windows one by one and checks each for a
                    // SHELLDLL_DefView child. It stops at the first hit or when no WorkerW is
                    // left.
                    do
                    {
                        findWorkW = User32.FindWindowEx((nint)desktopWindow, findWorkW, "WorkerW", null);
                        shellDLLDefView = User32.FindWindowEx(findWorkW, IntPtr.Zero, "SHELLDLL_DefView", null);
                    } while (shellDLLDefView == IntPtr.Zero && findWorkW != IntPtr.Zero);
                }
                else
                    User32.SystemParametersInfo(SPI_SETCLIENTAREAANIMATION, 0, true, SPIF.UPDATEINIFILE | SPIF.SENDCHANGE);

                return shellDLLDefView;
            }

            return IntPtr.Zero;
        }

        private const int HWND_BOTTOM = 1;
        private const int WM_WINDOWPOSCHANGING = 0x0046;
        public static void ResizeAndMoveWindow(Window window, System.Drawing.Rectangle rect)
        {
            // Clears a maximized or minimized state first, so WindowState does not override the
            // new bounds.
            window.WindowState = WindowState.Normal;
            // With more than one screen, absolute coordinates become offsets from the virtual
            // screen's top-left. Example: with a monitor left of the primary (VirtualScreen.Left
            // -1920), X 0 becomes 1920.
            if (Screen.AllScreens.Length > 1)
            {
                rect.X -= SystemInformation.VirtualScreen.Left;
                rect.Y -= SystemInformation.VirtualScreen.Top;
            }
            //窗口大小设置要基于物理像素大小
            var helper = new WindowInteropHelper(window);
            User32.MoveWindow(helper.Handle, rect.X, rect.Y, rect.Width, rect.Height, true);
        }
        /// <summary>
        /// Passes the rectangle to MoveWindow unchanged, with no virtual-screen offset.
        /// </summary>
        public static void ResizeAndMoveWindowInVirtualScreen(Window window, System.Drawing.Rectangle rect)
        {
            window.WindowState = WindowState.Normal;
            var helper = new WindowInteropHelper(window);
            User32.MoveWindow(helper.Handle, rect.X, rect.Y, rect.Width, rect.Height, true);
        }

        /// <summary>
        /// 获取所有屏幕工作区域的联合区域矩形,即组合了多屏整体工作区域
        /// </summary>
        /// <returns>包含所有屏幕工作区域的矩形大小及其参考原点</returns>
        public static System.Drawing.Rectangle GetAllScreensWorkingArea()
        {
            // Takes the bounding box of all working areas, including any gaps between monitors.
            // Example: (0,0,1920,1040) and (1920,-200,3200,824) give (0,-200,3200,1040).
            System.Drawing.Rectangle[] areaArray = System.Windows.Forms.Screen.AllScreens.Select(screen => screen.WorkingArea).ToArray();
            // When there are no screens, falls back to the primary working area from
            // SystemInformation.
            if (areaArray.Length == 0) return System.Windows.Forms.SystemInformation.WorkingArea;
            return System.Drawing.Rectangle.FromLTRB(
                areaArray.Min(area => area.Left),
                areaArray.Min(area => area.Top),
                areaArray.Max(area => area.Right),
                areaArray.Max(area => area.Bottom));
        }

        /// <summary>
        /// 获取窗口中心点所在的屏幕
        /// </summary>
        /// <param name="window">窗口对象，为空时返回主显示器</param>
        /// <returns>窗口中心点所在的屏幕</returns>
        public static Screen GetScreenFromWindow(Window window)
        {
            if (window == null) return Screen.PrimaryScreen ?? System.Linq.Enumerable.FirstOrDefault(Screen.AllScreens);

            var centerPoint = GetWindowCenterInDevicePixels(window);
            return Screen.FromPoint(new System.Drawing.Point((int)Math.Round(centerPoint.X), (int)Math.Round(centerPoint.Y)));
        }

        public static Rect GetScreenWorkingArea(Window window)
        {
            var screen = GetScreenFromWindow(window);
            // A null screen falls back to the primary working area; the result is then converted
            // to DIPs with this window's transform.
            var workingArea = screen?.WorkingArea ?? System.Windows.Forms.SystemInformation.WorkingArea;
            return DeviceRectToDip(window, workingArea);
        }

        public static Rect GetPrimaryScreenWorkingArea(Window window)
        {
            Screen primary = Screen.PrimaryScreen ?? Screen.AllScreens.FirstOrDefault();
            var workingArea = primary?.WorkingArea ?? System.Windows.Forms.SystemInformation.WorkingArea;
            return DeviceRectToDip(window, workingArea);
        }

        /// <summary>
        /// 将物理像素矩形转换为相对主显示器左上角的 DIP 坐标。
        /// 负坐标表示该矩形位于主显示器左侧/上侧。
        /// </summary>
        public static Rect DeviceRectToDipRelativeToPrimary(Window window, System.Drawing.Rectangle rect)
        {
            // The origin is the primary working area's top-left, not its bounds, so a taskbar at
            // the top moves the origin down.
            var primaryArea = Screen.PrimaryScreen?.WorkingArea ?? System.Windows.Forms.SystemInformation.WorkingArea;
            return DeviceRectToDipRelativeToPrimary(window, rect, primaryArea);
        }

        /// <summary>
        /// 将原始绝对物理像素矩形转换为相对给定主显示器区域左上角的 DIP 坐标。
        /// 负坐标表示该矩形位于主显示器左侧/上侧。
        /// </summary>
        public static Rect DeviceRectToDipRelativeToPrimary(Window window, System.Drawing.Rectangle rect, System.Drawing.Rectangle primaryArea)
        {
            // Shifts by the origin before scaling. Example at 150% scaling: a rect with left -1920
            // and origin 0 stays at -1920 px, then becomes -1280 DIP.
            var relativeRect = System.Drawing.Rectangle.FromLTRB(
                rect.Left - primaryArea.Left,
                rect.Top - primaryArea.Top,
                rect.Right - primaryArea.Left,
                rect.Bottom - primaryArea.Top);
            return DeviceRectToDip(window, relativeRect);
        }

        public static Rect DeviceRectToDip(Window window, System.Drawing.Rectangle rect)
        {
            // Without a presentation source (the window is not shown yet) the identity matrix is
            // used, so pixel values come back unchanged as DIPs. Otherwise, at 150% scaling, 1920
            // px becomes 1280 DIP.
            var transform = PresentationSource.FromVisual(window)?.CompositionTarget?.TransformFromDevice ?? System.Windows.Media.Matrix.Identity;
            var topLeft = transform.Transform(new Point(rect.Left, rect.Top));
            var bottomRight = transform.Transform(new Point(rect.Right, rect.Bottom));
            return new Rect(topLeft, bottomRight);
        }

        public static double GetRenderWidth(Window window)
        {
            // Falls back from the laid-out size to the requested Width (NaN when unset) and then
            // to MinWidth, which may be 0, for windows not yet measured.
            if (window.ActualWidth > 0) return window.ActualWidth;
            return !double.IsNaN(window.Width) && window.Width > 0 ? window.Width : window.MinWidth;
        }

        public static double GetRenderHeight(Window window)
        {
            // Same fallback order as GetRenderWidth, using the height properties.
            if (window.ActualHeight > 0) return window.ActualHeight;
            return !double.IsNaN(window.Height) && window.Height > 0 ? window.Height : window.MinHeight;
        }

        private static Point GetWindowCenterInDevicePixels(Window window)
        {
            var logicalWidth = GetRenderWidth(window);
            var logicalHeight = GetRenderHeight(window);

            try
            {
                // PointToScreen returns device pixels and throws InvalidOperationException when
                // the window has no presentation source yet.
                return window.PointToScreen(new Point(logicalWidth / 2d, logicalHeight / 2d));
            }
            catch (InvalidOperationException)
            {
                // Fallback: scales Left/Top plus half the size from DIPs to pixels. With no source
                // the matrix is identity, so DIP values are used as they are.
                var transform = PresentationSource.FromVisual(window)?.CompositionTarget?.TransformToDevice
                    ?? System.Windows.Media.Matrix.Identity;
                return transform.Transform(new Point(window.Left + logicalWidth / 2d, window.Top + logicalHeight / 2d));
            }
        }

        public static void RefreshDesktopIconLayerWindow(Window window)
        {
            // Skips windows whose HWND is missing or destroyed, which also covers work-area events
            // that arrive after the window closes.
            if (!IsWindowExists(window)) return;

            var shellDLLDefView = GetShellDLLDefViewHandle();
            // Reparenting happens only when the icon view is found; sizing to the union of working
            // areas runs either way.
            if (shellDLLDefView != IntPtr.Zero)
            {
                var hWindow = new WindowInteropHelper(window).Handle;
                _ = User32.SetParent(hWindow, shellDLLDefView);
            }

            ResizeAndMoveWindow(window, GetAllScreensWorkingArea());
        }

        private static readonly Dictionary<Window, System.ComponentModel.PropertyChangedEventHandler> WorkAreaHandlers = new();

        /// <summary>
        /// Attach the window to the desktop icon layer.
        /// </summary>
        public static void EmbedToDesktopIconLayer(Window window)
        {
            var helper = new WindowInteropHelper(window);
            if (helper.Handle != IntPtr.Zero) RefreshDesktopIconLayerWindow(window);
            else window.SourceInitialized += (_, _) => RefreshDesktopIconLayerWindow(window);

            bool firstEmbed = !WorkAreaHandlers.TryGetValue(window, out var previous);
            if (!firstEmbed) SystemParameters.StaticPropertyChanged -= previous;

            //添加对工作区域改变事件处理
            System.ComponentModel.PropertyChangedEventHandler handler = (_, e) =>
            {
                // Reparenting and resizing run again on every work-area change, such as a taskbar
                // move or a monitor being added.
                if (e.PropertyName == nameof(SystemParameters.WorkArea))
                {
                    RefreshDesktopIconLayerWindow(window);
                }
            };
            WorkAreaHandlers[window] = handler;
            SystemParameters.StaticPropertyChanged += handler;

            if (firstEmbed)
            {
                window.Closed += (_, _) =>
                {
                    if (WorkAreaHandlers.Remove(window, out var registered))
                        SystemParameters.StaticPropertyChanged -= registered;
                };
            }
        }

        public static void EmbedToDesktopWallpaperLayer(Window window)
        {
            WindowInteropHelper helper = new(window);
            window.IsVisibleChanged += (sender, args) =>
            {
                // Reacts to hiding only; showing the window again does not call RefreshWallpaper.
                if (!window.IsVisible)
                {
                    WallpaperDesktopHelper.RefreshWallpaper(null);
                }
            };

            if (helper.Handle != IntPtr.Zero) EmbedToParent();
            else window.SourceInitialized += (_, _) => EmbedToParent();

            void EmbedToParent()
            {
                //Win10 及以后：壁纸挂接到 SHELLDLL_DefView 所在 WorkerW 的下一个 WorkerW；更早的系统直接挂到 Progman
                if (App.Config.OsType == OsType.Win10OrLater)
                {
                    nint shellDLLDefView = GetShellDLLDefViewHandle();
                    if (shellDLLDefView != IntPtr.Zero)
                    {
                        nint hWin = helper.Handle;
                        // The DefView's parent is the window that holds the icons. FindWindowEx
                        // with parent zero and that handle as childAfter returns the next
                        // top-level WorkerW after it in Z order.
                        nint parentHandle = User32.GetParent(shellDLLDefView);
                        //查找属于桌面层身份的 WorkerW 的下一个 WorkerW 的窗句柄以作为壁纸应该挂接的父窗句柄
                        parentHandle = User32.FindWindowEx(0, parentHandle, "WorkerW", null);

                        User32.SetParent(hWin, parentHandle);
                    }
                }
                else
                {
                    // On other OS types the window goes straight under Progman, found by class
                    // name alone.
                    HWND hProgman = Api.FindWindow("Progman", null);
                    User32.SetParent(helper.Handle, (nint)hProgman);
                }
            }
        }

        public static nint FindWindowByTitle(string targetWindowTitle)
        {
            nint targetWindow = IntPtr.Zero;
            // Titles are compared exactly and case-sensitively. The first match in EnumWindows
            // order stops the enumeration, and zero is returned when nothing matches.
            User32.EnumWindows((nint hWnd, nint lParam) =>
            {
                // Adding one leaves room for the terminating null, so the whole title fits.
                int textLength = User32.GetWindowTextLength(hWnd) + 1;
                StringBuilder className = new(textLength);
                User32.GetWindowText(hWnd, className, textLength);
                if (className.ToString() == targetWindowTitle)
                {
                    targetWindow = hWnd;
                    return false;
                }
                return true;
            }, IntPtr.Zero);

            return targetWindow;
        }

        public static void SetAlwaysOnBottom(Window window)
        {
            var helper = new WindowInteropHelper(window);
            if (helper.Handle != IntPtr.Zero) SetBottom();
            else window.SourceInitialized += (_, _) => SetBottom();

            void SetBottom()
            {
                // Moves the window to the bottom of the Z order without moving, resizing or
                // activating it.
                _ = User32.SetWindowPos(helper.Handle, HWND_BOTTOM, 0, 0, 0, 0, SWP.NOSIZE | SWP.NOMOVE | SWP.NOACTIVATE);
                // Message of window being always pushed to Bottom
                HwndSource source = HwndSource.FromHwnd(helper.Handle);
                // The hook then keeps the window there by stripping Z-order changes; it is removed
                // when the window starts closing.
                source.AddHook(KeepBottomHook);
                window.Closing += (_, _) => source.RemoveHook(KeepBottomHook);
            }
        }

        /// <summary>
        /// Adding SWP_NOZORDER to every WM_WINDOWPOSCHANGING makes the system ignore any requested
        /// Z-order change, so activation or a click cannot raise the window. The struct is copied
        /// out, changed and written back to the same memory. handled stays false, so WPF still
        /// processes the message.
        /// </summary>
        internal static nint KeepBottomHook(nint hWnd, int msg, nint wParam, nint lParam, ref bool handled)
        {
            if (msg == WM_WINDOWPOSCHANGING)
            {
                var data = Marshal.PtrToStructure<WINDOWPOS>(lParam);
                data.flags |= SWP.NOZORDER;
                Marshal.StructureToPtr(data, lParam, false);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// 诊断快照(Probe):列出桌面层相关的顶层/子窗口(可见性/类名/进程/矩形),
        /// 以及系统壁纸、桌面背景色。
        /// </summary>
        public static string DescribeDesktopLayers()
        {
            var sb = new StringBuilder();
            try
            {
                StringBuilder pathBuf = new(520);
                bool wallpaperOk = DiagNative.SystemParametersInfo(115u /* SPI_GETDESKTOPWALLPAPER */, (uint)pathBuf.Capacity, pathBuf, 0);
                string wallpaperPath = pathBuf.ToString();
                uint bgColor = DiagNative.GetSysColor(1 /* COLOR_DESKTOP */);
                // exists is true only for a non-empty path that is present on disk.
                sb.AppendLine($"  systemWallpaper ok={wallpaperOk} exists={!string.IsNullOrEmpty(wallpaperPath) && File.Exists(wallpaperPath)} path={wallpaperPath}");
                // GetSysColor returns 0x00BBGGRR, so the bytes are reordered to #RRGGBB. Example:
                // 0x00336699 prints #996633.
                sb.AppendLine($"  desktopBackgroundColor=#{(bgColor & 0xFF):X2}{(bgColor >> 8 & 0xFF):X2}{(bgColor >> 16 & 0xFF):X2}");
                sb.AppendLine("  shellWindow=" + DescribeWindow(DiagNative.GetShellWindow()));
                sb.AppendLine("  foreground=" + DescribeWindow(DiagNative.GetForegroundWindow()));

                // Top-level Progman and WorkerW windows are collected first. Each one is then
                // described along with whether it hosts SHELLDLL_DefView.
                var tops = new List<nint>();
                DiagNative.EnumWindows((h, _) =>
                {
                    var cls = DiagClassName(h);
                    if (cls == "Progman" || cls == "WorkerW") tops.Add(h);
                    return true;
                }, IntPtr.Zero);
                foreach (var top in tops)
                {
                    bool hasDefView = DiagNative.FindWindowEx(top, IntPtr.Zero, "SHELLDLL_DefView", null) != IntPtr.Zero;
                    sb.AppendLine($"  TOP {DescribeWindow(top)} defView={hasDefView}");
                    nint captured = top;
                    DiagNative.EnumChildWindows(captured, (h, _) =>
                    {
                        // EnumChildWindows visits all descendants; comparing the parent from
                        // GetAncestor with the top window keeps direct children only.
                        if (DiagNative.GetAncestor(h, 1u /* GA_PARENT */) == captured)
                            sb.AppendLine("      child " + DescribeWindow(h));
                        return true;
                    }, IntPtr.Zero);
                }
            }
            catch (Exception ex)
            {
                // The failure text is appended after whatever was already written, so a partial
                // snapshot is still returned.
                sb.AppendLine($"  DescribeDesktopLayers failed: {ex.GetType().Name}: {ex.Message}");
            }
            // TrimEnd drops the trailing newline left by the last AppendLine.
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// 诊断情报(Probe):描述一个窗口 —— 句柄/类名/所属进程/是否本进程/可见性/矩形/父窗口。
        /// </summary>
        public static string DescribeWindow(IntPtr hwnd)
        {
            try
            {
                // Zero and destroyed handles get short markers before any other query runs.
                if (hwnd == IntPtr.Zero) return "0x0";
                if (!DiagNative.IsWindow(hwnd)) return $"0x{hwnd.ToInt64():X}(destroyed)";

                _ = DiagNative.GetWindowThreadProcessId(hwnd, out uint pid);
                _ = DiagNative.GetWindowRect(hwnd, out var rect);
                var parent = DiagNative.GetAncestor(hwnd, 1u /* GA_PARENT */);
                string owner = pid == CurrentProcessId ? "OWN" : "other";
                return $"0x{hwnd.ToInt64():X}[{DiagClassName(hwnd)}] pid={pid}({owner}) vis={DiagNative.IsWindowVisible(hwnd)} "
                     + $"parent=0x{parent.ToInt64():X}[{DiagClassName(parent)}] rect=({rect.Left},{rect.Top},{rect.Right},{rect.Bottom})";
            }
            catch (Exception ex)
            {
                return $"0x{hwnd.ToInt64():X}(describe failed: {ex.Message})";
            }
        }

        private static string DiagClassName(nint hwnd)
        {
            // Returns an empty string for zero or on failure; names longer than the 256-character
            // buffer are cut.
            if (hwnd == IntPtr.Zero) return "";
            StringBuilder className = new(256);
            return DiagNative.GetClassName(hwnd, className, className.Capacity) > 0 ? className.ToString() : "";
        }

        // 诊断专用的 P/Invoke 声明。
        // EnumProc：EnumWindows / EnumChildWindows 共用的枚举回调，仅诊断用。
        private static class DiagNative
        {
            public delegate bool EnumProc(nint hwnd, nint lParam);

            [DllImport("user32.dll")]
            public static extern bool EnumWindows(EnumProc callback, nint lParam);

            [DllImport("user32.dll")]
            public static extern bool EnumChildWindows(nint parent, EnumProc callback, nint lParam);

            [DllImport("user32.dll")]
            public static extern bool IsWindow(nint hwnd);

            [DllImport("user32.dll")]
            public static extern bool IsWindowVisible(nint hwnd);

            [DllImport("user32.dll")]
            public static extern bool GetWindowRect(nint hwnd, out Rect rect);

            [DllImport("user32.dll")]
            public static extern nint GetAncestor(nint hwnd, uint flags);

            [DllImport("user32.dll")]
            public static extern nint GetShellWindow();

            [DllImport("user32.dll")]
            public static extern nint GetForegroundWindow();

            [DllImport("user32.dll")]
            public static extern uint GetWindowThreadProcessId(nint hwnd, out uint processId);

            [DllImport("user32.dll")]
            public static extern uint GetSysColor(int index);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            public static extern nint FindWindowEx(nint parent, nint childAfter, string className, string windowName);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            public static extern int GetClassName(nint hwnd, StringBuilder className, int maxCount);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            public static extern bool SystemParametersInfo(uint action, uint param, StringBuilder value, uint winIni);

            /// <summary>
            /// The four ints in Left, Top, Right, Bottom order match the RECT layout that
            /// GetWindowRect fills; reordering the fields would scramble the values.
            /// </summary>
            public struct Rect
            {
                public int Left;
                public int Top;
                public int Right;
                public int Bottom;
            }
        }
    }
}
