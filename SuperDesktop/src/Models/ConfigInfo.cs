/*
 * Holds the desktop app's persisted settings as an MVVM Light view model: Newtonsoft serializes
 * its public properties, and several setters raise change notifications or call app services.
 * DeserializeConfiguration checks the JSON shape of MainBox, Groups and ShellViews, then binds it
 * with ToObject. Between OnDeserializing and OnDeserialized, the wallpaper and widget visibility
 * setters only record their names and leave ConfigBackup.Instance alone.
 * ApplyDeserializedBackupSettings must run after loading to copy those loaded values into a
 * backup. At any other time, the same setters write straight to ConfigBackup.Instance.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Netpower.Models.App;
using SuperDesktop.Mvvm;
using SuperDesktop.ViewModels;
using Languages.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Windows;

namespace SuperDesktop.Models
{
    /// <summary>
    /// 配置信息服务
    /// </summary>
    public sealed class ConfigInfo : ViewModelBase
    {
        /// <summary>
        /// True only inside the deserialization window opened by OnDeserializing and closed by
        /// OnDeserialized; the backup-mirroring setters and SearchVisible branch on it.
        /// </summary>
        private bool isDeserializing;
        /// <summary>
        /// Names of backup-mirrored properties whose setters ran during the last deserialization.
        /// Newtonsoft calls a setter only for keys present in the JSON, so a file without
        /// "ClockVisible" leaves that name out and the backup's clock value untouched.
        /// </summary>
        private readonly HashSet<string> deserializedBackupSettings = new HashSet<string>();
        public bool DoubleClickHideIcons { get; set; } = true;
        public bool AiEyeCarePromptShown { get; set; } = false;



        /// <summary>
        /// 护眼模式配置
        /// </summary>
        public EyeCareConfig EyeCare { get; set; } = new EyeCareConfig();

        /// <summary>
        /// 程序启动时自动设置桌面壁纸
        /// </summary>
        private bool autoSetWallpaperOnStart = true;
        public bool AutoPauseWhenFullScreen { get; set; } = true;
        public bool AutoPauseWhenMaximized { get; set; } = true; // 【默认开启】：当窗口最大化时（非全屏）也暂停，防止记事本/资源管理器等窗口遮挡壁纸后仍然触发高频渲染耗电发热
        public bool EnableDynamicWallpaperAutoSleep { get; set; } = false;
        /// <summary>
        /// Stored under the key "EnableDynamicWallpaperHardwareDecode". Renaming the property keeps
        /// saved files readable, but changing this string would drop previously saved values.
        /// </summary>
        [JsonProperty("EnableDynamicWallpaperHardwareDecode")]
        public bool EnableDynamicWallpaperHardwareAcceleration { get; set; } = true;

        public ObservableCollection<WallpaperInfo> CustomWallpapers { get; set; } = new ObservableCollection<WallpaperInfo>();

        /// <summary>
        /// 是否显示“此电脑”图标
        /// </summary>
        public bool ComputerIconVisible { get; set; } = true;

        /// <summary>
        /// 是否显示“回收站”图标
        /// </summary>
        public bool RecycleBinIconVisible { get; set; } = true;

        private int arrangeMode = 4;

        private bool autoHideGroupButtons = true;

        private bool toolTipVisible = true;

        /// <summary>
        /// 是否开机时按显示偏好恢复桌面图标
        /// </summary>
        private bool autoUseArrangeOnStart = true;

        /// <summary>
        /// AI 智元图标默认显示在所有配置模式下暂不展示，仅保留后端能力。
        /// </summary>
        [JsonIgnore]
        private bool aiAssistantVisible = false;


        /// <summary>
        /// Assigning IconFontSize here runs its setter, so GroupButtonSize starts at the system
        /// icon font size plus 4. Newtonsoft constructs the object before OnDeserializing runs, and
        /// a value from the file then overwrites both.
        /// </summary>
        public ConfigInfo()
        {
            this.IconFontSize = SystemFonts.IconFontSize;
        }

        /// <summary>
        /// Opens the deserialization window and clears names left by any earlier populate of the
        /// same instance, so only this load's keys are tracked.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            isDeserializing = true;
            deserializedBackupSettings.Clear();
        }

        /// <summary>
        /// Closes the window; from here on the tracked setters write to ConfigBackup.Instance
        /// directly.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            isDeserializing = false;
        }

        /// <summary>
        /// Parses and shape-checks the JSON before binding, and reports every rejected shape as
        /// JsonSerializationException. Empty or whitespace text throws instead of binding to
        /// defaults.
        /// </summary>
        internal static ConfigInfo DeserializeConfiguration(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new JsonSerializationException("The configuration is empty.");
            }

            // JObject.Parse throws when the root is not an object, e.g. "[]" or "42".
            var root = JObject.Parse(json);
            // The lookup ignores case, so "mainbox" is checked too. An absent key, null or an
            // object passes, while e.g. "MainBox": 5 throws.
            var mainBox = root.GetValue("MainBox", StringComparison.OrdinalIgnoreCase);
            if (mainBox != null && (mainBox.Type != JTokenType.Null &&
                                    !(mainBox is JObject)))
            {
                throw new JsonSerializationException("MainBox must be an object or null.");
            }

            var groups = root.GetValue("Groups", StringComparison.OrdinalIgnoreCase);
            // An absent or null Groups is allowed; any other value must be an array whose entries
            // are all objects.
            if (groups != null && groups.Type != JTokenType.Null)
            {
                if (!(groups is JArray groupArray))
                {
                    throw new JsonSerializationException("Groups must be an array or null.");
                }

                foreach (var group in groupArray)
                {
                    if (!(group is JObject groupObject))
                    {
                        throw new JsonSerializationException(
                            "Groups cannot contain null or non-object entries.");
                    }

                    var shellViews = groupObject.GetValue("ShellViews",
                        StringComparison.OrdinalIgnoreCase);
                    // A group may omit ShellViews. An explicit "ShellViews": null is a JValue, not
                    // a JArray, so it throws, unlike a null Groups.
                    if (shellViews == null)
                    {
                        continue;
                    }

                    if (!(shellViews is JArray shellViewsArray))
                    {
                        throw new JsonSerializationException("ShellViews must be an array.");
                    }

                    foreach (var shell in shellViewsArray)
                    {
                        if (!(shell is JObject))
                        {
                            throw new JsonSerializationException(
                                "ShellViews cannot contain null or non-object entries.");
                        }
                    }
                }
            }

            // ToObject runs the OnDeserializing and OnDeserialized callbacks, so
            // deserializedBackupSettings holds this load's keys when the method returns.
            return root.ToObject<ConfigInfo>() ??
                   throw new JsonSerializationException("The configuration is null.");
        }

        /// <summary>
        /// Copies into the given backup only the values that the last deserialization actually set.
        /// Any value missing from the file keeps what the backup already had.
        /// </summary>
        internal void ApplyDeserializedBackupSettings(ConfigBackup backup)
        {
            if (backup == null)
            {
                throw new System.ArgumentNullException(nameof(backup));
            }

            if (deserializedBackupSettings.Contains(nameof(AutoSetWallpaperOnStart)))
            {
                backup.WhethErenableWallpaper = AutoSetWallpaperOnStart;
            }

            if (deserializedBackupSettings.Contains(nameof(TodoVisible)))
            {
                backup.TodoVisibleBackup = TodoVisible;
            }

            if (deserializedBackupSettings.Contains(nameof(NoteVisible)))
            {
                backup.NoteVisibleBackup = NoteVisible;
            }

            if (deserializedBackupSettings.Contains(nameof(ClockVisible)))
            {
                backup.ClockVisibleBackup = ClockVisible;
            }

            if (deserializedBackupSettings.Contains(nameof(ScreenshotVisible)))
            {
                backup.ScreenshotVisibleBackup = ScreenshotVisible;
            }

            if (deserializedBackupSettings.Contains(nameof(FishVisible)))
            {
                backup.FishVisibleBackup = FishVisible;
            }

            // Clearing the set makes a second call copy nothing until the next deserialization.
            deserializedBackupSettings.Clear();
        }

        /// <summary>
        /// 是否为全新安装的用户，例如首次安装，从某个版本升级上来的，也会显示为全新安装，为了执行缺失的步骤
        /// </summary>
        [JsonIgnore]
        public bool IsNewUser { get; set; }

        [JsonIgnore]
        public bool IsUwp { get; set; }
        
        /// <summary>
        /// 付费窗口打开来源标识
        /// </summary>
        public string PurchaseSource {get; set;} 
        /// <summary>
        /// AB实验组
        /// </summary>
        public Dictionary<string,string> ABGroups {get; set;} 

        /// <summary>
        /// 各平台的首次启动时间
        /// </summary>
        public Dictionary<PublishPlatform, DateTime> FirstStartTimes { get; set; }

        /// <summary>
        /// 当前平台的首次启动时间
        /// </summary>
        [JsonIgnore]
        public DateTime FirstStartTime { get; set; }

        [JsonIgnore]
        public DateTime LastUpdateTime { get; set; }

        /// <summary>
        /// 数据同步平台，这个是为了跨平台兼容的
        /// 不同平台的文件布局一般不同，避免乱了收口到这里
        /// </summary>
        public PublishPlatform DataServicesPlatform { get; set; }

        /// <summary>
        /// Both scales are plain persisted numbers with no notification or side effect here.
        /// </summary>
        public double ArrangeDpiScale { get; set; }
        public double WidgetDpiScale { get; set; }

        private string iconFont;
        public string IconFont
        {
            get => iconFont;
            set => Set(nameof(IconFont), ref iconFont, value);
        }

        private double iconFontSize;
        public double IconFontSize
        {
            get => iconFontSize;
            set
            {
                // GroupButtonSize is derived, e.g. 12 gives 16. Its auto setter raises nothing, so
                // the change is raised explicitly.
                Set(nameof(IconFontSize), ref iconFontSize, value);
                this.GroupButtonSize = value + 4;
                this.RaisePropertyChanged(nameof(this.GroupButtonSize));
            }
        }

        /// <summary>
        /// Derived from IconFontSize and left out of the JSON, so it is rebuilt from the saved font
        /// size on each load.
        /// </summary>
        [JsonIgnore]
        public double GroupButtonSize { get; private set; }

        private ArrangeSkin arrangeSkin;

        public ArrangeSkin ArrangeSkin
        {
            get => arrangeSkin;
            set => Set(nameof(ArrangeSkin), ref arrangeSkin, value);
        }

        public int ArrangeMode
        {
            get => arrangeMode;
            set => Set(nameof(ArrangeMode), ref arrangeMode, value);
        }

        public bool AutoHideGroupButtons
        {
            get => autoHideGroupButtons;
            set => Set(nameof(AutoHideGroupButtons), ref autoHideGroupButtons, value);
        }

        private bool linkIconVisible;

        public bool LinkIconVisible
        {
            get => linkIconVisible;
            set => Set(nameof(LinkIconVisible), ref linkIconVisible, value);
        }

        public bool ToolTipVisible
        {
            get => toolTipVisible;
            set => Set(nameof(ToolTipVisible), ref toolTipVisible, value);
        }

        public bool AutoUseArrangeOnStart
        {
            get => autoUseArrangeOnStart;
            set => Set(nameof(AutoUseArrangeOnStart), ref autoUseArrangeOnStart, value);
        }



        

        

        /// <summary>
        /// 是否第一次自动排序完成
        /// </summary>
        public bool AutoArrangeCreated { get; set; }


        public bool SearchAutoHide { get; set; }

        public bool NotPromptShowIconsAgain { get; set; }


        /// <summary>
        /// 是否关闭窗口后驻留通知区域
        /// </summary>
        public bool NotPromptNotifyIconAgain { get; set; }

        /// <summary>
        /// 是否禁用电脑第一次自动排序提示
        /// </summary>
        public bool NotPromptAutoArrangeCreatedAgain { get; set; }

        public bool IsUwpDesktopLinkCreated { get; set; }

        public bool WebCompatibilityMode { get; set; }

        public bool AiAssistantFirstOpenGreetingShown { get; set; }
        public DateTime AiDesktopArrangePromptLastShownDate { get; set; }
        public bool AiDesktopArrangePromptAccepted { get; set; }
        public DateTime AiWallpaperWidgetPromptLastShownTime { get; set; }
        public string AiWallpaperWidgetPromptLastShownType { get; set; }
        /// <summary>
        /// Base address of the AI chat service; YiyanChatClient builds its token and chat URLs from it.
        /// </summary>
        public string AiChatBaseUrl { get; set; } = "https://aip.baidubce.com";

        public bool StartWithoutOpenMain { get; set; }

        /// <summary>
        /// Outside deserialization the backup is written on every assignment, even when Set finds
        /// the value unchanged and raises no notification.
        /// </summary>
        public bool AutoSetWallpaperOnStart
        {
            get => autoSetWallpaperOnStart;
            set
            {
                Set(nameof(AutoSetWallpaperOnStart), ref autoSetWallpaperOnStart, value);
                if (isDeserializing)
                {
                    // Keep the backup aligned with the completely loaded configuration.
                    deserializedBackupSettings.Add(nameof(AutoSetWallpaperOnStart));
                }
                else
                {
                    ConfigBackup.Instance.WhethErenableWallpaper = value;
                }
            }
        }

        /// <summary>
        /// Not persisted, so it starts as false on every run.
        /// </summary>
        [JsonIgnore]
        public bool ManualPauseDynamicWallpaper { get; set; }

        /// <summary>
        /// 当前的桌面背景
        /// </summary>
        public WallpaperInfo Wallpaper { get; set; }

        public WallpaperChangeSource WallpaperSource { get; set; }

        /// <summary>
        /// 智能整理触发快照，仅用于整理退出时的触发前还原，避免常规用户配置被覆盖。
        /// </summary>
        public ArrangeWallpaperSnapshot ArrangeWallpaperBackup { get; set; }

        public WallpaperPreviewSnapshot WallpaperPreviewBackup { get; set; }

        /// <summary>
        /// 优先基础分组
        /// </summary>
        public DesktopShellViewModel MainBox { get; set; }

        /// <summary>
        /// 自定义分组
        /// </summary>
        public IEnumerable<GroupViewModel> Groups { get; set; }

        public string ComputerArrageID { get; set; }

        public string RecycleBinArrageID { get; set; }

        public string FolderArrageID { get; set; }

        public string ShortcutArrageID { get; set; }

        public string DocumentArrageID { get; set; }

        public string ImageArrageID { get; set; }

        public string VideoArrageID { get; set; }

        public string AudioArrageID { get; set; }

        public string CompressedArrageID { get; set; }

        public string OtherArrageID { get; set; }


        private bool todoVisible; // 待办

        /// <summary>
        /// Uses the same record-or-mirror pattern as AutoSetWallpaperOnStart, tracked under its own
        /// name for ApplyDeserializedBackupSettings.
        /// </summary>
        public bool TodoVisible
        {
            get => todoVisible;
            set
            {
                Set(nameof(TodoVisible), ref todoVisible, value);
                if (isDeserializing)
                {
                    deserializedBackupSettings.Add(nameof(TodoVisible));
                }
                else
                {
                    ConfigBackup.Instance.TodoVisibleBackup = value;
                }
            }
        }

        private bool noteVisible; // 便签

        public bool NoteVisible
        {
            get => noteVisible;
            set
            {
                Set(nameof(NoteVisible), ref noteVisible, value);
                if (isDeserializing)
                {
                    deserializedBackupSettings.Add(nameof(NoteVisible));
                }
                else
                {
                    ConfigBackup.Instance.NoteVisibleBackup = value;
                }
            }
        }

        private bool clockVisible;
        public bool ClockVisible
        {
            get => clockVisible;
            set
            {
                Set(nameof(ClockVisible), ref clockVisible, value);
                if (isDeserializing)
                {
                    deserializedBackupSettings.Add(nameof(ClockVisible));
                }
                else
                {
                    ConfigBackup.Instance.ClockVisibleBackup = value;
                }
            }
        }

        private bool screenshotVisible;

        public bool ScreenshotVisible
        {
            get => screenshotVisible;
            set
            {
                Set(nameof(ScreenshotVisible), ref screenshotVisible, value);
                if (isDeserializing)
                {
                    deserializedBackupSettings.Add(nameof(ScreenshotVisible));
                }
                else
                {
                    ConfigBackup.Instance.ScreenshotVisibleBackup = value;
                }
            }
        }

        private bool fishVisible; // 摸鱼小组件开关

        public bool FishVisible
        {
            get => fishVisible;
            set
            {
                Set(nameof(FishVisible), ref fishVisible, value);
                // Unlike the other mirrored toggles, the backup is written only when
                // ConfigBackup.Instance exists.
                if (isDeserializing)
                {
                    deserializedBackupSettings.Add(nameof(FishVisible));
                }
                else if (ConfigBackup.Instance != null)
                {
                    ConfigBackup.Instance.FishVisibleBackup = value;
                }
            }
        }

        /// <summary>
        /// 摸鱼小组件配置
        /// </summary>
        public FishWidgetConfig FishWidget { get; set; } = new FishWidgetConfig();

        public bool AiAssistantVisible
        {
            get => aiAssistantVisible;
            set
            {
                if (aiAssistantVisible == value) return;
                Set(nameof(AiAssistantVisible), ref aiAssistantVisible, value);
            }
        }

        private DateTime feedbackTimeRecord;
        public DateTime FeedbackTimeRecord
        {
            get => feedbackTimeRecord;
            set
            {
                this.Set(nameof(FeedbackTimeRecord), ref feedbackTimeRecord, value);
            }
        }
        private bool isScored;
        public bool IsScored
        {
            get => isScored;
            set
            {
                this.Set(nameof(IsScored), ref isScored, value);
            }
        }

        private bool searchVisible;
        public bool SearchVisible
        {
            get => searchVisible;
            set
            {
                // Only switching off outside deserialization has side effects: it hides the search
                // view and stores false in the backup. Switching on, or loading false from the
                // file, only updates the field. SearchVisible is not recorded for
                // ApplyDeserializedBackupSettings.
                if (!isDeserializing && !value)
                {
                    Program.CurrentApp.SearchViewVisibility(false);

                    if (ConfigBackup.Instance != null)
                    {
                        ConfigBackup.Instance.SearchVisibleBackup = false;
                    }
                }

                // The field is set after the side effects, so handlers of the hide call still read
                // the previous value.
                this.Set(nameof(SearchVisible), ref searchVisible, value);
            }
        }

        /// <summary>
        /// 护眼开关，绑定到 EyeCareConfig.IsEnabled，变更时应用护眼滤镜
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool ProtectionVisible
        {
            // Reads through EyeCare, whose IsEnabled is what gets saved; a file holding "EyeCare":
            // null reads as false.
            get => EyeCare?.IsEnabled ?? false;
            set
            {
                // Recreates a missing EyeCare so the switch can still be stored and later saved.
                if (EyeCare == null) EyeCare = new EyeCareConfig();
                // Returning early on an unchanged value keeps the eye-care filter from being
                // reapplied needlessly.
                if (EyeCare.IsEnabled == value) return;
                EyeCare.IsEnabled = value;
                RaisePropertyChanged(nameof(ProtectionVisible));
                // The filter is applied only after the state and notification are updated, so the
                // service sees the new IsEnabled.
                Services.EyeCareService.Instance.Apply(EyeCare);
            }
        }

        /// <summary>
        /// 时钟控件
        /// </summary>
        public ClockViewModel Clock { get; set; }

        /// <summary>
        /// 待办事项控件
        /// </summary>
        public TodoListViewModel Todo { get; set; }

        /// <summary>
        /// 截图预览控件
        /// </summary>
        public ScreenshotPreviewViewModel ScreenshotPreview { get; set; }

        /// <summary>
        /// 待办事项列表
        /// </summary>
        public ObservableCollection<TodoItem> TodoItems { get; set; }



        /// <summary>
        /// 待办事项和便签
        /// </summary>
        public ObservableCollection<NoteViewModel> Notes { get; set; }





        private OsType _osType;

        /// <summary>
        /// Windows系统类型
        /// </summary>
        public OsType OsType
        {
            get => _osType;
            set
            {
                this.Set(nameof(OsType), ref _osType, value);
            }
        }


        /// <summary>
        /// 语种
        /// </summary>
        private LanguageInfo _language;
        public LanguageInfo Language
        {
            get => _language;
            set => Set(nameof(Language), ref _language, value);
        }

        private IList<LanguageInfo> _languages;
        public IList<LanguageInfo> Languages
        {
            get => _languages;
            set => Set(nameof(Languages), ref _languages, value);
        }


        /// <summary>
        /// 指示当前是否在中国
        /// </summary>
        private bool _isInChina = true; // 默认是在中国
        /// <summary>
        /// Starts as true until a loaded file or a caller sets it.
        /// </summary>
        public bool IsInChina
        {
            get => _isInChina;
            set => Set(nameof(IsInChina), ref _isInChina, value);
        }


        private string _productName;
        /// <summary>
        /// 产品名称，因为对外输出模式，均不一样
        /// </summary>
        public string ProductName
        {
            get => _productName;
            set
            {
                this._productName = value;
                this.Set(nameof(ProductName), ref _productName, value);
            }
        }


        private bool isstartup;
        public bool IsStartup
        {
            get => isstartup;
            set
            {
                isstartup = value;
                this.Set(nameof(IsStartup), ref isstartup, value);
            }
        }


        private PopupSchedule schedule;
        public PopupSchedule Schedule
        {
            get => schedule;
            set
            {
                schedule = value;
                this.Set(nameof(Schedule), ref schedule, value);
            }
        }


        public bool MicrosoftPaying { get; set; }= false;
        
        
        public bool CouponUsed20260615 { get; set; } = true;
    }
}
