using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using SuperDesktop.Mvvm;

namespace SuperDesktop.Models
{
    /// <summary>
    /// One wallpaper: an item of the wallpaper database, a user's imported file, or the "add" tile.
    /// Saved in the config as JSON (App.Config.Wallpaper, App.Config.CustomWallpapers).
    /// </summary>
    public class WallpaperInfo : ViewModelBase
    {
        // The extensions the import dialog offers (WallpaperViewModel).
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".bmp" };
        private static readonly string[] VideoExtensions = { ".mp4", ".mov", ".mkv", ".avi", ".webm", ".wmv" };

        public string GUID { get; set; }

        public string Name { get; set; }

        public WallpaperType Type { get; set; }

        /// <summary>
        /// Database category; imported wallpapers use -1 so they match no category view.
        /// </summary>
        public int Category { get; set; }

        /// <summary>
        /// File extension with its dot, e.g. ".jpg".
        /// </summary>
        public string Extension { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>
        /// Popularity; Hot_WQL and Hot_QHSEM are the same for those publish platforms.
        /// </summary>
        public int Hot { get; set; }

        public int Hot_WQL { get; set; }

        public int Hot_QHSEM { get; set; }

        public string[] WallpaperTags { get; set; }

        public bool IsVipWallpaper { get; set; }

        /// <summary>
        /// The file the user imported; set only for custom wallpapers.
        /// </summary>
        public string LocalFilePath { get; set; }

        public bool IsCustomWallpaper { get; set; }

        /// <summary>
        /// The tile that opens the import dialog, not a wallpaper.
        /// </summary>
        public bool IsAddCustomWallpaper { get; set; }

        /// <summary>
        /// An empty slot, not a wallpaper.
        /// </summary>
        public bool IsPlaceholder { get; set; }

        [JsonIgnore]
        public bool IsSearchResult { get; set; }

        [JsonIgnore]
        public bool IsBanner { get; set; }

        /// <summary>
        /// Where the wallpaper file is on this machine; for a custom wallpaper the imported file.
        /// </summary>
        public string LocalPath { get; set; }

        private BitmapImage preview;
        /// <summary>
        /// Thumbnail; null until loaded and after ReleasePreview. Raises PropertyChanged, which
        /// WallpaperCarousel listens to.
        /// </summary>
        [JsonIgnore]
        public BitmapImage Preview
        {
            get => preview;
            set => Set(nameof(Preview), ref preview, value);
        }

        public static bool IsImageFile(string path)
            => ImageExtensions.Contains(Path.GetExtension(path ?? string.Empty).ToLowerInvariant());

        public static bool IsVideoFile(string path)
            => VideoExtensions.Contains(Path.GetExtension(path ?? string.Empty).ToLowerInvariant());

        /// <summary>
        /// Makes the wallpaper file local. A custom wallpaper is its imported file; a database
        /// wallpaper is downloaded through WallpaperHelper (a file already there is kept), and
        /// LocalPath stays as it was when it cannot be fetched.
        /// </summary>
        public async Task DownloadAsync(bool async = false)
        {
            if (IsCustomWallpaper && !string.IsNullOrEmpty(LocalFilePath)) LocalPath = LocalFilePath;
            else if (IsDatabaseWallpaper) LocalPath = await SuperDesktop.Helpers.WallpaperHelper.DownloadWallpaperAsync(this) ?? LocalPath;
        }

        /// <summary>
        /// Loads Preview once. An imported image is its own preview; a database wallpaper's
        /// thumbnail is downloaded through WallpaperHelper; other items keep it null.
        /// </summary>
        public async Task DownloadPreviewAsync()
        {
            if (Preview == null && IsCustomWallpaper && IsImageFile(LocalFilePath) && File.Exists(LocalFilePath))
                Preview = LoadImage(LocalFilePath);
            else if (Preview == null && IsDatabaseWallpaper && await SuperDesktop.Helpers.WallpaperHelper.DownloadPreviewAsync(this) is string path)
                Preview = LoadImage(path);
        }

        private bool IsDatabaseWallpaper => !IsCustomWallpaper && !IsAddCustomWallpaper && !IsPlaceholder && !string.IsNullOrWhiteSpace(GUID);

        /// <summary>
        /// Banner items use the same preview as the grid.
        /// </summary>
        public Task DownloadBannerPreviewAsync() => DownloadPreviewAsync();

        public void ReleasePreview() => Preview = null;

        /// <summary>
        /// Makes this the configured wallpaper and shows the live desktop view.
        /// </summary>
        public async void SetAsWallpaper(bool showError = true, bool disableListening = true, bool restartExistingWallpaper = false)
        {
            await DownloadAsync();
            App.Config.Wallpaper = this;
            await Program.CurrentApp.ShowLiveDesktopViewAsync(showError, disableListening, restartExistingWallpaper);
        }

        /// <summary>
        /// Shows this wallpaper as a preview the user can confirm or undo; preserveSource leaves
        /// source and backups untouched (ArrangeWallpaperHelper).
        /// </summary>
        public void PreviewWallpaper()
        {
            _ = SuperDesktop.Helpers.ArrangeWallpaperHelper.ApplyUserWallpaperAsync(this, false, true,
                SuperDesktop.Helpers.ArrangeWallpaperHelper.BeginWallpaperOperation());
        }

        /// <summary>
        /// Previews an already downloaded wallpaper from its cached file.
        /// </summary>
        public Task PreviewCachedWallpaperAsync(string localPath)
        {
            LocalPath = localPath;
            return SuperDesktop.Helpers.ArrangeWallpaperHelper.ApplyUserWallpaperAsync(this, false, true,
                SuperDesktop.Helpers.ArrangeWallpaperHelper.BeginWallpaperOperation());
        }

        private static BitmapImage LoadImage(string path) => SuperDesktop.Helpers.WallpaperPreviewImageHelper.Load(path, Decode);

        private static BitmapImage Decode(string path)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.UriSource = new Uri(path, UriKind.Absolute);
            image.DecodePixelWidth = 400;
            image.EndInit();
            image.Freeze();
            return image;
        }
    }
}
