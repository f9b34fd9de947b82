using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// Shell context menu handler (shobjidl_core.h), in vtable order.
    /// </summary>
    [ComImport]
    [Guid("000214E4-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IContextMenu
    {
        [PreserveSig]
        int QueryContextMenu(IntPtr hmenu, uint indexMenu, uint idCmdFirst, uint idCmdLast, CMF uFlags);

        [PreserveSig]
        int InvokeCommand(ref CMINVOKECOMMANDINFOEX pici);

        [PreserveSig]
        int GetCommandString(UIntPtr idCmd, uint uType, IntPtr pReserved,
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cchMax);
    }
}
