using System.Runtime.InteropServices;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// Screen point in pixels (Win32 POINT).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;
    }
}
