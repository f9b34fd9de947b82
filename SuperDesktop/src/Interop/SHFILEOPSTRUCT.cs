using System;
using System.Runtime.InteropServices;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// File operation for SHFileOperation (SHFILEOPSTRUCTW). pFrom and pTo are lists of paths,
    /// each ended by a null, the list ended by a second null.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SHFILEOPSTRUCT
    {
        // No owner window: the shell shows its dialogs unowned.
        private IntPtr hwnd;
        public FO wFunc;
        public string pFrom;
        public string pTo;
        public FOF fFlags;
        [MarshalAs(UnmanagedType.Bool)]
        public bool fAnyOperationsAborted;
        // hNameMappings and lpszProgressTitle keep the native layout; no caller sets them.
        private IntPtr hNameMappings;
        private string lpszProgressTitle;
    }
}
