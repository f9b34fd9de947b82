using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace SuperDesktop.Helpers
{
    /// <summary>
    /// Icons from icon resources in files (exe, dll, ico) at a given pixel size, through the
    /// shell's icon extraction (SHDefExtractIcon); the link overlay comes from the stock shortcut
    /// icon (SHGetStockIconInfo).
    /// </summary>
    public static class IconExtractor
    {
        private const uint SIID_LINK = 29;
        private const uint SHGSI_ICONLOCATION = 0;
        private const int S_OK = 0;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHSTOCKICONINFO
        {
            public uint cbSize;
            public IntPtr hIcon;
            public int iSysImageIndex;
            public int iIcon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szPath;
        }

        [DllImport("shell32.dll", EntryPoint = "SHDefExtractIconW", CharSet = CharSet.Unicode)]
        private static extern int SHDefExtractIcon(string pszIconFile, int iIndex, uint uFlags,
            out IntPtr phiconLarge, IntPtr phiconSmall, uint nIconSize);

        [DllImport("shell32.dll")]
        private static extern int SHGetStockIconInfo(uint siid, uint uFlags, ref SHSTOCKICONINFO psii);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// The icon at index in file, size pixels square, as a bitmap the caller disposes. Throws
        /// when the file has no such icon.
        /// </summary>
        public static Bitmap GetIconBitmap(string file, int index, int size)
        {
            IntPtr hIcon = ExtractIcon(file, index, size);
            try
            {
                using var icon = Icon.FromHandle(hIcon);
                return icon.ToBitmap();
            }
            finally
            {
                DestroyIcon(hIcon);
            }
        }

        /// <summary>
        /// The shortcut arrow overlay, size pixels square. freeze makes the image usable from any
        /// thread.
        /// </summary>
        public static BitmapSource GetLinkIcon(int size, bool freeze)
        {
            var info = new SHSTOCKICONINFO { cbSize = (uint)Marshal.SizeOf<SHSTOCKICONINFO>() };
            Marshal.ThrowExceptionForHR(SHGetStockIconInfo(SIID_LINK, SHGSI_ICONLOCATION, ref info));
            IntPtr hIcon = ExtractIcon(info.szPath, info.iIcon, size);
            try
            {
                var source = Imaging.CreateBitmapSourceFromHIcon(hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                if (freeze)
                    source.Freeze();
                return source;
            }
            finally
            {
                DestroyIcon(hIcon);
            }
        }

        /// <summary>
        /// nIconSize carries the large size in its low word; no small icon is asked for.
        /// </summary>
        private static IntPtr ExtractIcon(string file, int index, int size)
        {
            int hr = SHDefExtractIcon(file, index, 0, out IntPtr hIcon, IntPtr.Zero, (uint)(size & 0xFFFF));
            if (hr != S_OK || hIcon == IntPtr.Zero)
                throw new System.ComponentModel.Win32Exception(hr, $"No icon {index} in {file}");
            return hIcon;
        }
    }
}
