using Aliyun.OSS;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SuperDesktop.Enums;
using SuperDesktop.Helpers;
using SuperDesktop.Mvvm;
using SuperDesktop.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace SuperDesktop.Models
{
    public sealed partial class ArrangeSkin : ViewModelBase
    {
        /// <summary>
        /// The raw desktop has no preview image and no wallpaper; it is marked only by
        /// IsRawDesktop.
        /// </summary>
        public static readonly ArrangeSkin RawDesktop = new ArrangeSkin { Name = LanguageHelper.GetResourceValue("OriginalDesktop"), IsRawDesktop = true };
        /// <summary>
        /// The built-in skins use the private (name, key) constructor, where key names a packed PNG
        /// under Resources/Images. Only this skin has a literal fallback name for a null resource
        /// lookup.
        /// </summary>
        public static readonly ArrangeSkin DefaultPartition = new ArrangeSkin(LanguageHelper.GetResourceValue("DefaultZoning")??"默认分区", "文件收纳@2x");
        public static readonly ArrangeSkin EfficientOffice = new ArrangeSkin(LanguageHelper.GetResourceValue("EfficientOfficeWork"), "高效办公");
        public static readonly ArrangeSkin Minimalism = new ArrangeSkin(LanguageHelper.GetResourceValue("Minimalism"), "极简主义");
        public static readonly ArrangeSkin SquareSpace = new ArrangeSkin(LanguageHelper.GetResourceValue("SquareSpace"), "方块空间");
        /// <summary>
        /// Stay-tuned skins still report clicks, but both commands return before any preview or
        /// apply. IsVipSkin is false for them.
        /// </summary>
        public static readonly ArrangeSkin Honeycomb = new ArrangeSkin(LanguageHelper.GetResourceValue("Honeycomb"), "蜂巢收纳") { IsStayTuned=true};
        public static readonly ArrangeSkin Dashboard = new ArrangeSkin(LanguageHelper.GetResourceValue("InstrumentPanel"), "仪表盘") { IsStayTuned = true };
        public static readonly ArrangeSkin IOS = new ArrangeSkin(LanguageHelper.GetResourceValue("IosStyle"), "iOS风格") { IsStayTuned = true };
        
        /// <summary>
        /// Catalog skins. LoadSkins also copies the first six into HotFunkySkins; the catalog path
        /// leaves HotFunkySkins untouched.
        /// </summary>
        public static ObservableCollection<ArrangeSkin> FunkySkins { get; } = new ObservableCollection<ArrangeSkin>();
        public static ObservableCollection<ArrangeSkin> HotFunkySkins { get; } = new ObservableCollection<ArrangeSkin>();
        /// <summary>
        /// A flat list of group skins across all loaded skins. UpdateSkin searches it by
        /// ArrangeName and GroupName, and LoadSingleSkin by ArrangeKey.
        /// </summary>
        public static ObservableCollection<GroupSkin> GroupSkins { get; } = new ObservableCollection<GroupSkin>();

        /// <summary>
        /// Every private constructor chains here, so each instance, built-in or loaded, gets its
        /// own pair of commands.
        /// </summary>
        public ArrangeSkin()
        {
            PreviewCommand = new AsyncRelayCommand(async () =>
            {
                GeneralHelper.ReportButtonClickEvent("桌面整理", $"预览-{Name}");
                ReportArrangeSkinClick("预览");
                if (IsStayTuned) return;
                // For the default partition, the trial is initialized before the preview is shown.
                if (ArrangeViewModel.IsDefaultPartition(this))
                {
                    await VIPManagHelper.InitializeDefaultDesktopTidyTrialAsync();
                }
                await MainViewModel.Instance.Arrange.PreviewSkin(this);
            });
            ApplyCommand = new AsyncRelayCommand(async () =>
            {
                GeneralHelper.ReportButtonClickEvent("桌面整理", Name);
                ReportArrangeSkinClick("使用");
                if (IsStayTuned) return;
                if (ArrangeViewModel.IsDefaultPartition(this))
                {
                    await VIPManagHelper.InitializeDefaultDesktopTidyTrialAsync();
                }
                // A blocked default partition shows the trial-expired notice. Any other blocked
                // skin opens the VIP prompt, tagged with a source string.
                if (!ArrangeViewModel.CanUseSkin(this))
                {
                    if (ArrangeViewModel.IsDefaultPartition(this))
                        VIPManagHelper.ShowDefaultDesktopTidyTrialExpired();
                    else
                        VIPManagHelper.OpenDefaultVIP("ArrangeSkinUse");
                    return;
                }
                var stopWatch = Stopwatch.StartNew();
                // The backup GUID changes only when the switch succeeds. It keeps its old value
                // when this skin has no Wallpaper, as with the built-in skins.
                if (await MainViewModel.Instance.Arrange.SwitchSkin(this, true, false, true))
                    ConfigBackup.Instance.GUID = Wallpaper?.GUID ?? ConfigBackup.Instance.GUID;
                Netpower.Common.NetpowerDev.Logger.Debug(stopWatch.ElapsedMilliseconds.ToString()+"切换皮肤时间（毫秒）", "Debug");
            });
        }

        /// <summary>
        /// The key is used only to locate the embedded preview PNG; Key and Wallpaper stay unset.
        /// </summary>
        private ArrangeSkin(string name, string key) : this()
        {
            Name = name;
            Preview = new BitmapImage(new Uri($"pack://application:,,,/SuperDesktop;component/Resources/Images/{key}.png"));
        }

        /// <summary>
        /// Name comes from the localized resource for dic["Key"], falling back to dic["Name"]. Each
        /// ControlTemplate entry becomes a GroupSkin whose dictionary key is the group name. It
        /// also needs sibling entries "Preview"+name and "Rect"+name. For example, "Docs" needs
        /// "PreviewDocs" and "RectDocs". A missing Rect entry makes the unboxing cast throw, and
        /// LoadSkins then skips this whole skin.
        /// </summary>
        private ArrangeSkin(ResourceDictionary dic) : this()
        {
            Netpower.Common.NetpowerDev.Logger.Debug(dic["Key"].ToString(), "Debug");
            Netpower.Common.NetpowerDev.Logger.Debug(dic["Name"].ToString(), "Debug");
            // When dic["Key"] is null, Name stays the empty string.
            string key = string.Empty;
            if (dic["Key"] != null)
            {
                key = LanguageHelper.GetResourceValue(dic["Key"].ToString());
                if (string.IsNullOrEmpty(key))
                {
                    key = dic["Name"].ToString();
                }
            }
            Name = key;

            Preview = (ImageSource)dic["Preview"];
            Wallpaper = new WallpaperInfo
            {
                GUID = (string)dic["Wallpaper"],
                Type = WallpaperType.Static,
                Extension = ".jpg",
            };
            foreach (string item in dic.Keys)
            {
                if (dic[item] is ControlTemplate)
                {
                    GroupSkin group = new GroupSkin
                    {
                        ArrangeName = Name,
                        GroupName = item,
                        Skin = (ControlTemplate)dic[item],
                        Preview = (ImageSource)dic["Preview" + item],
                    };
                                
                    Rect size = (Rect)dic["Rect" + item];
                    Groups.Add(group, size);
                   
                }
            }
        }

        /// <summary>
        /// Catalog skins start with only Key, Name and Wallpaper. PreviewImageSource is filled
        /// later by DownloadSkinPreview, and Groups by LoadSingleSkin or CheckSkinSettings.
        /// </summary>
        private ArrangeSkin(SkinDataModel model) : this()
        {
            Key = model.Key;
            string key = LanguageHelper.GetResourceValue(Key);
            if (string.IsNullOrEmpty(key)) Name = model.Name;
            else Name = key;
            Directory.CreateDirectory(Path.Combine(App.AppdataDirPath, "SkinPictures"));
            Wallpaper = new WallpaperInfo
            {
                GUID = model.Wallpaper,
                Type = WallpaperType.Static,
                Extension = ".jpg",
            };
        }

        /// <summary>
        /// Swaps the view model's GroupSkin for the instance in GroupSkins with the same
        /// ArrangeName and GroupName. If there is no match, Skin becomes null; a null Skin is left
        /// as is.
        /// </summary>
        private static void UpdateSkin(SkinViewModelBase viewModel)
        {
            if (viewModel == null) return;
            var skin = viewModel.Skin;
            if (skin != null) viewModel.Skin = GroupSkins.FirstOrDefault(x => x.ArrangeName == skin.ArrangeName && x.GroupName == skin.GroupName);
        }

        /// <summary>
        /// Downloads the combined skin assembly only when there is no local copy, or when the
        /// remote LastModified is newer than the local write time. Errors are reported and
        /// swallowed, so LoadSkins continues with whatever file is on disk.
        /// </summary>
        private static async Task DownloadSkinsAsync(string libPath)
        {
            try
            {
                using (var obj = await WallpaperHelper.dataSource.GetOssObject("windows-datas", "SuperDesktop/ArrangeSkin.dll"))
                {
                    if (obj != null)
                    {
                        FileInfo fi = new FileInfo(libPath);
                        // Writing the file stamps the local write time after the remote
                        // modification time. The next run therefore skips the download until the
                        // remote object changes again.
                        if (!fi.Exists || obj.Metadata.LastModified>fi.LastWriteTimeUtc)
                        {
                            // The stream is copied to a side file first and moved over the target
                            // only after the copy completes. A failed transfer leaves the previous
                            // assembly in place.
                            string temporaryPath = libPath + ".download";
                            using (var fs = new FileStream(temporaryPath, FileMode.Create))
                            {
                                obj.ResponseStream.CopyTo(fs);
                                await fs.FlushAsync();
                            }
                            File.Move(temporaryPath, libPath, true);
                            await Task.Delay(200);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GeneralHelper.ReportException(e);
            }
        }

        private static readonly SemaphoreSlim s_previewLoadSemaphore = new SemaphoreSlim(6, 6);
        private readonly SemaphoreSlim _previewLoadSemaphore = new SemaphoreSlim(1, 1);
        private bool _isPreviewLoading;

        /// <summary>
        /// Returns at once; the work runs on the thread pool. With DataServicesPlatform 0 the
        /// assembly next to the executable is used. Otherwise a copy in app data is refreshed from
        /// the store first. SkinUpdating stays true until the dispatcher work finishes.
        /// </summary>
        public static void LoadSkins()
        {
            MainViewModel.Instance.Arrange.SkinUpdating = true;
            Directory.CreateDirectory(App.AppdataDirPath);
            string libPath = Path.Combine(App.Config.DataServicesPlatform == 0 ? AppDomain.CurrentDomain.BaseDirectory : App.AppdataDirPath, "ArrangeSkin.dll");
            Task.Run(async () =>
            {
                if (App.Config.DataServicesPlatform != 0) await DownloadSkinsAsync(libPath);
                var dispatcher = Program.CurrentApp.Dispatcher;
                // Loading the assembly's resources and changing the bound collections run
                // synchronously on the UI dispatcher.
                dispatcher.Invoke(() =>
                {
                    if (File.Exists(libPath))
                    {
                        ResourceDictionary resources = null;
                        try
                        {
                            Assembly library = Assembly.LoadFrom(libPath);
                            resources = (ResourceDictionary)(library.GetType("SkinManager").GetProperty("Skins", BindingFlags.Public | BindingFlags.Static).GetValue(null));
                        }
                        catch (Exception e)
                        {
                            SuperDesktop.Helpers.GeneralHelper.ReportException(e);
                            return;
                        }

                        // Each merged dictionary is one skin. A dictionary that throws is reported
                        // and skipped without stopping the rest.
                        foreach (ResourceDictionary dic in resources.MergedDictionaries)
                        {
                            try { FunkySkins.Add(new ArrangeSkin(dic)); }
                            catch (Exception e) { GeneralHelper.ReportException(e); }
                        }

                        // The configured skin may be a separate instance with the same Name. It is
                        // re-pointed by name to the loaded skin first, then to one of the four
                        // classic built-ins. With no match it is left unchanged.
                        if (App.Config.ArrangeSkin != null)
                        {
                            var name = App.Config.ArrangeSkin.Name;
                            var skin = FunkySkins.FirstOrDefault(x => string.Equals(name, x.Name));
                            if (skin != null) App.Config.ArrangeSkin = skin;
                            else if (name == DefaultPartition.Name) App.Config.ArrangeSkin = DefaultPartition;
                            else if (name == EfficientOffice.Name) App.Config.ArrangeSkin = EfficientOffice;
                            else if (name == Minimalism.Name) App.Config.ArrangeSkin = Minimalism;
                            else if (name == SquareSpace.Name) App.Config.ArrangeSkin = SquareSpace;
                            MainViewModel.Instance.Arrange.SyncSkinSelectionWithConfig();
                        }

                        // Example: with 10 loaded skins, the hot list gets the first 6; with 4 it
                        // gets all 4.
                        int count = Math.Min(6, FunkySkins.Count);
                        for (int i = 0; i < count; i++)
                            HotFunkySkins.Add(FunkySkins[i]);
                        MainViewModel.Instance.Arrange.FunkySkins = FunkySkins;
                        // Only group skins that have a preview image enter GroupSkins, so
                        // UpdateSkin sets Skin to null for groups without one.
                        var info = FunkySkins.SelectMany(x => x.Groups.Keys);
                        foreach (var info1 in info)
                        {
                            if (info1.Preview == null) continue;
                            GroupSkins.Add(info1);
                        }

                        foreach (GroupViewModel groupModel in MainViewModel.Instance.Groups)
                        {
                            UpdateSkin(groupModel);
                        }
                        UpdateSkin(App.Config.Todo);
                        UpdateSkin(App.Config.ScreenshotPreview);
                        foreach (NoteViewModel noteModel in App.Config.Notes)
                        {
                            UpdateSkin(noteModel);
                        }
                        UpdateSkin(App.Config.Clock);
                    }
                });
                MainViewModel.Instance.Arrange.SkinUpdating = false;
            });
        }

        /// <summary>
        /// Always runs on the UI thread, re-dispatching itself if needed. While a content load is
        /// still running, every caller gets the same tracking task, so loads never overlap. The
        /// returned task ends when the content finishes or after 30 seconds, whichever is first.
        /// The content load continues past that limit.
        /// </summary>
        public static Task LoadSkinsTest()
        {
            Dispatcher dispatcher = Application.Current?.Dispatcher ?? throw new InvalidOperationException("The application dispatcher is unavailable.");
            // InvokeAsync with a Task-returning delegate produces a task of a task. Unwrap yields
            // the inner load.
            if (!dispatcher.CheckAccess()) return dispatcher.InvokeAsync(LoadSkinsTest).Task.Unwrap();
            // After a completed load, a new call starts another. The once-only flags skip the
            // catalog and resource phases, but preview retries and config syncing run again.
            if (skinContentTask != null && !skinContentTask.IsCompleted) return skinLoadTask;

            skinContentTask = LoadSkinContentAsync();
            skinLoadTask = TrackSkinLoadingAsync(skinContentTask, TimeSpan.FromSeconds(30));
            return skinLoadTask;
        }

        /// <summary>
        /// Bounds how long SkinUpdating stays true. After the timeout the flag is cleared while
        /// contentTask keeps running. Exceptions are only logged, and the flag is reset in every
        /// case.
        /// </summary>
        private static async Task TrackSkinLoadingAsync(Task contentTask, TimeSpan timeout)
        {
            MainViewModel.Instance.Arrange.SkinUpdating = true;
            try
            {
                var completedTask = await Task.WhenAny(contentTask, Task.Delay(timeout));
                if (completedTask == contentTask) await contentTask;
                else Netpower.Common.NetpowerDev.Logger.Debug("Skin page loading exceeded the UI wait limit; pending images will refresh on completion.", "ArrangeSkin");
            }
            catch (Exception exception)
            {
                Netpower.Common.NetpowerDev.Logger.Debug($"Skin page loading failed: {exception}", "ArrangeSkin");
            }
            finally
            {
                MainViewModel.Instance.Arrange.SkinUpdating = false;
            }
        }

        /// <summary>
        /// Runs in three phases. First the catalog is built once. Then missing previews are
        /// fetched. Then the per-skin resources are loaded once. Any exception is logged at the
        /// end. A flag that was not yet set makes the next call repeat its phase.
        /// </summary>
        private static async Task LoadSkinContentAsync()
        {
            try
            {
                if (!skinCatalogLoaded)
                {
                    // Directory creation, download, file read and JSON parsing happen on the
                    // thread pool. The await resumes on the dispatcher thread that called
                    // LoadSkinsTest, so the collections below are changed on the UI thread.
                    var models = await Task.Run(async () =>
                    {
                        Directory.CreateDirectory(App.AppdataDirPath);
                        Directory.CreateDirectory(Path.Combine(App.AppdataDirPath, DllDirName));
                        Directory.CreateDirectory(Path.Combine(App.AppdataDirPath, PictureDirName));
                        string libPath = Path.Combine(App.AppdataDirPath, DataPath);
                        await DownloadSkinsData(libPath);
                        // DownloadSkinsData logs and swallows its own failures, so an older local
                        // catalog is still used. Only a missing file stops the load here.
                        if (!File.Exists(libPath)) throw new FileNotFoundException("The skin catalog could not be downloaded.", libPath);

                        string json = File.ReadAllText(libPath, Encoding.UTF8);
                        var data = JsonConvert.DeserializeObject<List<SkinDataModel>>(json);
                        if (data == null || data.Count == 0) throw new InvalidDataException("The skin catalog is empty.");
                        return data;
                    });
                    var skins = models.Select(model => new ArrangeSkin(model)).ToArray();

                    // Stored for DownloadSkinPreview, which finds each skin's catalog entry by
                    // Key.
                    skinDataModel = models;
                    // Clearing before refilling keeps a retried catalog load from duplicating
                    // skins or group placeholders.
                    FunkySkins.Clear();
                    GroupSkins.Clear();
                    foreach (var skin in skins) FunkySkins.Add(skin);
                    foreach (var model in models) InitGroupSkins(model);
                    MainViewModel.Instance.Arrange.FunkySkins = FunkySkins;
                    skinCatalogLoaded = true;
                }

                // Every skin still lacking a preview downloads in parallel. Skins that fail are
                // retried once after one second; any still missing then stay null.
                await Task.WhenAll(FunkySkins.Where(skin => skin.PreviewImageSource == null).ToArray().Select(skin => skin.DownloadSkinPreview()));
                var missingPreviews = FunkySkins.Where(skin => skin.PreviewImageSource == null).ToArray();
                if (missingPreviews.Length > 0)
                {
                    await Task.Delay(TimeSpan.FromSeconds(1));
                    await Task.WhenAll(missingPreviews.Select(skin => skin.DownloadSkinPreview()));
                }

                if (!skinResourcesLoaded)
                {
                    // If this throws, skinResourcesLoaded stays false and the next call loads the
                    // assemblies again.
                    await LoadSingleSkin();
                    skinResourcesLoaded = true;
                }

                // Same by-name re-pointing as in LoadSkins, done after Groups are filled so the
                // selection sees the loaded templates.
                if (App.Config.ArrangeSkin != null)
                {
                    var name = App.Config.ArrangeSkin.Name;
                    var skin = FunkySkins.FirstOrDefault(item => string.Equals(name, item.Name));
                    if (skin != null) App.Config.ArrangeSkin = skin;
                    else if (name == DefaultPartition.Name) App.Config.ArrangeSkin = DefaultPartition;
                    else if (name == EfficientOffice.Name) App.Config.ArrangeSkin = EfficientOffice;
                    else if (name == Minimalism.Name) App.Config.ArrangeSkin = Minimalism;
                    else if (name == SquareSpace.Name) App.Config.ArrangeSkin = SquareSpace;
                    MainViewModel.Instance.Arrange.SyncSkinSelectionWithConfig();
                }

                foreach (var group in MainViewModel.Instance.Groups) UpdateSkin(group);
                UpdateSkin(App.Config.Todo);
                UpdateSkin(App.Config.ScreenshotPreview);
                foreach (var note in App.Config.Notes) UpdateSkin(note);
                UpdateSkin(App.Config.Clock);
            }
            catch (Exception exception)
            {
                Netpower.Common.NetpowerDev.Logger.Debug($"Load skin content failed: {exception}", "ArrangeSkin");
            }
        }

        /// <summary>
        /// Replaces the local catalog only when the downloaded JSON parses to a non-empty list;
        /// otherwise the existing file stays. A null object from the store returns quietly. All
        /// errors after the argument check are logged, not thrown.
        /// </summary>
        public static async Task DownloadSkinsData(string libPath)
        {
            if (string.IsNullOrWhiteSpace(libPath)) throw new ArgumentException("The skin catalog path is required.", nameof(libPath));

            string temporaryPath = null;
            try
            {
                using (var obj = await WallpaperHelper.dataSource.GetOssObject("windows-datas", "SuperDesktop/SkinData.json"))
                {
                    if (obj == null) return;
                    string json;
                    using (StreamReader reader = new StreamReader(obj.ResponseStream, Encoding.UTF8))
                    {
                        json = await reader.ReadToEndAsync();
                    }

                    var models = JsonConvert.DeserializeObject<List<SkinDataModel>>(json);
                    if (models == null || models.Count == 0) throw new InvalidDataException("The downloaded skin catalog is empty.");

                    // A GUID in the side file's name keeps concurrent downloads from writing into
                    // the same temporary file.
                    temporaryPath = libPath + "." + Guid.NewGuid().ToString("N") + ".download";
                    File.WriteAllText(temporaryPath, json, Encoding.UTF8);
                    // File.Replace swaps an existing file without keeping a backup; File.Move
                    // handles the case where there is no catalog yet.
                    if (File.Exists(libPath)) File.Replace(temporaryPath, libPath, null);
                    else File.Move(temporaryPath, libPath);
                }
            }
            catch (Exception exception)
            {
                Netpower.Common.NetpowerDev.Logger.Debug($"Download skin catalog failed: {exception}", "ArrangeSkin");
            }
            finally
            {
                // After a successful swap the side file no longer exists, so this cleanup only
                // matters on failure.
                DeleteSkinTemporaryFile(temporaryPath);
            }
        }

        /// <summary>
        /// Best effort only. A null or empty path does nothing, and a delete error is logged rather
        /// than thrown.
        /// </summary>
        private static void DeleteSkinTemporaryFile(string path)
        {
            if (string.IsNullOrEmpty(path)) return;
            try
            {
                if (File.Exists(path)) File.Delete(path);
            }
            catch (Exception exception)
            {
                Netpower.Common.NetpowerDev.Logger.Debug($"Skin temporary file cleanup failed: {exception}", "ArrangeSkin");
            }
        }

        [JsonIgnore]
        public bool IsPreviewLoading
        {
            get => _isPreviewLoading;
            // Raises a change only when the value actually changes. It is set only through
            // SetPreviewLoadingAsync.
            private set
            {
                if (_isPreviewLoading == value)
                {
                    return;
                }

                _isPreviewLoading = value;
                RaisePropertyChanged(nameof(IsPreviewLoading));
            }
        }

        private string key;

        [JsonIgnore]
        public Dictionary<GroupSkin, Rect> Groups { get; } = new Dictionary<GroupSkin, Rect>();

        /// <summary>
        /// OnLoad decodes the whole image during EndInit, so the stream can be closed when the
        /// using block ends. Freezing lets the bitmap be created off the UI thread and then
        /// assigned on the dispatcher.
        /// </summary>
        private static BitmapImage LoadPreviewImage(string path)
        {
            using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.CreateOptions = BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile;
                bitmap.StreamSource = fileStream;
                bitmap.EndInit();
                bitmap.Freeze();
                return bitmap;
            }
        }

        /// <summary>
        /// Sets the flag directly when there is no dispatcher or the caller is already on it.
        /// Otherwise it posts the assignment and returns that operation's task.
        /// </summary>
        private Task SetPreviewLoadingAsync(bool value)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                IsPreviewLoading = value;
                return Task.CompletedTask;
            }

            return dispatcher.InvokeAsync(() => IsPreviewLoading = value).Task;
        }

        /// <summary>
        /// Example: Wallpaper "abc" with SkinPreview gives SkinPictures/abc_SkinPreview.png. With
        /// Skin, key "Docs" and i = 2 it gives abc_Skin_Docs2.png. With the default i, it gives
        /// "-1". Other enum values give null.
        /// </summary>
        public static string GetSkinPicturesLocalPath(SkinDataModel info, SkinEnum size, string key = "", int i = -1)
        {
            switch (size)
            {
                case SkinEnum.SkinPreview:
                    return Path.Combine(App.AppdataDirPath, "SkinPictures", $"{info.Wallpaper}_{size}.png");
                case SkinEnum.Skin:
                    return Path.Combine(App.AppdataDirPath, "SkinPictures", $"{info.Wallpaper}_{size}_{key}{i}.png");
            }
            return null;
        }

        /// <summary>
        /// A cached local file is returned without contacting the store. The remote path mirrors
        /// the local file name under the SkinPictures prefix. A failed download, or any error other
        /// than the handled IOException, gives null.
        /// </summary>
        public static async Task<string> DownloadSkinsPicturesAsync(SkinDataModel info, SkinEnum size, string key = "", int i = -1)
        {
            if (info == null) throw new ArgumentNullException(nameof(info));

            string localPath = GetSkinPicturesLocalPath(info, size, key, i);
            if (string.IsNullOrEmpty(localPath)) return null;

            string ossPath = size == SkinEnum.SkinPreview
                ? $"SuperDesktop/SkinPictures/{info.Wallpaper}_{size}.png"
                : $"SuperDesktop/SkinPictures/{info.Wallpaper}_{size}_{key}{i}.png";

            string temporaryPath = null;
            try
            {
                // The existence check and the rest of the download run inside the try, so finally
                // always removes a leftover side file.
                if (File.Exists(localPath)) return localPath;
                Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                temporaryPath = localPath + "." + Guid.NewGuid().ToString("N") + ".download";

                if (!await WallpaperHelper.dataSource.DownloadFile("windows-datas", ossPath, temporaryPath)) 
                {
                        return null;
                   
                }
                // If another download placed the file first, the move is skipped and the side file
                // is removed in finally.
                if (!File.Exists(localPath)) File.Move(temporaryPath, localPath);
                return localPath;
            }
            catch (IOException) when (File.Exists(localPath))
            {
                return localPath;
            }
            catch (Exception exception)
            {
                Netpower.Common.NetpowerDev.Logger.Debug($"Download skin image failed: {exception}", "ArrangeSkin");
                return null;
            }
            finally
            {
                DeleteSkinTemporaryFile(temporaryPath);
            }
        }

        /// <summary>
        /// Downloads this skin's catalogue preview picture (once) and shows it as
        /// PreviewImageSource; on failure PreviewImageSource stays null, so the caller can retry.
        /// </summary>
        public async Task DownloadSkinPreview()
        {
            // Only catalog skins have an entry here. Built-in and resource-dictionary skins return
            // before the loading flag is touched. The flag is cleared in finally even when no path
            // or image is obtained.
            var model = skinDataModel?.FirstOrDefault(x => x.Key == Key);
            if (model == null) return;
            await SetPreviewLoadingAsync(true);
            try
            {
                string path = await DownloadSkinsPicturesAsync(model, SkinEnum.SkinPreview);
                if (path == null) return;
                var image = LoadPreviewImage(path);
                var dispatcher = Application.Current?.Dispatcher;
                if (dispatcher == null || dispatcher.CheckAccess()) PreviewImageSource = image;
                else await dispatcher.InvokeAsync(() => PreviewImageSource = image);
            }
            catch (Exception exception)
            {
                Netpower.Common.NetpowerDev.Logger.Debug($"Load skin preview failed: {exception}", "ArrangeSkin");
            }
            finally
            {
                await SetPreviewLoadingAsync(false);
            }
        }

        /// <summary>
        /// Adds placeholder group skins, one per name in SkinCount, numbered from 1 in catalog
        /// order. They have no template until LoadSingleSkin or GetSkinTemplate matches them by
        /// ArrangeKey and GroupName. ArrangeName is the catalog name, not the localized Name.
        /// </summary>
        public static void InitGroupSkins(SkinDataModel info)
        {
            int i = 1;
            foreach (var item in info.SkinCount)
            {
                GroupSkin group = new GroupSkin()
                {
                    ArrangeName = info.Name,
                    GroupName = item,
                    ArrangeKey = info.Key,
                    Subscript = i
                };
                GroupSkins.Add(group);
                i++;
            }
        }

        /// <summary>
        /// The local path is returned even when the download throws, so the file there may be
        /// missing or stale.
        /// </summary>
        public async Task<string> DownloadSkinDll()
        {
            string path = GetSkinDllLocalPath(key: Key);
            try
            {
                await DownloadSkinDlAsync(Key, path);
            }
            catch (Exception)
            {
            }
            return path;
        }

        /// <summary>
        /// Example: key "k1" resolves to SkinDll/k1.dll under the app data directory.
        /// </summary>
        public string GetSkinDllLocalPath(string key)
        {
            string localPath = Path.Combine(App.AppdataDirPath, DllDirName, key + DllExt);
            return localPath;
        }

        /// <summary>
        /// Unlike DownloadSkinDllStatic, this downloads even when the file already exists, writing
        /// straight to the target path.
        /// </summary>
        public async Task<string> DownloadSkinDlAsync(string key, string path)
        {
            string osspath = $"{DllOssPath}{key}{DllExt}";
            await WallpaperHelper.dataSource.DownloadFileAsync("windows-datas", osspath, path);
            return null;
        }

        /// <summary>
        /// Reads only the first merged dictionary of the assembly's SkinManager.Skins. It resets
        /// Wallpaper and rebuilds Groups, leaving GroupSkins and Subscript untouched.
        /// </summary>
        public async Task GetDllResources(string path)
        {
            Assembly dll = await Task.Run(() => Assembly.LoadFile(path));
            var dics = (ResourceDictionary)dll.GetType("SkinManager").GetProperty("Skins", BindingFlags.Static | BindingFlags.Public).GetValue(null);
            ResourceDictionary dic = dics.MergedDictionaries[0];
            Wallpaper = new WallpaperInfo
            {
                GUID = (string)dic["Wallpaper"],
                Type = WallpaperType.Static,
                Extension = ".jpg",
            };
            // Cleared first, so reloading replaces this skin's groups instead of adding to them.
            Groups.Clear();
            foreach (string item in dic.Keys)
            {
                var s = dic[item];
       
                if (s is ControlTemplate)
                {
                    GroupSkin group = new GroupSkin
                    {
                        ArrangeName = Name,
                        GroupName = item,
                        Skin = (ControlTemplate)dic[item],
                        Preview = (ImageSource)dic["Preview" + item],
                    };
                    Rect size = (Rect)dic["Rect" + item];
                    Groups.Add(group, size);
                }
            }
        }

        public async Task CheckSkinSettings()
        {
            // Built-in skins, and anything IsDefaultPartition accepts, have no per-skin assembly
            // to fetch.
            if (ReferenceEquals(this,RawDesktop)||
                ArrangeViewModel.IsDefaultPartition(this) || 
                ReferenceEquals(this, EfficientOffice) || 
                ReferenceEquals(this, Minimalism) || 
                ReferenceEquals(this, SquareSpace)||
                ReferenceEquals(this, Honeycomb) ||
                ReferenceEquals(this, Dashboard)||
                ReferenceEquals(this,IOS)) return;

            string path = await DownloadSkinDll();
            await GetDllResources(path);
        }

        /// <summary>
        /// First makes sure the applied skin's assembly is on disk. Then every non-empty DLL under
        /// SkinDll is loaded and matched to a catalog skin by its dictionary Key; unmatched
        /// assemblies are skipped. Load or cast failures for a whole assembly propagate to the
        /// caller. A failing group entry is swallowed and skips only that group.
        /// </summary>
        public static async Task LoadSingleSkin()
        {
            await EnsureSkinHaveDll();

            var directoryPath = Path.Combine(App.AppdataDirPath, DllDirName);
            var dllFiles = Directory.GetFiles(directoryPath, "*.dll", SearchOption.AllDirectories).Where(file =>
            {
                try
                {
                    var fileInfo = new FileInfo(file);
                    return fileInfo.Exists && fileInfo.Length > 0;
                }
                catch
                {
                    return false;
                }
            }).ToList();

            foreach (var path in dllFiles)
            {
                Assembly dll = await Task.Run(() => Assembly.LoadFile(path));
                var dics = (ResourceDictionary)dll.GetType("SkinManager").GetProperty("Skins", BindingFlags.Static | BindingFlags.Public).GetValue(null);
                ResourceDictionary dic = dics.MergedDictionaries[0];
                var info = (string)dic["Key"];
                var skininfo = FunkySkins.FirstOrDefault(x => x.Key == info.ToString());
                if (skininfo == null) continue;
                skininfo.Groups.Clear();
                skininfo.Wallpaper = new WallpaperInfo
                {
                    GUID = (string)dic["Wallpaper"],
                    Type = WallpaperType.Static,
                    Extension = ".jpg",
                };
                // Subscript numbers the ControlTemplate entries from 1 in dictionary enumeration
                // order.
                int Subscript = 1;
                // A deferred query, evaluated again on each FirstOrDefault below.
                var group = GroupSkins.Where(x => x.ArrangeKey == info);
                foreach (string item in dic.Keys)
                {
                    try
                    {
                        var s = dic[item];
                        if (s is ControlTemplate)
                        {
                            GroupSkin skin = new GroupSkin
                            {
                                ArrangeName = skininfo.Name,
                                GroupName = item,
                                Skin = (ControlTemplate)dic[item],
                                Preview = (ImageSource)dic["Preview" + item],
                                Subscript = Subscript
                            };

                            Rect rect = (Rect)dic["Rect" + item];
                            skininfo.Groups.Add(skin, rect);

                            // Filling the placeholder's template in place also updates view models
                            // that already hold that GroupSkin instance.
                            var g = group.FirstOrDefault(x => x.GroupName == skin.GroupName);
                            if (g != null)
                            {
                                g.Skin= (ControlTemplate)dic[item];
                            }
                            Subscript++;
                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Does the same work as one iteration of LoadSingleSkin for a single skin, but without
        /// per-entry error handling. The skin to update is found by the dictionary's Key, not by
        /// the argument's reference.
        /// </summary>
        public static async Task GetSkinTemplate(ArrangeSkin arrangeSkin)
        {
            string path = await DownloadSkinDllStatic(arrangeSkin);
            Assembly dll = await Task.Run(() => Assembly.LoadFile(path));
            var dics = (ResourceDictionary)dll.GetType("SkinManager").GetProperty("Skins", BindingFlags.Static | BindingFlags.Public).GetValue(null);
            ResourceDictionary dic = dics.MergedDictionaries[0];
            var info = (string)dic["Key"];
            var skininfo = FunkySkins.FirstOrDefault(x => x.Key == info.ToString());
            skininfo.Groups.Clear();
            int Subscript = 1;
            var group = GroupSkins.Where(x => x.ArrangeKey == info);
            foreach (string item in dic.Keys)
            {
                var s = dic[item];
                if (s is ControlTemplate)
                {
                    GroupSkin skin = new GroupSkin
                    {
                        ArrangeName = skininfo.Name,
                        GroupName = item,
                        Skin = (ControlTemplate)dic[item],
                        Preview = (ImageSource)dic["Preview" + item],
                        Subscript = Subscript
                    };
                    Rect rect = (Rect)dic["Rect" + item];
                    skininfo.Groups.Add(skin, rect);


                    var g = group.FirstOrDefault(x => x.GroupName == skin.GroupName);
                    if (g != null)
                    {
                        g.Skin = (ControlTemplate)dic[item];
                    }
                    Subscript++;
                }
            }
        }

        public static async Task<string> DownloadSkinDllStatic(ArrangeSkin arrangeSkin)
        {
            string path = Path.Combine(App.AppdataDirPath, DllDirName, arrangeSkin.Key + DllExt);
            // An existing file is reused as is, so this path never refreshes a cached assembly.
            if (!File.Exists(path))
            {
                string osspath = $"{DllOssPath}{arrangeSkin.Key}{DllExt}";
                await WallpaperHelper.dataSource.DownloadFileAsync("windows-datas", osspath, path);
            }
            return path;
        }

        /// <summary>
        /// Acts only on the configured skin, and only when it has no Groups yet. CheckSkinSettings
        /// then downloads its assembly, so the folder scan in LoadSingleSkin finds it.
        /// </summary>
        public static async Task EnsureSkinHaveDll()
        {
            if (App.Config.ArrangeSkin == null) return;
            var appliedKey = App.Config.ArrangeSkin.Key;
            var appliedskin = FunkySkins.FirstOrDefault(x => x.key == appliedKey);
            if (appliedskin != null && appliedskin.Groups.Count == 0)
            {
                await appliedskin.CheckSkinSettings();
            }
        }

        #region Update

        private bool IsMatchingModel(SkinDataModel x) => string.Equals(Key, x.Key);

        public string Name { get; set; }

        public bool IsRawDesktop { get; set; }

        [JsonIgnore]
        public WallpaperInfo Wallpaper { get; set; }

        [JsonIgnore]
        public ImageSource Preview { get; set; }       

        [JsonIgnore]
        public bool IsStayTuned { get; set; }

        [JsonIgnore]
        public bool IsVipSkin
        {
            // Stay-tuned skins are never VIP; every other skin is VIP unless
            // ArrangeViewModel.IsFreeSkin accepts it.
            get=> !IsStayTuned && !ArrangeViewModel.IsFreeSkin(this);
        }

        [JsonIgnore]
        public RelayCommand ApplyCommand { get; set; }

        [JsonIgnore]
        public RelayCommand PreviewCommand { get; set; }

        [JsonIgnore]
        public bool IsSelected { get => isSelected; set => Set(nameof(IsSelected), ref isSelected, value); }

        [JsonIgnore]
        public static List<SkinDataModel> skinDataModel { get; set; }

        /// <summary>
        /// Skins that belong to neither partition type, such as the raw desktop and stay-tuned
        /// skins, are not reported.
        /// </summary>
        private void ReportArrangeSkinClick(string operation)
        {
            string partitionType = GetPartitionType();
            if (string.IsNullOrWhiteSpace(partitionType)) return;

            SDTrackHelper.ReportArrangeSkinClick(partitionType, operation, Name);
        }

        private string GetPartitionType()
        {
            // A separate instance that carries a classic built-in's Name also counts as classic,
            // not just the static instances themselves.
            if (ReferenceEquals(this, DefaultPartition)
                || ReferenceEquals(this, EfficientOffice)
                || ReferenceEquals(this, Minimalism)
                || ReferenceEquals(this, SquareSpace)
                || string.Equals(Name, DefaultPartition.Name, StringComparison.Ordinal)
                || string.Equals(Name, EfficientOffice.Name, StringComparison.Ordinal)
                || string.Equals(Name, Minimalism.Name, StringComparison.Ordinal)
                || string.Equals(Name, SquareSpace.Name, StringComparison.Ordinal))
            {
                return "经典分区";
            }

            // Checked after the classic test, so a catalog skin sharing a classic name is reported
            // as classic.
            if (FunkySkins.Contains(this) || HotFunkySkins.Contains(this))
            {
                return "趣味分区";
            }

            return string.Empty;
        }

        private bool isSelected;
        public string Key
        {
            get => key;
            // Raises a change on every set, even when the value is unchanged.
            set
            {
                key = value;
                RaisePropertyChanged();
            }
        }
        [JsonIgnore]
        public ImageSource PreviewImageSource { get => _previewImageSource; set { _previewImageSource = value; RaisePropertyChanged(); } }
        private ImageSource _previewImageSource;

        private const string PictureDirName = "SkinPictures";
        private const string DataPath = "SkinData.json";
        private const string DllDirName = "SkinDll";
        private const string DllExt = ".dll";
        private const string DllOssPath = "SuperDesktop/SkinDll/";
        /// <summary>
        /// The in-flight content task and its tracking task are shared by overlapping LoadSkinsTest
        /// calls.
        /// </summary>
        private static Task skinContentTask;
        private static Task skinLoadTask;
        /// <summary>
        /// Set only after a phase succeeds, so the catalog and resource phases run once per process
        /// unless they fail.
        /// </summary>
        private static bool skinCatalogLoaded;
        private static bool skinResourcesLoaded;
         #endregion
    }
}
