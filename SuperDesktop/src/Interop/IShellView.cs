using System;
using System.Runtime.InteropServices;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// Shell view (shobjidl_core.h), after the two IOleWindow methods. Methods keep the vtable
    /// order up to GetItemObject; the ones before it only hold their slots.
    /// </summary>
    [ComImport]
    [Guid("000214E3-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellView
    {
        void GetWindow(out IntPtr phwnd);

        void ContextSensitiveHelp([MarshalAs(UnmanagedType.Bool)] bool fEnterMode);

        [PreserveSig]
        int TranslateAccelerator(IntPtr pmsg);

        void EnableModeless([MarshalAs(UnmanagedType.Bool)] bool fEnable);

        void UIActivate(uint uState);

        void Refresh();

        void CreateViewWindow(IShellView psvPrevious, IntPtr pfs, IShellBrowser psb, IntPtr prcView, out IntPtr phWnd);

        void DestroyViewWindow();

        void GetCurrentInfo(IntPtr pfs);

        void AddPropertySheetPages(uint dwReserved, IntPtr pfn, IntPtr lparam);

        void SaveViewState();

        void SelectItem(IntPtr pidlItem, uint uFlags);

        /// <summary>
        /// uItem is an SVGIO_* value; ppv receives an AddRef'd pointer to interface riid.
        /// </summary>
        void GetItemObject(uint uItem, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IntPtr ppv);
    }
}
