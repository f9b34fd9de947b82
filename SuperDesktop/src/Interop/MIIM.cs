using System;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// MENUITEMINFO.fMask flags (MIIM_*).
    /// </summary>
    [Flags]
    public enum MIIM : uint
    {
        TYPE = 0x00000010,
        BITMAP = 0x00000080,
    }
}
