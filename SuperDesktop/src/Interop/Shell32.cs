using System;
using System.Runtime.InteropServices;
using ComIDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// shell32.dll functions used by the app (documented Win32 signatures). HRESULT-returning
    /// functions return the HRESULT; 0 is S_OK.
    /// </summary>
    public static class Shell32
    {
        [DllImport("shell32.dll", EntryPoint = "ILCreateFromPathW", CharSet = CharSet.Unicode)]
        public static extern IntPtr ILCreateFromPath(string pszPath);

        [DllImport("shell32.dll")]
        public static extern int ILGetSize(IntPtr pidl);

        [DllImport("shell32.dll")]
        public static extern void ILFree(IntPtr pidl);

        [DllImport("shell32.dll")]
        public static extern UIntPtr SHAppBarMessage(ABM dwMessage, ref APPBARDATA pData);

        [DllImport("shell32.dll")]
        public static extern int SHBindToObject(IShellFolder psf, IntPtr pidl, IntPtr pbc,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IntPtr ppv);

        [DllImport("shell32.dll")]
        public static extern int SHCreateDefaultContextMenu(ref DEFCONTEXTMENU pdcm,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IntPtr ppv);

        [DllImport("shell32.dll")]
        public static extern int SHCreateItemFromIDList(IntPtr pidl,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IntPtr ppv);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHCreateItemFromParsingName(string pszPath, IntPtr pbc,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IntPtr ppv);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHCreateLinks(IntPtr hwnd, string pszDir, ComIDataObject pDataObj,
            uint dwFlags, IntPtr ppidlLinks);

        /// <summary>
        /// Returns 0 on success. fAnyOperationsAborted is set when the user cancelled.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "SHFileOperationW", CharSet = CharSet.Unicode)]
        public static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        [DllImport("shell32.dll")]
        public static extern int SHGetDesktopFolder(out IShellFolder ppshf);

        [DllImport("shell32.dll")]
        public static extern int SHGetKnownFolderIDList([MarshalAs(UnmanagedType.LPStruct)] Guid rfid,
            uint dwFlags, IntPtr hToken, out IntPtr ppidl);

        [DllImport("shell32.dll")]
        public static extern int SHMultiFileProperties(ComIDataObject pdtobj, uint dwFlags);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SHObjectProperties(IntPtr hwnd, SHOP shopObjectType, string pszObjectName,
            string pszPropertyPage);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHParseDisplayName(string pszName, IntPtr pbc, out IntPtr ppidl,
            uint sfgaoIn, out uint psfgaoOut);

        [DllImport("shell32.dll", EntryPoint = "SHQueryRecycleBinW", CharSet = CharSet.Unicode)]
        public static extern int SHQueryRecycleBin(string pszRootPath, ref SHQUERYRBINFO pSHQueryRBInfo);
    }
}
