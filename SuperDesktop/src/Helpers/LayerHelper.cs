/*
 * Moves wallpaper windows into the desktop's WorkerW layer, which sits behind the icons.
 * TrySetWallpaperPerScreen gets a WorkerW from GetWorkerW. If none is found, or the one found is
 * hidden, it asks Progman through CreateWorkerW to make one, and if that still fails it uses
 * Progman itself. It then makes the window a child, reparents it and drops it to the bottom of the
 * Z order, checking each step and returning false at the first that fails. The out flag
 * isSpecialModels is true when the host came from Progman rather than from the sibling lookup.
 * SetAnimation and TrySetParentWorkerW are other reparenting routes, and
 * PositionWindowOnPrimaryScreen sizes a window to the primary screen.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Netpower.Common;
using SuperDesktop.Interop;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.UI.WindowsAndMessaging;

namespace SuperDesktop.Helpers;

public class LayerHelper
{
    /// <summary>
    /// In Win32, 1 is HWND_BOTTOM, so SetWindowPos places the window below its siblings.
    /// </summary>
    private static readonly IntPtr HwndBottom = new IntPtr(1);
    /// <summary>
    /// Values for SystemParametersInfo: 20 is SPI_SETDESKWALLPAPER and 0x01 is SPIF_UPDATEINIFILE.
    /// These are mutable statics, not constants.
    /// </summary>
    public static uint SpiSetDeskWallpaper = 20;
    public static uint SpiFUpdateIniFile = 0x01;
    
    public static void RefreshDesktop()
    {
        LibVlcRelated.WallpaperDesktopHelper.RefreshWallpaper(null);
    }

    /// <summary>
    /// Returns isSpecialModels, not whether the attach worked, so a caller of this overload cannot
    /// tell success from failure.
    /// </summary>
    public static bool TrySetWallpaperPerScreen(System.Windows.Forms.Screen screen, IntPtr handle)
    {
        TrySetWallpaperPerScreen(screen, handle, out var isSpecialModels);
        return isSpecialModels;
    }

    public static bool TrySetWallpaperPerScreen(System.Windows.Forms.Screen screen, IntPtr handle, out bool isSpecialModels)
    {
        isSpecialModels = false;
        try
        {
            if (IntPtr.Zero == handle) return false; // null 窗口不处理

            // Without createIfMissing, the create message is sent only when this lookup fails or
            // finds a hidden WorkerW.
            IntPtr workerw = GetWorkerW(out isSpecialModels, createIfMissing: false);

            if (workerw == IntPtr.Zero)
            {
                CreateWorkerW();
                workerw = GetWorkerW(out isSpecialModels, createIfMissing: false);
            }
            else
            {
                // SetAnimation and TrySetParentWorkerW hide WorkerW windows. A wallpaper parented
                // into a hidden one would not show, so a hidden WorkerW is recreated and looked up
                // again.
                int style = User32.GetWindowLong(workerw, GWL.STYLE);
                // WS_VISIBLE
                bool isVisible = (style & 0x10000000) == 0x10000000;
                if (!isVisible)
                {
                    CreateWorkerW();
                    workerw = GetWorkerW(out isSpecialModels, createIfMissing: false);
                }
            }

            if (workerw == IntPtr.Zero)
            {
                IntPtr hProgmanFallback = User32.FindWindow("Progman", null);
                if (hProgmanFallback == IntPtr.Zero)
                {
                    NetpowerDev.Logger.Debug("TrySetWallpaperPerScreen failed: WorkerW and Progman not found.", "DynamicWallpaper");
                    return false;
                }

                workerw = hProgmanFallback;
                isSpecialModels = true;
                NetpowerDev.Logger.Debug("TrySetWallpaperPerScreen fallback to Progman.", "DynamicWallpaper");
            }

            // 将该窗口剪切到 WorkerW 中
            // 移除 WS_POPUP 样式，并设置成 WS_CHILD 类型让其成为 WorkerW 的子窗体，必须要顺序执行
            uint styleBeforeAttach = (uint)User32.GetWindowLong(handle, GWL.STYLE);
            NetpowerDev.Logger.Debug($"Desktop layer attach begin: window={handle}, worker={workerw}, special={isSpecialModels}, styleBefore=0x{styleBeforeAttach:X8}.", "WallpaperDiagnostic");

            // Clears the popup bit and sets the child bit. For example, 0x94000000 becomes
            // 0x14000000 and then 0x54000000.
            var shift = styleBeforeAttach & ~0x80000000;
            uint style2 = shift | 0x40000000;
            // A window that is already a child without the popup bit skips the style write and its
            // check.
            if (styleBeforeAttach != style2)
            {
                User32.SetWindowLong(handle, GWL.STYLE, (IntPtr)(int)style2);

                var verifyStyle = (uint)User32.GetWindowLong(handle, GWL.STYLE);
                bool childStyleApplied = (verifyStyle & 0x40000000) != 0 && (verifyStyle & 0x80000000) == 0;
                if (!childStyleApplied)
                {
                    NetpowerDev.Logger.Debug("TrySetWallpaperPerScreen failed to apply child window style.", "DynamicWallpaper");
                    return false;
                }
            }

            // 设置壁纸窗口父窗体为 WorkerW
            User32.SetParent(handle, workerw);

            // GetAncestor with 1 (GA_PARENT) reads back the real parent. On a mismatch the new
            // style is left in place.
            var actualParent = User32.GetAncestor(handle, 1);
            nint expectedParent = workerw;
            if (actualParent != expectedParent)
            {
                NetpowerDev.Logger.Debug($"TrySetWallpaperPerScreen parent check mismatch: parent={actualParent}, workerw={workerw}.", "DynamicWallpaper");
                return false;
            }

            // The window keeps its size and position and is not activated. DRAWFRAME makes the
            // earlier style change take effect.
            var flagsToRefreshFrame = SWP.NOSIZE | SWP.NOMOVE | SWP.NOACTIVATE | SWP.DRAWFRAME | SWP.NOOWNERZORDER;

            if (!User32.SetWindowPos(handle, HwndBottom,
                    0, 0,
                    0, 0,
                    flagsToRefreshFrame))
            {
                NetpowerDev.Logger.Debug("TrySetWallpaperPerScreen failed to refresh the child window frame.", "DynamicWallpaper");
                return false;
            }

            uint finalStyle = (uint)User32.GetWindowLong(handle, GWL.STYLE);
            NetpowerDev.Logger.Debug($"Desktop layer attach complete: window={handle}, parent={actualParent}, worker={workerw}, styleAfter=0x{finalStyle:X8}.", "WallpaperDiagnostic");

            return true;
        }
        catch (Exception e)
        {
            // On any exception isSpecialModels keeps whatever value it had reached.
            NetpowerDev.Logger.Debug($"TrySetWallpaperPerScreen failed: {e.Message}", "DynamicWallpaper");

            return false;
        }
    }

    /// <summary>
    /// 设置壁纸动画为过渡，该效果仅在设置静态壁纸时生效
    /// </summary>
    /// <param name="handle"></param>
    public static unsafe void SetAnimation(IntPtr handle)
    {
        try
        {
            var progman = Api.FindWindow("Progman", "Program Manager");
            Api.SendMessageTimeout(progman, 0x052C, 0, IntPtr.Zero, SEND_MESSAGE_TIMEOUT_FLAGS.SMTO_NORMAL, 1000, null);
            HWND target;
            target = default;
            HWND host = default;
            do
            {
                // Walks top-level windows of class workerW one after another, and hides each one
                // whose parent is Progman.
                target = Api.FindWindowEx(new HWND(IntPtr.Zero), target, "workerW", null);
                if (Api.GetParent(target) == progman)
                {
                    Api.ShowWindow(target, SHOW_WINDOW_CMD.SW_HIDE);
                    host = target;
                }
            } while (target != IntPtr.Zero);

            Api.SetParent(new HWND(handle), host);
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// On Windows 7 (version 6.1) the window goes into Progman, any other WorkerW is hidden, and
    /// the ref argument is rewritten to Progman. Otherwise it goes straight into workerW. In both
    /// cases a zero result from SetParent counts as failure.
    /// </summary>
    static bool TrySetParentWorkerW(ref IntPtr workerW, IntPtr windowHandle)
    {
        //windows7
        var version = Environment.OSVersion.Version;
        if (version.Major == 6 && version.Minor == 1)
        {
            var programHandle = User32.FindWindow("Progman", null);
            //有其他工作进程时对其隐藏
            if (!workerW.Equals(programHandle)) User32.ShowWindow(workerW, SW.HIDE);
            if (User32.SetParent(windowHandle, programHandle).Equals(IntPtr.Zero))
                //剪切窗口到新的窗口失败则退出方法
                return false;
            workerW = programHandle;
        }
        else
        {
            if (User32.SetParent(windowHandle, workerW).Equals(IntPtr.Zero))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Win10版
    ///
    /// </summary>
    public static unsafe void CreateWorkerW()
    {
        // Does nothing when Progman is absent. The 1000 ms timeout keeps a shell that does not
        // respond from blocking the caller.
        HWND progMan = Api.FindWindow("Progman", null);
        if (progMan == HWND.Null) return;
        // 向 Program Manager 窗口发送 0x052C 消息  Program Manager进程受到这条消息后让Windows Shell创建一个新的WorkerW窗口，用来遮蔽（并承载）桌面ListView窗口
        //wParam=13表示确保已经被创建，lParam=1表示以"Windows Vista and later"的风格创建WorkerW。此消息如果处理成功返回值为0，如果处理失败则返回-1；
        Api.SendMessageTimeout(progMan, 0x052C, 13, new IntPtr(1), SEND_MESSAGE_TIMEOUT_FLAGS.SMTO_NORMAL,
            1000,
            null);
    }

    /// <summary>
    /// Win10版
    ///
    ///
    /// </summary>
    public static IntPtr GetWorkerW(out bool isSpecialModels, bool createIfMissing = true)
    {
        isSpecialModels = false;
        HWND workerw = HWND.Null;
        // createIfMissing defaults to true, so callers that omit it always send the create message
        // first.
        if (createIfMissing) CreateWorkerW();
        
        // For the top-level window that holds SHELLDLL_DefView, takes the next top-level WorkerW
        // after it. Returning false stops the enumeration at the first match.
        Api.EnumWindows((tophandle, topparamhandle) =>
        {
            //这个窗口的父窗口是WorkW,那么这个窗口的同级窗口里有一个窗口类被成为helper窗口或者叫做Helper WorkerW
            var defview = Api.FindWindowEx(tophandle, HWND.Null, "SHELLDLL_DefView", null);
            if (defview == HWND.Null) return true;
            var worker = Api.FindWindowEx(HWND.Null, tophandle, "WorkerW", null);
            if (worker == HWND.Null) return true;
            workerw = worker;
            NetpowerDev.Logger.Debug($"GetWorkerW selected sibling WorkerW: host={tophandle}, worker={worker}.", "WallpaperDiagnostic");

            return false;
        }, default);

        // When the sibling lookup finds nothing, isSpecialModels is set even if Progman has no
        // WorkerW child, so the result can be zero.
        if (workerw.IsNull)
        {
            var progman = Api.FindWindow("Progman", null);
            if (progman != HWND.Null)
            {
                workerw = Api.FindWindowEx(progman, HWND.Null, "WorkerW", null);
            }

            isSpecialModels = true;
            NetpowerDev.Logger.Debug($"GetWorkerW fell back to Progman child WorkerW: worker={workerw}.", "WallpaperDiagnostic");
        }

        return workerw.Value;
    }

    /// <summary>
    /// Windows 系统下将窗口设置到跨屏后的左上角，如果有鼠标穿透会导致桌面无法操作
    /// </summary>
    /// <param name="hwnd"></param>
    public static void PositionWindowOnPrimaryScreen(IntPtr hwnd)
    {
        // Offsets are measured from the top-left of all screens. With a 1920-wide screen at -1920
        // and the primary at 0, virtualLeft is -1920 and the window lands at x = 1920, sized to
        // the primary screen.
        var screens = System.Windows.Forms.Screen.AllScreens;
        var primaryScreen = System.Windows.Forms.Screen.PrimaryScreen;

        if (primaryScreen == null || screens.Length == 0)
            return;

        // 计算虚拟桌面左边界和上边界
        int virtualLeft = screens.Min(s => s.Bounds.Left);
        int virtualTop = screens.Min(s => s.Bounds.Top);

        // 获取主屏幕的 Bounds
        var primaryBounds = primaryScreen.Bounds;

        // 计算主屏幕在虚拟桌面中的相对坐标
        int left = primaryBounds.Left - virtualLeft;
        int top = primaryBounds.Top - virtualTop;

        // 设置窗口位置
        var result = User32.SetWindowPos(
            hwnd,
            IntPtr.Zero,
            left,
            top,
            primaryBounds.Width,
            primaryBounds.Height,
            SWP.NOZORDER | SWP.NOACTIVATE | SWP.SHOWWINDOW);

        if (!result)
        {
            var error = Marshal.GetLastWin32Error();
        }
    }
}
