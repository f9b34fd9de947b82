using System;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// Flags of IContextMenu.QueryContextMenu (CMF_*).
    /// </summary>
    [Flags]
    public enum CMF : uint
    {
        EXPLORE = 0x00000004,
        CANRENAME = 0x00000010,
        NODEFAULT = 0x00000020,
        ITEMMENU = 0x00000080,
        EXTENDEDVERBS = 0x00000100,
    }
}
