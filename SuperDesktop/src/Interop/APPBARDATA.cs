using System;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// App bar data for SHAppBarMessage (APPBARDATA), in native field order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct APPBARDATA
    {
        public int cbSize;
        public IntPtr hWnd;
        public uint uCallbackMessage;
        // uEdge, rc and lParam keep the native layout; ABM.NEW and ABM.REMOVE do not read them.
        private uint uEdge;
        private RECT rc;
        private IntPtr lParam;
    }
}
