/*
 * The online wallpaper catalogue: loads the wallpaper database and the online wallpaper config
 * through the data source, keeps their last good copies under the app data folder for offline
 * starts, downloads database wallpapers and their thumbnails into App.WallpaperDirPath (keeping a
 * file already there), finds which are already downloaded, and counts the wallpapers that
 * are new since the last saved copy. The data source's base URL is the "WallpaperDataUrl" setting
 * of appsettings.json.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Netpower.Common;
using Newtonsoft.Json;
using SuperDesktop.Models;

namespace SuperDesktop.Helpers
{
    public static class WallpaperHelper
    {
        private const string Bucket = "windows-datas";
        private const string DataBaseOssPath = "SuperDesktop/WallpaperData.json";
        private const string OnlineConfigOssPath = "SuperDesktop/WallpaperConfig.json";
        private const string WallpaperOssPath = "SuperDesktop/Wallpapers/";
        private const string PreviewOssPath = "SuperDesktop/WallpaperPreviews/";

        public static WallpaperDataSource dataSource = new WallpaperDataSource(() => App.Configuration?["WallpaperDataUrl"]);

        /// <summary>
        /// Language code of the wallpaper service (App.LanguageSplit).
        /// </summary>
        public static string Lang { get; set; }

        /// <summary>
        /// Wallpapers of the last loaded database that are newer than every wallpaper of the copy
        /// saved before it; 0 on a first load.
        /// </summary>
        public static int NewPaperCount { get; private set; }

        private static readonly SemaphoreSlim dataBaseLock = new SemaphoreSlim(1, 1);
        private static WallpaperDataBase dataBase;

        /// <summary>
        /// The wallpaper cache, App.WallpaperDirPath, which Settings measures and clears; read
        /// through a delegate so that it can be pointed elsewhere where App (WPF) does not load.
        /// </summary>
        public static Func<string> WallpaperDir = () => App.WallpaperDirPath;

        public static string WallpaperDirPath => WallpaperDir();

        private static string DataBasePath => Path.Combine(App.AppdataDirPath, "WallpaperData.json");

        private static string OnlineConfigPath => Path.Combine(App.AppdataDirPath, "WallpaperConfig.json");

        public static void Init()
        {
            Directory.CreateDirectory(WallpaperDirPath);
        }

        /// <summary>
        /// The wallpaper database, loaded once per run: the online copy when it can be fetched and
        /// read, else the saved copy; null when neither exists.
        /// </summary>
        public static async Task<WallpaperDataBase> GetDataBaseAsync()
        {
            await dataBaseLock.WaitAsync();
            try
            {
                if (dataBase != null) return dataBase;
                var saved = ReadJsonFile<WallpaperDataBase>(DataBasePath);
                var json = await DownloadTextAsync(DataBaseOssPath);
                var online = ParseJson<WallpaperDataBase>(json);
                if (online?.WallpaperInfos != null)
                {
                    NewPaperCount = CountNewWallpapers(saved, online);
                    WriteTextFile(DataBasePath, json);
                    dataBase = online;
                }
                else dataBase = saved;
                return dataBase;
            }
            finally
            {
                dataBaseLock.Release();
            }
        }

        /// <summary>
        /// Wallpapers of online newer than the newest of saved; 0 when there is no saved copy.
        /// </summary>
        public static int CountNewWallpapers(WallpaperDataBase saved, WallpaperDataBase online)
        {
            if (saved?.WallpaperInfos == null || saved.WallpaperInfos.Count == 0 || online?.WallpaperInfos == null) return 0;
            var newest = saved.WallpaperInfos.Max(x => x.CreateTime);
            return online.WallpaperInfos.Count(x => x.CreateTime > newest);
        }

        /// <summary>
        /// The online wallpaper config, else the saved copy, else null.
        /// </summary>
        public static async Task<WallpaperOnlineConfig> GetOnlineConfigAsync(CancellationToken cancellationToken)
        {
            var json = await DownloadTextAsync(OnlineConfigOssPath);
            cancellationToken.ThrowIfCancellationRequested();
            var online = ParseJson<WallpaperOnlineConfig>(json);
            if (online != null)
            {
                WriteTextFile(OnlineConfigPath, json);
                return online;
            }
            return ReadJsonFile<WallpaperOnlineConfig>(OnlineConfigPath);
        }

        /// <summary>
        /// Database wallpapers of this type whose file is already downloaded.
        /// </summary>
        public static async Task<List<CachedWallpaperInfo>> GetCachedWallpapersAsync(WallpaperType type)
        {
            var infos = (await GetDataBaseAsync())?.WallpaperInfos;
            if (infos == null) return new List<CachedWallpaperInfo>();
            return infos.Where(x => x != null && x.Type == type && !string.IsNullOrWhiteSpace(x.GUID))
                .Select(x => new CachedWallpaperInfo { Wallpaper = x, LocalPath = GetLocalPath(x) })
                .Where(x => File.Exists(x.LocalPath))
                .ToList();
        }

        /// <summary>
        /// Downloads the most popular free dynamic wallpaper when no dynamic wallpaper is
        /// downloaded yet, so one can be shown offline.
        /// </summary>
        public static async Task EnsureOneDynamicWallpaperCachedAsync()
        {
            try
            {
                if ((await GetCachedWallpapersAsync(WallpaperType.Dynamic)).Count > 0) return;
                var wallpaper = (await GetDataBaseAsync())?.WallpaperInfos
                    .Where(x => x != null && x.Type == WallpaperType.Dynamic && !x.IsVipWallpaper && !string.IsNullOrWhiteSpace(x.GUID))
                    .OrderByDescending(x => x.Hot)
                    .FirstOrDefault();
                if (wallpaper == null) return;
                await DownloadWallpaperAsync(wallpaper);
            }
            catch (Exception e)
            {
                NetpowerDev.Logger.Debug($"Cache dynamic wallpaper failed: {e.Message}", "Wallpaper");
            }
        }

        /// <summary>
        /// Where a database wallpaper's file is kept: Wallpaper\{GUID}{Extension}.
        /// </summary>
        public static string GetLocalPath(WallpaperInfo info) => Path.Combine(WallpaperDirPath, info.GUID + info.Extension);

        /// <summary>
        /// A database wallpaper's file at GetLocalPath, or null when it is not there and could not
        /// be fetched.
        /// </summary>
        public static Task<string> DownloadWallpaperAsync(WallpaperInfo info)
            => DownloadToLocalPathAsync(WallpaperOssPath + info.GUID + info.Extension, GetLocalPath(info));

        /// <summary>
        /// A database wallpaper's thumbnail at Wallpaper\Previews\{GUID}.jpg, or null.
        /// </summary>
        public static Task<string> DownloadPreviewAsync(WallpaperInfo info)
            => DownloadToLocalPathAsync(PreviewOssPath + info.GUID + ".jpg", Path.Combine(WallpaperDirPath, "Previews", info.GUID + ".jpg"));

        /// <summary>
        /// Fetches an object to path through a temporary file, so path never holds a partial file;
        /// a file already at path is kept. Returns path, or null when there is no file there.
        /// </summary>
        private static async Task<string> DownloadToLocalPathAsync(string ossPath, string path)
        {
            if (File.Exists(path)) return path;
            var temporaryPath = path + "." + Guid.NewGuid().ToString("N") + ".download";
            try
            {
                if (await dataSource.DownloadFile(Bucket, ossPath, temporaryPath)) File.Move(temporaryPath, path, true);
            }
            catch (Exception e)
            {
                // Another download of the same file may have finished first and hold it open.
                NetpowerDev.Logger.Debug($"Save {path} failed: {e.Message}", "Wallpaper");
                File.Delete(temporaryPath);
            }
            return File.Exists(path) ? path : null;
        }

        private static async Task<string> DownloadTextAsync(string ossPath)
        {
            using (var obj = await dataSource.GetOssObject(Bucket, ossPath))
            {
                if (obj == null) return null;
                using (var reader = new StreamReader(obj.ResponseStream, Encoding.UTF8))
                {
                    return await reader.ReadToEndAsync();
                }
            }
        }

        private static T ParseJson<T>(string json) where T : class
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException e)
            {
                NetpowerDev.Logger.Debug($"Read {typeof(T).Name} failed: {e.Message}", "Wallpaper");
                return null;
            }
        }

        private static T ReadJsonFile<T>(string path) where T : class
        {
            try
            {
                return File.Exists(path) ? ParseJson<T>(File.ReadAllText(path, Encoding.UTF8)) : null;
            }
            catch (IOException)
            {
                return null;
            }
        }

        private static void WriteTextFile(string path, string text)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, text, Encoding.UTF8);
            }
            catch (IOException e)
            {
                NetpowerDev.Logger.Debug($"Save {path} failed: {e.Message}", "Wallpaper");
            }
        }
    }
}
