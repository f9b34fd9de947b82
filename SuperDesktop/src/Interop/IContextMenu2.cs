using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// Context menu that draws and fills owner-drawn items and submenus (shobjidl_core.h), in
    /// vtable order. The IContextMenu methods are declared again because COM vtables do not
    /// follow C# interface inheritance.
    /// </summary>
    [ComImport]
    [Guid("000214F4-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IContextMenu2
    {
        [PreserveSig]
        int QueryContextMenu(IntPtr hmenu, uint indexMenu, uint idCmdFirst, uint idCmdLast, CMF uFlags);

        [PreserveSig]
        int InvokeCommand(ref CMINVOKECOMMANDINFOEX pici);

        [PreserveSig]
        int GetCommandString(UIntPtr idCmd, uint uType, IntPtr pReserved,
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cchMax);

        /// <summary>
        /// Passes WM_INITMENUPOPUP, WM_DRAWITEM or WM_MEASUREITEM to the handler; S_OK when handled.
        /// </summary>
        [PreserveSig]
        int HandleMenuMsg(uint uMsg, IntPtr wParam, IntPtr lParam);
    }
}
