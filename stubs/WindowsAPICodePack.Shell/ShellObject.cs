// Stand-in for WindowsAPICodePack's ShellObject and ShellThumbnail
// (Microsoft.WindowsAPICodePack.Shell): a shell item's display name, parsing name and thumbnail,
// read through IShellItem and IShellItemImageFactory.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellObject
    {
        private const uint SIGDN_NORMALDISPLAY = 0, SIGDN_DESKTOPABSOLUTEPARSING = 0x80028000;

        internal ShellObject(IShellItem item)
        {
            Name = DisplayName(item, SIGDN_NORMALDISPLAY);
            ParsingName = DisplayName(item, SIGDN_DESKTOPABSOLUTEPARSING);
            Thumbnail = new ShellThumbnail((IShellItemImageFactory)item);
        }

        public string Name { get; }

        public string ParsingName { get; }

        public ShellThumbnail Thumbnail { get; }

        private static string DisplayName(IShellItem item, uint sigdn)
        {
            var text = item.GetDisplayName(sigdn);
            try
            {
                return Marshal.PtrToStringUni(text);
            }
            finally
            {
                Marshal.FreeCoTaskMem(text);
            }
        }
    }

    public class ShellThumbnail
    {
        private readonly IShellItemImageFactory factory;

        internal ShellThumbnail(IShellItemImageFactory factory) => this.factory = factory;

        /// <summary>Size in pixels of the image that BitmapSource makes.</summary>
        public Size CurrentSize { get; set; }

        public BitmapSource BitmapSource
        {
            get
            {
                factory.GetImage(new SIZE { cx = (int)CurrentSize.Width, cy = (int)CurrentSize.Height }, 0, out var bitmap);
                try
                {
                    return Imaging.CreateBitmapSourceFromHBitmap(bitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    DeleteObject(bitmap);
                }
            }
        }

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr handle);
    }
}
