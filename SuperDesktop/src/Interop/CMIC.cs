using System;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// Flags of CMINVOKECOMMANDINFOEX.fMask (CMIC_MASK_*).
    /// </summary>
    [Flags]
    public enum CMIC : uint
    {
        UNICODE = 0x00004000,
        SHIFT_DOWN = 0x10000000,
        PTINVOKE = 0x20000000,
        CONTROL_DOWN = 0x40000000,
    }
}
