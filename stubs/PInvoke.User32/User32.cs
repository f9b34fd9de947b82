// Stand-in for PInvoke.User32's User32 (namespace PInvoke): the user32 calls the code makes,
// GetDpiForSystem and SetWindowPos with its SetWindowPosFlags.
using System;
using System.Runtime.InteropServices;

namespace PInvoke
{
    public static class User32
    {
        [Flags]
        public enum SetWindowPosFlags : uint
        {
            SWP_FRAMECHANGED = 0x0020,
            SWP_SHOWWINDOW = 0x0040,
        }

        // Returns a UINT; the callers take it as int.
        [DllImport("user32.dll")]
        public static extern int GetDpiForSystem();

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags);
    }
}
