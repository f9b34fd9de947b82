using System.Runtime.InteropServices;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// Info tip of a shell item (shobjidl_core.h). Only the first vtable method is declared;
    /// GetInfoFlags follows it and is not used.
    /// </summary>
    [ComImport]
    [Guid("00021500-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IQueryInfo
    {
        /// <summary>
        /// The tip is allocated by the shell with CoTaskMemAlloc; the marshaler copies and frees it.
        /// </summary>
        [PreserveSig]
        int GetInfoTip(uint dwFlags, [MarshalAs(UnmanagedType.LPWStr)] out string ppwszTip);
    }
}
