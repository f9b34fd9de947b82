using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// Context menu that also answers WM_MENUCHAR (shobjidl_core.h), in vtable order. The
    /// IContextMenu and IContextMenu2 methods are declared again to hold their slots.
    /// </summary>
    [ComImport]
    [Guid("BCFCE0A0-EC17-11D0-8D10-00A0C90F2719")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IContextMenu3
    {
        [PreserveSig]
        int QueryContextMenu(IntPtr hmenu, uint indexMenu, uint idCmdFirst, uint idCmdLast, CMF uFlags);

        [PreserveSig]
        int InvokeCommand(ref CMINVOKECOMMANDINFOEX pici);

        [PreserveSig]
        int GetCommandString(UIntPtr idCmd, uint uType, IntPtr pReserved,
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cchMax);

        [PreserveSig]
        int HandleMenuMsg(uint uMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Like HandleMenuMsg, plus WM_MENUCHAR; plResult receives the message result when not null.
        /// </summary>
        [PreserveSig]
        int HandleMenuMsg2(uint uMsg, IntPtr wParam, IntPtr lParam, IntPtr plResult);
    }
}
