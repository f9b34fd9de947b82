using System;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// File dialog options (FOS_*).
    /// </summary>
    [Flags]
    public enum FOS : uint
    {
        PICKFOLDERS = 0x00000020,
        FORCEFILESYSTEM = 0x00000040,
        NOVALIDATE = 0x00000100,
        ALLOWMULTISELECT = 0x00000200,
        NOTESTFILECREATE = 0x00010000,
        DONTADDTORECENT = 0x02000000,
    }
}
