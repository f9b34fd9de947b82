/*
 * Keeps a second copy of selected widget settings in a JSON file under the user's application data
 * folder, exposed through the static Instance. The static constructor loads that file; when the
 * file is absent or does not parse as JSON, it builds defaults from App.Config and writes them.
 * After a successful load, CheckingUpdatesBackup fills any missing collections or view models from
 * App.Config. Once isInitialize is set, every property setter rewrites the whole file, and
 * FlushPendingWrites saves once more so that in-place collection edits also reach disk.
 */
using Newtonsoft.Json;
using SuperDesktop.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace SuperDesktop.Models
{
    public class ConfigBackup
    {
        /// <summary>
        /// False while the object is being built, loaded by Json.NET or filled with defaults, so
        /// setters then only store values; it is set true at the end of the static constructor.
        /// Being private, it is not written to JSON.
        /// </summary>
        private bool isInitialize = false;
        private const string configFileName = "config.ini";
        /// <summary>
        /// Both paths are fixed once in the static constructor and used by every Save.
        /// </summary>
        private static string cacheFolderPath;
        private static string configFilePath;
        /// <summary>
        /// Runs on first use of the type, so App.Config must be ready before anything touches
        /// ConfigBackup; both the default path and the repair path read it.
        /// </summary>
        static ConfigBackup()
        {
            cacheFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorlaVex", "TorlaVex.Windows.SuperDesktop");
            configFilePath = Path.Combine(cacheFolderPath, configFileName);
            // A missing file goes straight to defaults, which also writes a fresh file.
            if (File.Exists(configFilePath))
            {
                try
                {
                    string json = File.ReadAllText(configFilePath);
                    // Json.NET calls the public setters here, but isInitialize is still false on
                    // the new object, so loading writes nothing back.
                    Instance = JsonConvert.DeserializeObject<ConfigBackup>(json);
                    // A file whose JSON yields no object, such as the literal null, is treated
                    // like a missing file.
                    if (Instance == null)
                    {
                        CreateDefaultConfig();
                    }
                    else
                    {
                        // Values copied in by CheckingUpdatesBackup are not saved yet, because
                        // isInitialize is still false; they reach disk on the next setter call or
                        // flush.
                        CheckingUpdatesBackup();
                        // Only this branch sets the flag, so it stays false whenever defaults were
                        // created.
                        HasUsableConfiguration = true;
                    }
                }
                catch (JsonException)
                {
                    // Only JSON parse errors fall back to defaults; an IOException or access error
                    // from ReadAllText leaves the static constructor, and the type then fails to
                    // initialise.
                    CreateDefaultConfig();
                }
            }
            else
            {
                CreateDefaultConfig();
            }
            // Turned on only after either path has finished, so from this point each setter
            // persists its change immediately.
            Instance.isInitialize = true;
        }

        /// <summary>
        /// 禁用动态壁纸开关备份
        /// </summary>
        [JsonIgnore]
        private bool whetherenablewallpaper;

        /// <summary>
        /// 待办组件可见性备份
        /// </summary>
        [JsonIgnore]
        public bool todovisiblebackup;

        /// <summary>
        /// 便签组件可见性备份
        /// </summary>
        [JsonIgnore]
        private bool notevisiblebackup;

        /// <summary>
        /// 时钟组件可见性备份
        /// </summary>
        [JsonIgnore]
        private bool clockvisiblebackup;

        /// <summary>
        /// 截图组件可见性备份
        /// </summary>
        [JsonIgnore]
        private bool screenshotVisibleBackup;

        /// <summary>
        /// 摸鱼组件可见性备份
        /// </summary>
        [JsonIgnore]
        private bool fishVisibleBackup;

        /// <summary>
        /// 搜索组件可见性备份
        /// </summary>
        [JsonIgnore]
        private bool searchvisiblebackup;

        /// <summary>
        /// 到期后再反馈时间备份
        /// </summary>
        [JsonIgnore]
        private DateTime feedbackTimeRecordBackup;

        /// <summary>
        /// 是否已经打分备份
        /// </summary>
        [JsonIgnore]
        private bool isScoredBackUp;

        /// <summary>
        /// 待办状态
        /// </summary>
        [JsonIgnore]
        private ObservableCollection<TodoItem> todoitemsbackup;

        /// <summary>
        /// 便签状态
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<NoteViewModel> notesbackup;

        /// <summary>
        /// 时钟状态
        /// </summary>
        [JsonIgnore]
        private ClockViewModel clockbackup;

        /// <summary>
        /// 待办列表
        /// </summary>
        [JsonIgnore]
        private TodoListViewModel todobackup;

        /// <summary>
        /// 截图功能备份
        /// </summary>
        [JsonIgnore]
        private ScreenshotPreviewViewModel screenshotPreviewBackup;

        /// <summary>
        /// 当前用户guid备份
        /// </summary>
        [JsonIgnore]
        private string guid;

        /// <summary>
        /// 备份配置对象
        /// </summary>
        public static ConfigBackup Instance { get; private set; }

        /// <summary>
        /// 备份文件存在且读取成功（不是由 App.Config 新建的默认备份）
        /// </summary>
        public static bool HasUsableConfiguration { get; private set; }

        /// <summary>
        /// Every setter already writes the file at once, so nothing is queued; this writes the
        /// current state once more so items added to the collections in place also reach disk.
        /// </summary>
        public static void FlushPendingWrites()
        {
            if (Instance == null || !Instance.isInitialize) return;
            // Called while the process exits: like the main config flush, a write failure is
            // logged rather than surfaced as a shutdown crash.
            try
            {
                // A serialisation error is not among the caught exception types and still
                // propagates.
                Instance.Save();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Netpower.Common.NetpowerDev.Logger.Debug($"Config backup flush failed: {ex.Message}", "Configuration");
            }
        }

        /// <summary>
        /// Backup of App.Config.AutoSetWallpaperOnStart, copied in by CreateDefaultConfig.
        /// </summary>
        public bool WhethErenableWallpaper
        {
            get
            {
                return whetherenablewallpaper;
            }

            set
            {
                whetherenablewallpaper = value;
                // Every setter below follows the same pattern: the field is always updated, but
                // the file is rewritten only after initialisation, and each call rewrites the
                // entire JSON rather than just this value.
                if (isInitialize)
                {
                    // Save can throw IOException or UnauthorizedAccessException, which then
                    // reaches the code that assigned the property.
                    Save();
                }
            }
        }

        /// <summary>
        /// 待办组件可见性备份
        /// </summary>
        public bool TodoVisibleBackup
        {
            get
            {
                return todovisiblebackup;
            }

            set
            {
                todovisiblebackup = value;
                if (isInitialize)
                {
                    Save();
                }
            }
        }
        /// <summary>
        /// 便签组件可见性备份
        /// </summary>
        public bool NoteVisibleBackup
        {
            get
            {
                return notevisiblebackup;
            }

            set
            {
                notevisiblebackup = value;
                if (isInitialize)
                {
                    Save();
                }
            }
        }
        /// <summary>
        /// 时钟组件可见性备份
        /// </summary>
        public bool ClockVisibleBackup
        {
            get { return clockvisiblebackup; }
            set
            {
                clockvisiblebackup = value;
                if (isInitialize)
                {
                    Save();
                }
            }
        }

        /// <summary>
        /// 截图组件可见性备份
        /// </summary>
        public bool ScreenshotVisibleBackup
        {
            get { return screenshotVisibleBackup; }
            set
            {
                screenshotVisibleBackup = value;
                if (isInitialize)
                {
                    Save();
                }
            }
        }

        /// <summary>
        /// 摸鱼组件可见性备份
        /// </summary>
        public bool FishVisibleBackup
        {
            get { return fishVisibleBackup; }
            set
            {
                fishVisibleBackup = value;
                if (isInitialize)
                {
                    Save();
                }
            }
        }

        /// <summary>
        /// 搜索组件可见性备份
        /// </summary>
        public bool SearchVisibleBackup
        {
            get
            {
                return searchvisiblebackup;
            }

            set
            {
                searchvisiblebackup = value;
                if (isInitialize)
                {
                    Save();
                }
            }
        }

        /// <summary>
        /// 到期后再反馈时间备份
        /// </summary>
        public DateTime FeedbackTimeRecordBackup
        {
            get
            {
                return feedbackTimeRecordBackup;
            }

            set
            {
                feedbackTimeRecordBackup = value;
                if (isInitialize)
                {
                    Save();
                }
            }
        }


        /// <summary>
        /// 是否已经打分备份
        /// </summary>
        public bool IsScoredBackup
        {
            get
            {
                return isScoredBackUp;
            }

            set
            {
                isScoredBackUp = value;
                if (isInitialize)
                {
                    Save();
                }
            }
        }

        /// <summary>
        /// 待办状态
        /// </summary>
        public ObservableCollection<TodoItem> TodoItemsBackup
        {
            get
            {
                return todoitemsbackup;
            }

            set
            {
                // Assigning a new collection saves at once, but Add or Remove on the existing
                // collection does not call Save; such edits wait for the next setter call or
                // FlushPendingWrites.
                todoitemsbackup = value;
                if (isInitialize)
                {
                    Save();
                }
            }
        }

        /// <summary>
        /// 便签状态
        /// </summary>
        public ObservableCollection<NoteViewModel> NotesBackup
        {
            get
            {
                return notesbackup;
            }

            set
            {
                // Replacing NotesBackup writes to disk at once; editing a NoteViewModel held in it
                // changes nothing on disk until the next Save.
                notesbackup = value;
                if (isInitialize)
                {
                    Save();
                }
            }
        }

        /// <summary>
        /// 时钟状态
        /// </summary>
        public ClockViewModel ClockBackup
        {
            get
            {
                return clockbackup;
            }

            set
            {
                clockbackup = value;
                if (isInitialize)
                {
                    Save();
                }
            }
        }

        /// <summary>
        /// 待办列表
        /// </summary>
        public TodoListViewModel TodoBackup
        {
            get
            {
                return todobackup;
            }

            set
            {
                todobackup = value;
                if (isInitialize)
                {
                    Save();
                }
            }
        }

        /// <summary>
        /// 截图功能备份
        /// </summary>
        public ScreenshotPreviewViewModel ScreenshotPreviewBackup
        {
            get
            {
                return screenshotPreviewBackup;
            }

            set
            {
                screenshotPreviewBackup = value;
                if (isInitialize)
                {
                    Save();
                }
            }
        }

        /// <summary>
        /// 当前用户guid备份
        /// </summary>
        public string GUID
        {
            get
            {
                return guid;
            }

            set
            {
                guid = value;
                if (isInitialize)
                {
                    Save();
                }
            }
        }

        /// <summary>
        /// 是否已经弹出过
        /// </summary>
        private bool isPopUpScoreControl = false;

        /// <summary>
        /// CreateDefaultConfig does not set this, so it starts false and stays false when the
        /// stored JSON lacks it.
        /// </summary>
        public bool IsPopUpScoreControl
        {
            get
            {
                return isPopUpScoreControl;
            }

            set
            {
                isPopUpScoreControl = value;
                if (isInitialize)
                {
                    Save();
                }
            }
        }
        /// <summary>
        /// 创建备份默认配置
        /// </summary>
        private static void CreateDefaultConfig()
        {
            // Instance is assigned before the setters run. Its isInitialize is false, so the
            // setters below store values without saving, and the single Save at the end writes
            // them all.
            Instance = new ConfigBackup();
            Instance.WhethErenableWallpaper = App.Config.AutoSetWallpaperOnStart;
            Instance.TodoVisibleBackup = App.Config.TodoVisible;
            Instance.NoteVisibleBackup = App.Config.NoteVisible;
            Instance.ClockVisibleBackup = App.Config.ClockVisible;
            Instance.SearchVisibleBackup = App.Config.SearchVisible;
            Instance.ScreenshotVisibleBackup = App.Config.ScreenshotVisible;
            Instance.FishVisibleBackup = App.Config.FishVisible;
            Instance.IsScoredBackup = App.Config.IsScored;
            // MinValue is the initial feedback time here; it is not taken from App.Config.
            Instance.FeedbackTimeRecordBackup = DateTime.MinValue;
            Instance.ClockBackup = App.Config.Clock;
            Instance.TodoBackup = App.Config.Todo;
            Instance.ScreenshotPreviewBackup = App.Config.ScreenshotPreview;
            // A null source becomes an empty collection; otherwise the items are copied into a new
            // collection, so later adds or removes on App.Config's list do not change this one.
            Instance.TodoItemsBackup = App.Config.TodoItems == null ? new System.Collections.ObjectModel.ObservableCollection<TodoItem>() : new System.Collections.ObjectModel.ObservableCollection<TodoItem>(App.Config.TodoItems);
            Instance.NotesBackup = App.Config.Notes == null ? new System.Collections.ObjectModel.ObservableCollection<NoteViewModel>() : new System.Collections.ObjectModel.ObservableCollection<NoteViewModel>(App.Config.Notes);
            // An explicit Save is needed because the setters above skip Save while isInitialize is
            // false; on first run this also creates the folder.
            Instance.Save();
        }

        /// <summary>
        /// 保存配置至本地缓存文件
        /// </summary>
        private void Save()
        {
            // Serialises all public properties; the [JsonIgnore] on the backing fields keeps the
            // two public fields from being written a second time.
            string json = JsonConvert.SerializeObject(this);
            // Creates the folder on demand, so the first write on a new machine does not fail for
            // a missing directory.
            if (!Directory.Exists(cacheFolderPath))
            {
                Directory.CreateDirectory(cacheFolderPath);
            }
            // Overwrites the file each time with the full current state.
            File.WriteAllText(configFilePath, json);
        }

        /// <summary>
        /// 检查缓存文件配置类更新
        /// </summary>
        private static void CheckingUpdatesBackup()
        {
            // Each block has its own try, so a failure while copying one group still lets the
            // others run; errors are swallowed without logging.
            try
            {
                // Only fills a backup that is missing from the file; an existing one, even an
                // empty one, is kept as loaded.
                if (Instance.TodoItemsBackup == null && App.Config.TodoItems != null)
                {
                    Instance.TodoItemsBackup = new System.Collections.ObjectModel.ObservableCollection<TodoItem>();
                    foreach (var todoItem in App.Config.TodoItems)
                    {
                        Instance.TodoItemsBackup.Add(todoItem);
                    }
                }

            }
            catch (Exception)
            {

            }
            try
            {
                // The same rule holds for notes: a note list present in the file, even an empty
                // one, is not refilled from App.Config.
                if (Instance.NotesBackup == null && App.Config.Notes != null)
                {
                    Instance.NotesBackup = new System.Collections.ObjectModel.ObservableCollection<NoteViewModel>();
                    foreach (var note in App.Config.Notes)
                    {
                        Instance.NotesBackup.Add(note);
                    }
                }

            }
            catch (Exception)
            {

            }
            try
            {
                // The view model is assigned directly rather than copied item by item like the
                // collections above.
                if (Instance.ClockBackup == null && App.Config.Clock != null)
                {
                    Instance.ClockBackup = App.Config.Clock;
                }
            }
            catch (Exception)
            {

            }
            try
            {
                if (Instance.TodoBackup == null && App.Config.Todo != null)
                {
                    Instance.TodoBackup = App.Config.Todo;
                }
            }
            catch (Exception)
            {

            }
            try
            {
                // A null ScreenshotPreview in App.Config leaves this backup null as well.
                if (Instance.ScreenshotPreviewBackup == null && App.Config.ScreenshotPreview != null)
                {
                    Instance.ScreenshotPreviewBackup = App.Config.ScreenshotPreview;
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
