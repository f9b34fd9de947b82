using System;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// SystemParametersInfo update flags (SPIF_*).
    /// </summary>
    [Flags]
    public enum SPIF : uint
    {
        UPDATEINIFILE = 0x0001,
        SENDCHANGE = 0x0002,
    }
}
