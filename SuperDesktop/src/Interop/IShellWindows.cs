using System;
using System.Runtime.InteropServices;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// Collection of the open shell windows (exdisp.h), dual interface. Methods keep the vtable
    /// order up to FindWindowSW; the ones before it only hold their slots. The two VARIANT*
    /// locations are passed as by-value VARIANTs, which the 64-bit calling convention hands over
    /// by address.
    /// </summary>
    [ComImport]
    [Guid("85CB6900-4D95-11CF-960C-0080C7F4EE85")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IShellWindows
    {
        int Count { get; }

        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Item([MarshalAs(UnmanagedType.Struct)] object index);

        [return: MarshalAs(UnmanagedType.IUnknown)]
        object _NewEnum();

        void Register([MarshalAs(UnmanagedType.IDispatch)] object pid, int hwnd, int swClass, out int plCookie);

        void RegisterPending(int lThreadId, [MarshalAs(UnmanagedType.Struct)] object pvarloc,
            [MarshalAs(UnmanagedType.Struct)] object pvarlocRoot, int swClass, out int plCookie);

        void Revoke(int lCookie);

        void OnNavigate(int lCookie, [MarshalAs(UnmanagedType.Struct)] object pvarLoc);

        void OnActivated(int lCookie, [MarshalAs(UnmanagedType.VariantBool)] bool fActive);

        [return: MarshalAs(UnmanagedType.IDispatch)]
        object FindWindowSW([MarshalAs(UnmanagedType.Struct)] object pvarLoc,
            [MarshalAs(UnmanagedType.Struct)] object pvarLocRoot, int swClass, out int phwnd, int swfwOptions);
    }

    /// <summary>
    /// ShellWindows coclass (CLSID_ShellWindows); create it and cast to IShellWindows.
    /// </summary>
    [ComImport]
    [Guid("9BA05972-F6A8-11CF-A442-00A0C90A8F39")]
    public class ShellWindows
    {
    }
}
