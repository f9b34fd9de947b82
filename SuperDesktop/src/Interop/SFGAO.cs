using System;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// Shell item attribute flags (SFGAO_*), as IShellItem.GetAttributes returns them.
    /// </summary>
    [Flags]
    public enum SFGAO : uint
    {
        CANCOPY = 0x00000001,
        CANMOVE = 0x00000002,
        CANLINK = 0x00000004,
        CANRENAME = 0x00000010,
        CANDELETE = 0x00000020,
        LINK = 0x00010000,
        HIDDEN = 0x00080000,
        FOLDER = 0x20000000,
    }
}
