using System;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// SHFileOperation flags (FOF_*).
    /// </summary>
    [Flags]
    public enum FOF : ushort
    {
        RENAMEONCOLLISION = 0x0008,
        ALLOWUNDO = 0x0040,
        WANTNUKEWARNING = 0x4000,
    }
}
