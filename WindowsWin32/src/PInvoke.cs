using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.Graphics.Gdi;
using Windows.Win32.Security;
using Windows.Win32.System.DataExchange;
using Windows.Win32.System.Power;
using Windows.Win32.System.Shutdown;
using Windows.Win32.System.StationsAndDesktops;
using Windows.Win32.System.Threading;
using Windows.Win32.System.WindowsProgramming;
using Windows.Win32.UI.Accessibility;
using Windows.Win32.UI.Controls;
using Windows.Win32.UI.HiDpi;
using Windows.Win32.UI.Input.KeyboardAndMouse;
using Windows.Win32.UI.Input.Pointer;
using Windows.Win32.UI.Input.Touch;
using Windows.Win32.UI.Input;
using Windows.Win32.UI.TextServices;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Windows.Win32
{
    /// <summary>
    /// Raw P/Invoke declarations whose names do not clash with a friendly wrapper in <see cref="Api"/>.
    /// </summary>
    public static unsafe partial class PInvoke
    {
        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "LoadMenuIndirectW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HMENU LoadMenuIndirect(void* lpMenuTemplate);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HMENU GetMenu(HWND hWnd);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HMENU GetSystemMenu(HWND hWnd, BOOL bRevert);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HMENU CreateMenu();

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HMENU CreatePopupMenu();

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HCURSOR GetCursor();

        [DllImport("USER32.dll", ExactSpelling = true, EntryPoint = "SetWindowsHookW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HHOOK SetWindowsHook(int nFilterType, HOOKPROC pfnFilterProc);

        [DllImport("GDI32.dll", ExactSpelling = true, EntryPoint = "GetDeviceCaps", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int __PInvoke__GetDeviceCaps(HDC hdc, GET_DEVICE_CAPS_INDEX index);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HANDLE GetClipboardData(uint uFormat);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HDESK OpenInputDesktop(DESKTOP_CONTROL_FLAGS dwFlags, BOOL fInherit, DESKTOP_ACCESS_FLAGS dwDesiredAccess);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HDESK GetThreadDesktop(uint dwThreadId);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern HWINSTA GetProcessWindowStation();
    }
}
