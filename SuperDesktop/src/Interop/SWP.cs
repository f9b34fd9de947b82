using System;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// SetWindowPos flags (SWP_*).
    /// </summary>
    [Flags]
    public enum SWP : uint
    {
        NOSIZE = 0x0001,
        NOMOVE = 0x0002,
        NOZORDER = 0x0004,
        NOACTIVATE = 0x0010,
        DRAWFRAME = 0x0020,
        SHOWWINDOW = 0x0040,
        NOOWNERZORDER = 0x0200,
    }
}
