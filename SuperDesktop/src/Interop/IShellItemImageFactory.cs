using System;
using System.Runtime.InteropServices;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// Thumbnail/icon image of a shell item as an HBITMAP (shobjidl_core.h). The caller deletes the
    /// bitmap.
    /// </summary>
    [ComImport]
    [Guid("BCC18B79-BA16-442F-80C4-8A59C30C463B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellItemImageFactory
    {
        [PreserveSig]
        int GetImage(SIZE size, SIIGBF flags, out IntPtr phbm);
    }

    /// <summary>
    /// IShellItemImageFactory.GetImage options (SIIGBF_*).
    /// </summary>
    [Flags]
    public enum SIIGBF : int
    {
        BIGGERSIZEOK = 0x00000001,
    }
}
