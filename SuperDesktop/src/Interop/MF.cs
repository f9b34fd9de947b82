using System;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// Menu flags (MF_*), also the MFT_* item types of MENUITEMINFO.fType.
    /// </summary>
    [Flags]
    public enum MF : uint
    {
        BYCOMMAND = 0x00000000,
        CHECKED = 0x00000008,
        POPUP = 0x00000010,
        BYPOSITION = 0x00000400,
        SEPARATOR = 0x00000800,
    }
}
