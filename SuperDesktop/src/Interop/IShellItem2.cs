using System;
using System.Runtime.InteropServices;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// Shell item with property access (shobjidl_core.h): the IShellItem methods, then its own.
    /// Methods keep the vtable order up to GetString; the unused ones only hold their slots.
    /// </summary>
    [ComImport]
    [Guid("7E9FB0D3-919F-4307-AB2E-9B1860310C93")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellItem2
    {
        [PreserveSig]
        int BindToHandler(IntPtr pbc, [In] ref Guid bhid, [In] ref Guid riid, out IntPtr ppv);

        [PreserveSig]
        int GetParent(out IShellItem ppsi);

        [PreserveSig]
        int GetDisplayName(SIGDN sigdnName, [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);

        [PreserveSig]
        int GetAttributes(SFGAO sfgaoMask, out SFGAO psfgaoAttribs);

        [PreserveSig]
        int Compare(IShellItem psi, uint hint, out int piOrder);

        [PreserveSig]
        int GetPropertyStore(int flags, [In] ref Guid riid, out IntPtr ppv);

        [PreserveSig]
        int GetPropertyStoreWithCreateObject(int flags, IntPtr punkCreateObject, [In] ref Guid riid, out IntPtr ppv);

        [PreserveSig]
        int GetPropertyStoreForKeys(IntPtr rgKeys, uint cKeys, int flags, [In] ref Guid riid, out IntPtr ppv);

        [PreserveSig]
        int GetPropertyDescriptionList([In] ref PROPERTYKEY keyType, [In] ref Guid riid, out IntPtr ppv);

        [PreserveSig]
        int Update(IntPtr pbc);

        [PreserveSig]
        int GetProperty([In] ref PROPERTYKEY key, IntPtr ppropvar);

        [PreserveSig]
        int GetCLSID([In] ref PROPERTYKEY key, out Guid pclsid);

        [PreserveSig]
        int GetFileTime([In] ref PROPERTYKEY key, out long pft);

        [PreserveSig]
        int GetInt32([In] ref PROPERTYKEY key, out int pi);

        [PreserveSig]
        int GetString([In] ref PROPERTYKEY key, [MarshalAs(UnmanagedType.LPWStr)] out string ppsz);
    }
}
