using System;
using System.Collections.Concurrent;
using System.Windows.Media.Imaging;

namespace SuperDesktop.Helpers
{
    /// <summary>
    /// Keeps the decoded wallpaper previews by file path, so a preview shown again is not decoded
    /// twice. The wallpaper list clears it when the user scrolls, letting the previews that scrolled
    /// away be collected.
    /// </summary>
    public static class WallpaperPreviewImageHelper
    {
        private static readonly ConcurrentDictionary<string, BitmapImage> previews = new(StringComparer.OrdinalIgnoreCase);

        public static BitmapImage Load(string path, Func<string, BitmapImage> decode) => previews.GetOrAdd(path, decode);

        public static void Clear() => previews.Clear();
    }
}
