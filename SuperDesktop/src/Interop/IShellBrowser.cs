using System;
using System.Runtime.InteropServices;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// Shell browser (shobjidl_core.h), after the two IOleWindow methods. Methods keep the vtable
    /// order up to QueryActiveShellView; the ones before it only hold their slots.
    /// </summary>
    [ComImport]
    [Guid("000214E2-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellBrowser
    {
        void GetWindow(out IntPtr phwnd);

        void ContextSensitiveHelp([MarshalAs(UnmanagedType.Bool)] bool fEnterMode);

        void InsertMenusSB(IntPtr hmenuShared, IntPtr lpMenuWidths);

        void SetMenuSB(IntPtr hmenuShared, IntPtr holemenuRes, IntPtr hwndActiveObject);

        void RemoveMenusSB(IntPtr hmenuShared);

        void SetStatusTextSB([MarshalAs(UnmanagedType.LPWStr)] string pszStatusText);

        void EnableModelessSB([MarshalAs(UnmanagedType.Bool)] bool fEnable);

        void TranslateAcceleratorSB(IntPtr pmsg, ushort wID);

        void BrowseObject(IntPtr pidl, uint wFlags);

        void GetViewStateStream(uint grfMode, out IntPtr ppStrm);

        void GetControlWindow(uint id, out IntPtr phwnd);

        void SendControlMsg(uint id, uint uMsg, IntPtr wParam, IntPtr lParam, out IntPtr pret);

        void QueryActiveShellView(out IShellView ppshv);
    }
}
