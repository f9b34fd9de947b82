using System;
using System.Runtime.InteropServices;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// Menu item description (MENUITEMINFOW), in native field order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct MENUITEMINFO
    {
        public int cbSize;
        public MIIM fMask;
        public MF fType;
        // fState, wID, hSubMenu, hbmpChecked, hbmpUnchecked, dwItemData, dwTypeData and cch keep
        // the native layout; no caller reads them.
        private uint fState;
        private uint wID;
        private IntPtr hSubMenu;
        private IntPtr hbmpChecked;
        private IntPtr hbmpUnchecked;
        private IntPtr dwItemData;
        private IntPtr dwTypeData;
        private uint cch;
        public IntPtr hbmpItem;
    }
}
