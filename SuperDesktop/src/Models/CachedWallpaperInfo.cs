namespace SuperDesktop.Models
{
    /// <summary>
    /// A wallpaper whose file is already downloaded, with the local path of that file, so it can
    /// be previewed without the database.
    /// </summary>
    public class CachedWallpaperInfo
    {
        public WallpaperInfo Wallpaper { get; set; }

        public string LocalPath { get; set; }
    }
}
