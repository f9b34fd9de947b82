using LibVLCSharp.Shared;
using Torlavex.Common;
using SuperDesktop.Interop;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.UI.WindowsAndMessaging;

namespace SuperDesktop.Helpers
{
    /// <summary>
    /// 桌面层辅助类
    /// </summary>
    public class LayerHelper
    {
        /// <summary>
        /// Value 1 is HWND_BOTTOM for SetWindowPos, putting the window at the bottom of the Z
        /// order.
        /// </summary>
        private static readonly IntPtr HwndBottom = new IntPtr(1);
        public static uint SpiSetDeskWallpaper = ((uint)0x0014);  // (set/get system desktop wallpaper)
        public static uint SpiFUpdateIniFile = ((uint)0x01);  // (update the ini file and write the new value)
        public static void RefreshDesktop()
        {
            LibVlcRelated.WallpaperDesktopHelper.RefreshWallpaper(null);
        }

        /// <summary>
        /// Convenience overload that discards the special-mode flag.
        /// </summary>
        public static bool TrySetWallpaperPerScreen(Screen screen, nint handle)
        {
            return TrySetWallpaperPerScreen(screen, handle, out _);
        }

        /// <summary>
        /// Reparents a window under the desktop WorkerW, or under Progman when none exists, so it
        /// draws behind the icons. Returns false on any failed step, never throws.
        /// </summary>
        public static bool TrySetWallpaperPerScreen(Screen screen, nint handle, out bool isSpecialModels)
        {
            isSpecialModels = false;

            try
            {
                if (IntPtr.Zero == handle)
                    return false;

                IntPtr workerw = GetWorkerW(out isSpecialModels, createIfMissing: false);
                if (workerw == IntPtr.Zero)
                {
                    CreateWorkerW();
                    workerw = GetWorkerW(out isSpecialModels, createIfMissing: false);
                }
                else
                {
                    // A WorkerW that exists but is hidden is treated like a missing one, and
                    // creation is asked for again.
                    int currentStyle = User32.GetWindowLong(workerw, GWL.STYLE);
                    bool isWorkerWVisible = (currentStyle & ((int)WS.VISIBLE)) == unchecked((int)WS.VISIBLE);
                    if (!isWorkerWVisible)
                    {
                        CreateWorkerW();
                        workerw = GetWorkerW(out isSpecialModels, createIfMissing: false);
                    }
                }

                if (workerw == IntPtr.Zero)
                {
                    IntPtr progman = User32.FindWindow("Progman", null);
                    if (progman == IntPtr.Zero)
                    {
                        TorlavexDev.Logger.Debug("TrySetWallpaperPerScreen failed: WorkerW and Progman not found.", "DynamicWallpaper");
                        return false;
                    }

                    workerw = progman;
                    // Marks the fallback so callers know the window sits directly under Progman.
                    isSpecialModels = true;
                    TorlavexDev.Logger.Debug("TrySetWallpaperPerScreen fallback to Progman.", "DynamicWallpaper");
                }

                uint styleBefore = (uint)User32.GetWindowLong(handle, GWL.STYLE);
                TorlavexDev.Logger.Debug($"Desktop layer attach begin: window={handle}, worker={workerw}, special={isSpecialModels}, styleBefore=0x{styleBefore:X8}.", "WallpaperDiagnostic");
                // Clears WS_POPUP and sets WS_CHILD, since SetParent onto the desktop host needs a
                // child window.
                uint styleAfter = (styleBefore & ~(uint)WS.POPUP) | (uint)WS.CHILD;
                if (styleBefore != styleAfter)
                {
                    User32.SetWindowLong(handle, GWL.STYLE, new IntPtr(unchecked((int)styleAfter)));
                    // The style is read back, because SetWindowLong can leave the bits unchanged
                    // without reporting it.
                    uint currentStyle = (uint)User32.GetWindowLong(handle, GWL.STYLE);
                    if ((currentStyle & (uint)WS.CHILD) == 0 || (currentStyle & (uint)WS.POPUP) != 0)
                    {
                        TorlavexDev.Logger.Debug("TrySetWallpaperPerScreen failed to apply child window style.", "DynamicWallpaper");
                        return false;
                    }
                }

                User32.SetParent(handle, workerw);
                // The parent is checked against the target because SetParent's return value alone
                // does not prove the move took effect.
                IntPtr actualParent = User32.GetAncestor(handle, NativeMethods.GA_PARENT);
                if (actualParent != workerw)
                {
                    TorlavexDev.Logger.Debug($"TrySetWallpaperPerScreen parent check mismatch: parent={actualParent}, workerw={workerw}.", "DynamicWallpaper");
                    return false;
                }

                // Keeps position, size and activation; DRAWFRAME makes the changed style take
                // effect on the frame.
                const SWP flags = SWP.NOSIZE | SWP.NOMOVE | SWP.NOACTIVATE | SWP.DRAWFRAME | SWP.NOOWNERZORDER;
                if (!User32.SetWindowPos(handle, HwndBottom, 0, 0, 0, 0, flags))
                {
                    TorlavexDev.Logger.Debug("TrySetWallpaperPerScreen failed to refresh the child window frame.", "DynamicWallpaper");
                    return false;
                }

                uint finalStyle = (uint)User32.GetWindowLong(handle, GWL.STYLE);
                TorlavexDev.Logger.Debug($"Desktop layer attach complete: window={handle}, parent={actualParent}, worker={workerw}, styleAfter=0x{finalStyle:X8}.", "WallpaperDiagnostic");
                return true;
            }
            catch (Exception ex)
            {
                TorlavexDev.Logger.Debug("TrySetWallpaperPerScreen failed: " + ex.Message, "DynamicWallpaper");
                return false;
            }
        }
        public static unsafe void SetAnimation(nint handle)
        {
            try
            {
                // Finds Progman by class and title, then asks it to spawn a WorkerW, then hides
                // every WorkerW owned by Progman.
                HWND hwnd_1 = Api.FindWindow("Progman", "Program Manager");

                // 发送消息让 Progman 创建一个 WorkerW 来托管桌面图标
                _ = Api.SendMessageTimeout(hwnd_1, 0x052C, default, IntPtr.Zero, SEND_MESSAGE_TIMEOUT_FLAGS.SMTO_NORMAL, 1000, null);

                HWND hwnd_2 = default;
                // The loop runs until FindWindowEx returns null, so hwnd_2 is always null when
                // SetParent runs below.
                do
                {
                    hwnd_2 = Api.FindWindowEx(new HWND(IntPtr.Zero), hwnd_2, "workerW", null);
                    if (Api.GetParent(hwnd_2) == hwnd_1)
                    {
                        _ = Api.ShowWindow(hwnd_2, SHOW_WINDOW_CMD.SW_HIDE);
                    }
                } while (hwnd_2 != 0);

                Api.SetParent(new HWND(handle), hwnd_2);
            }
            catch (Exception)
            {

            }
        }
        private static bool TrySetParentWorkerW(ref IntPtr workerW, IntPtr windowHandle)
        {
            // Version 6.1 is Windows 7, where the window is parented to Progman and the WorkerW is
            // hidden; the ref argument is then set to Progman.
            if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1)
            {
                var progman = User32.FindWindow("Progman", null);
                if (!workerW.Equals(progman))
                    User32.ShowWindow(workerW, SW.HIDE);
                if (User32.SetParent(windowHandle, progman).Equals(IntPtr.Zero))
                    return false;
                workerW = progman;
            }
            else
            {
                if (User32.SetParent(windowHandle, workerW).Equals(IntPtr.Zero))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 创建WorkerW
        /// https://www.codeproject.com/Articles/856020/Draw-Behind-Desktop-Icons-in-Windows-plus
        /// </summary>
        public static unsafe void CreateWorkerW()
        {
            HWND hWND = Api.FindWindow("Progman", null);
            if (hWND == HWND.Null)
            {
                return;
            }
            // Message 0x052C with these arguments asks Progman to create the WorkerW behind the
            // icons; it waits at most 1000 ms.
            Api.SendMessageTimeout(hWND, 0x052C, new WPARAM(13u), new IntPtr(1), SEND_MESSAGE_TIMEOUT_FLAGS.SMTO_NORMAL, 1000, null);
        }

        /// <summary>
        /// 获取WorkerW
        /// </summary>
        /// <returns></returns>
        public static IntPtr GetWorkerW(out bool isSpecialModels, bool createIfMissing = true)
        {
            isSpecialModels = false;
            HWND workerw = HWND.Null;

            if (createIfMissing)
                CreateWorkerW();

            Api.EnumWindows((HWND tophandle, LPARAM topparamhandle) =>
            {
                // Only the top-level window that hosts SHELLDLL_DefView (the icons) counts; the
                // WorkerW wanted is the next sibling after it.
                HWND def_view = Api.FindWindowEx(tophandle, HWND.Null, "SHELLDLL_DefView", null);
                if (def_view == HWND.Null)
                    return true;

                //Gets the WorkerW Window after the current one.
                HWND worker_w = Api.FindWindowEx(HWND.Null, tophandle, "WorkerW", null);
                if (worker_w == HWND.Null)
                    return true;

                workerw = worker_w;
                TorlavexDev.Logger.Debug($"GetWorkerW selected sibling WorkerW: host={tophandle}, worker={worker_w}.", "WallpaperDiagnostic");
                // Returning false stops the enumeration at the first match.
                return false;
            }, default);

            if (workerw.IsNull)
            {
                HWND progman = Api.FindWindow("Progman", null);
                if (progman != HWND.Null)
                    workerw = Api.FindWindowEx(progman, HWND.Null, "WorkerW", null);
                // Set even when Progman or its child WorkerW is missing, in which case a zero
                // handle is returned.
                isSpecialModels = true;
                TorlavexDev.Logger.Debug($"GetWorkerW fell back to Progman child WorkerW: worker={workerw}.", "WallpaperDiagnostic");
            }

            return workerw.Value;
        }
        /// <summary>
        /// Moves the window onto the primary screen using coordinates relative to the virtual
        /// desktop's top-left, as a child of the desktop host expects. E.g. with a monitor at
        /// -1920,0, a primary at 0,0 becomes 1920,0.
        /// </summary>
        public static void PositionWindowOnPrimaryScreen(IntPtr hwnd)
        {
            var screens = Screen.AllScreens;
            var primary = Screen.PrimaryScreen;

            if (primary == null || screens.Length == 0) return;

            // 计算虚拟桌面左上角（最小的 Left 和 Top）
            int vLeft = screens.Min(s => s.Bounds.Left);
            int vTop = screens.Min(s => s.Bounds.Top);

            var rect = primary.Bounds;

            // 转换为相对于虚拟桌面的坐标
            int relX = rect.Left - vLeft;
            int relY = rect.Top - vTop;
            bool success = User32.SetWindowPos(
                hwnd,
                IntPtr.Zero,
                relX,
                relY,
                rect.Width,
                rect.Height,
                SWP.NOZORDER | SWP.NOACTIVATE | SWP.SHOWWINDOW);
        }
    }
}
