using System;
using System.Runtime.InteropServices;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// Input of SHCreateDefaultContextMenu (DEFCONTEXTMENU), in native field order. aKeys points
    /// at cKeys registry key handles that supply the verbs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DEFCONTEXTMENU
    {
        public IntPtr hwnd;
        // pcmcb (IContextMenuCB), cidl, apidl and punkAssociationInfo stay null/zero: callers build a
        // folder background menu without callback or selection.
        private IntPtr pcmcb;
        public IntPtr pidlFolder;
        public IShellFolder psf;
        private uint cidl;
        private IntPtr apidl;
        private IntPtr punkAssociationInfo;
        public uint cKeys;
        public IntPtr aKeys;
    }
}
