/*
 * Shows the desktop arrange window, per-screen wallpaper windows, widgets, an optional fish window
 * and a tray icon at startup. Before that it loads languages and a UTF-16 JSON settings file into
 * the static Config, which is saved every 30 seconds and on exit. Install, uninstall and
 * shell-menu switches change or extend this start. Display changes are debounced, and saved view
 * rectangles are moved proportionally from old to new screens; a version counter plus a semaphore
 * serialize wallpaper window creation. Timers drive proactive prompts, a non-VIP preview countdown
 * and dynamic wallpaper auto-pause, and file-search helpers talk to the app over named pipes.
 */
using GalaSoft.MvvmLight.Extras;
using GlobalHotKey;
using HandyControl.Tools.Extension;
using Languages.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Win32;
using Netpower.AppBase;
using Netpower.AppBase.Pay;
using Netpower.Models.App;
using Netpower.UI.Helpers;
using Newtonsoft.Json;
using SharpVectors.Converters;
using SuperDesktop.Helpers;
using SuperDesktop.LibVlcRelated;
using SuperDesktop.Models;
using SuperDesktop.Services;
using SuperDesktop.ViewModels;
using SuperDesktop.VipViews;
using SuperDesktop.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Win32Api;
using Application = System.Windows.Application;
using ContextMenu = System.Windows.Forms.ContextMenu;
using DataFormats = System.Windows.DataFormats;
using FontFamily = System.Windows.Media.FontFamily;
using MenuItem = System.Windows.Forms.MenuItem;
using MessageBox = System.Windows.MessageBox;

namespace SuperDesktop
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public sealed partial class App : Application
    {
        /// <summary>
        /// Shared settings that many methods here read and write. LoadConfig may swap in a new
        /// instance from disk or a fresh default, and SaveConfig serializes whichever instance is
        /// current, so anything that captured an older instance keeps seeing that one.
        /// </summary>
        public static ConfigInfo Config { get; private set; } = new ConfigInfo();

        /// <summary>
        /// Per-user roaming application-data folder ending in the product name. The config,
        /// wallpaper data, wallpaper folder and skin library paths below all derive from it, and
        /// SaveConfig creates the folder on demand.
        /// </summary>
        public static readonly string AppdataDirPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "SuperDesktop", System.Windows.Forms.Application.ProductName);

        public static readonly string ConfigFilePath = Path.Combine(AppdataDirPath, "config.json");

        public static readonly string WallpaperDataFilePath = Path.Combine(AppdataDirPath, "wallpaper.json");

        public static readonly string WallpaperDirPath = Path.Combine(AppdataDirPath, "Wallpaper");

        public static readonly string ArrangeSkinLibPath = Path.Combine(AppdataDirPath, "ArrangeSkin.dll");

        public static SystemInfo SystemInfo { get; set; } = new SystemInfo();

        /// <summary>
        /// Server end of the file-search pipe. SearchViewVisibility disposes and recreates it
        /// whenever the search helper has to be started again, and PipeWriter wraps it once a
        /// client connects.
        /// </summary>
        private NamedPipeServerStream pipeServer;

        private const string FileSearchExecutableName = "超级桌面-文件搜索.exe";

        /// <summary>
        /// Server end of the taskbar-search pipe. OpenSearchBox creates it when null, and its read
        /// loop sets it back to null once the helper disconnects, so the next call starts a new
        /// helper.
        /// </summary>
        private NamedPipeServerStream taskbarpipeServer;

        /// <summary>
        /// Becomes true once the arrange window or a wallpaper has been shown; RecreateViews
        /// rebuilds views after an Explorer restart only when it is set.
        /// </summary>
        private bool windowEmbed;

        /// <summary>
        /// Guards the one-time MainViewModel.InitArrangeInfos call. SaveConfig copies arrange
        /// groups and IDs into Config only when it is true, so a session that never loaded desktop
        /// arrange leaves those loaded values as they were.
        /// </summary>
        private bool arrangeInfosInitialized;

        /// <summary>
        /// Set at startup when default desktop tidy is enabled for a non-VIP user whose trial is
        /// not active; CompleteDefaultDesktopTidyTrialCheckAfterLogin consumes it once.
        /// </summary>
        private bool defaultDesktopTidyTrialCheckPending;

        /// <summary>
        /// Blocks further automatic desktop-arrange prompts for the rest of the session after one
        /// has been shown; only ClearAIProactiveDesktopArrangePromptRecord clears it.
        /// </summary>
        private bool suppressDesktopArrangePromptForSession;

        private MainView mainView;

        public HomeView homeView;

        private WidgetRootView widgetRootView;

        private AIFloatingWindow aiFloatingWindow;

        private FishWindow fishWindow;

        /// <summary>
        /// Working area of the screen the home view was last seen on, valid only while
        /// hasCachedArrangeTargetWorkingArea is true. GetArrangeTargetWorkingArea falls back to it
        /// while the home view is minimized.
        /// </summary>
        private Rectangle cachedArrangeTargetWorkingArea;

        private bool hasCachedArrangeTargetWorkingArea;

        /// <summary>
        /// Primary-screen working area from the last snapshot, compared with the current one to
        /// detect a layout change.
        /// </summary>
        private Rectangle lastArrangePrimaryWorkingArea;

        /// <summary>
        /// False until the first snapshot. While it is false, RemapArrangeLayoutForDisplayChange
        /// only records a snapshot, because there is no earlier layout to map from.
        /// </summary>
        private bool hasLastArrangeScreenWorkingAreas;

        /// <summary>
        /// Makes the startup layout recovery in RestoreArrangeLayoutAtStartup run at most once per
        /// process, even if it is called again.
        /// </summary>
        private bool arrangeStartupLayoutRestored;

        /// <summary>
        /// Same once-per-process guard for RestoreWidgetLayoutAtStartup.
        /// </summary>
        private bool widgetStartupLayoutRestored;

        /// <summary>
        /// Registered boss-disguise hot key, or null when none is registered. RegisterFishHotKeys
        /// registers only while this is null, so the same key is never registered twice.
        /// </summary>
        private HotKey fishDisguiseHotKey;

        /// <summary>
        /// Registered boss-close hot key. Null means not registered, with the same rule as
        /// fishDisguiseHotKey.
        /// </summary>
        private HotKey fishCloseHotKey;

        /// <summary>
        /// True only while CloseFishWindow closes the window itself, so FishWindow_Closed does not
        /// treat that close as the user hiding the widget.
        /// </summary>
        private bool closingFishWindowFromApp;

        private NotifyIcon notifyIcon;

        /// <summary>
        /// Auto-save timer started by BeginAutoSaveConfig; it runs SaveConfig every 30 seconds.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer configTimer;

        private System.Windows.Threading.DispatcherTimer aiDesktopArrangePromptTimer;

        private System.Windows.Threading.DispatcherTimer aiWallpaperWidgetPromptTimer;

        private System.Windows.Threading.DispatcherTimer aiEyeCarePromptTimer;

        /// <summary>
        /// Polls every 1500 ms while dynamic wallpaper auto-pause is active. It is created once and
        /// afterwards only started and stopped.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer dynamicWallpaperAutoPauseTimer;

        /// <summary>
        /// Tracks the WindowFullScreenToggled subscription, so the handler is added and removed at
        /// most once each.
        /// </summary>
        private bool dynamicWallpaperAutoPauseSubscribed;

        /// <summary>
        /// True when the wallpaper was paused by the auto-pause logic rather than by the user.
        /// Playback resumes on its own only while this is set.
        /// </summary>
        private bool dynamicWallpaperPausedAutomatically;

        /// <summary>
        /// Last full-screen state, taken from the Explorer event or from polling when full-screen
        /// pausing is on.
        /// </summary>
        private bool dynamicWallpaperFullScreen;

        /// <summary>
        /// Token source of the pending display-change wallpaper refresh. Each new display event
        /// cancels and replaces it, so only the last event in a burst does the work.
        /// </summary>
        private CancellationTokenSource wallpaperDisplaySettingsRefreshCancellationTokenSource;

        /// <summary>
        /// Incremented by every wallpaper show request and every stop. A show that finds the
        /// counter has moved on after waiting gives up, so only the newest request runs.
        /// </summary>
        private int liveDesktopViewVersion;

        /// <summary>
        /// Set by Install; while it or isUninstall is true, OnStartup, RunCommand, OnExit and
        /// display handling skip their normal UI and config work.
        /// </summary>
        private bool isInstall;

        private bool isUninstall;

        /// <summary>
        /// Set to true in LoadLanguage when the current culture is anything but zh-CN on the store
        /// platform.
        /// </summary>
        public static bool IsAbroad = false;

        public static bool GiveupUninstall = false;

        /// <summary>
        /// Starting value of the preview-mode countdown, which steps once per second in
        /// RunPreviewModeCountDownAsync, so the tip shows 30 down to 0.
        /// </summary>
        private const int AiDesktopArrangePromptCheckIntervalMinutes = 30;

        private const int AiDesktopArrangePromptFirstCheckDelayMinutes = 1;

        /// <summary>
        /// Days between wallpaper/widget prompts once one has been shown; used both to reschedule
        /// the timer and for the last-shown check.
        /// </summary>
        private const int AiWallpaperWidgetPromptCheckIntervalDays = 3;

        /// <summary>
        /// Delay before the first wallpaper/widget prompt check after startup.
        /// </summary>
        private const int AiWallpaperWidgetPromptFirstCheckDelayMinutes = 5;

        /// <summary>
        /// Delay before the next wallpaper/widget prompt check when a check showed nothing.
        /// </summary>
        private const int AiWallpaperWidgetPromptRetryIntervalMinutes = 5;

        /// <summary>
        /// Delay of the one-time assistant greeting after the views load.
        /// </summary>
        private const int AiAssistantFirstOpenGreetingDelaySeconds = 5;

        /// <summary>
        /// Delay of the one-time eye-care prompt after startup.
        /// </summary>
        private const int AiEyeCarePromptDelaySeconds = 60;

        /// <summary>
        /// Raised from StartCountDown for store-platform VIP users who have a VIP-controlled
        /// feature in use and no recorded rating.
        /// </summary>
        public event Action ShowScoreView;

        /// <summary>
        /// Raised by TrialUseShowScore without a null check, so a handler must be attached before
        /// that call.
        /// </summary>
        public event Action TrialUseShowScoreView;

        /// <summary>
        /// Writer over pipeServer, created after a client connects. Null means no search client has
        /// connected yet, which HwndHook uses to decide whether to launch the search helper.
        /// </summary>
        public StreamWriter PipeWriter { get; private set; }

        /// <summary>
        /// Writer over taskbarpipeServer, used to answer each request line from the taskbar search
        /// helper.
        /// </summary>
        public StreamWriter taskbarPipeWriter { get; private set; }

        /// <summary>
        /// Settings from appsettings.json next to the executable. It stays null if that file is
        /// missing or invalid, because LoadConfig only logs the build failure.
        /// </summary>
        public static Microsoft.Extensions.Configuration.IConfiguration Configuration { get; private set; }
        /// <summary>
        /// Executable of the file-search helper under the app's base directory. Its file name
        /// without extension is also the process name used to find or kill it.
        /// </summary>
        public string fileSearchPath = Path.Combine(AppContext.BaseDirectory, "FileSearch", FileSearchExecutableName);

        public string taskbarfileSearchPath = Path.Combine(AppContext.BaseDirectory, "TaskbarSearch", "TaskbarSearch.exe");

        /// <summary>
        /// Names of hot keys whose registration threw in InitHotKey. A non-empty list makes
        /// InitHotKey show a conflict dialog and open settings.
        /// </summary>
        public static List<string> ConflictingHotkeys = new List<string>();
        /// <summary>
        /// One wallpaper window per screen, keyed by GetWallpaperScreenKey and compared
        /// case-insensitively. An entry is replaced when its window has closed and removed when its
        /// screen disappears.
        /// </summary>
        private readonly Dictionary<string, VlcWallPaperView> _vlcWallPaperViews = new Dictionary<string, VlcWallPaperView>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Working area of each screen, keyed by device name, at the last snapshot. Together with
        /// lastArrangePrimaryWorkingArea it is the "before" side of a display remap.
        /// </summary>
        private Dictionary<string, Rectangle> lastArrangeScreenWorkingAreas = new Dictionary<string, Rectangle>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Lets only one ShowLiveDesktopViewAsync body run at a time, so two callers never create
        /// windows for the same screen concurrently.
        /// </summary>
        private readonly SemaphoreSlim liveDesktopViewSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// True while a preview-mode countdown runs. It stops StartCountDown, and any call that
        /// does not ask for a restart, from starting a second countdown.
        /// </summary>
        private bool OnTrial = false;

        /// <summary>
        /// Set when the user accepts or cancels the preview. The countdown loop stops early once it
        /// is true and then skips the expiry dialog.
        /// </summary>
        private bool previewModeUseAccepted = false;

        /// <summary>
        /// Set by StartFreePreviewMode so that AcceptPreviewModeUse lets a non-VIP user keep
        /// VIP-controlled features once; cleared again after acceptance or cancellation.
        /// </summary>
        private bool previewModeCanUseWithoutVip = false;

        private LibVlcRelated.VideoRender VideoRender { get; set; } = new LibVlcRelated.VideoRender();

        /// <summary>
        /// Explorer restarts destroy windows embedded in the desktop, so RecreateViews is hooked to
        /// that event here, before anything is shown.
        /// </summary>
        public App()
        {
            InitializeComponent();
            InternetHelper.InitNetworkSettings();
            ExplorerHelper.ExplorerRestarted += (sender, e) => RecreateViews();
        }

        /// <summary>
        /// True only when the arrange window exists and is visible. The tray menu uses it to choose
        /// between the stop and enable items.
        /// </summary>
        public bool IsMainShowing => mainView != null && mainView.IsVisible;

        /// <summary>
        /// All() on an empty set is true, so the Count check makes this false when no wallpaper
        /// windows exist. With two screens, both windows must be visible.
        /// </summary>
        public bool IsLiveDesktopShowing => _vlcWallPaperViews.Count > 0 && _vlcWallPaperViews.Values.All(x => x.IsVisible);

        /// <summary>
        /// With isFirst true, loads config, handles -Install or -Uninstall, queues RunCommand for
        /// the Startup event and blocks in Run until shutdown. With isFirst false it only passes
        /// the arguments to RunCommand.
        /// </summary>
        public void RunApp(string[] args, bool isFirst)
        {
            LoadLanguage();

            WallpaperHelper.Init();

            // Started without waiting; OnStartup and the tray enable item await the same
            // initialization again when they need it.
            _ = VIPManagHelper.InitializeDefaultDesktopTidyTrialAsync();

            if (isFirst)
            {
                // Global exception handlers are installed only on the first-instance path, before
                // Run starts the dispatcher.
                CatchException();
                // LoadConfig runs synchronously up to its last await, so Config already holds the
                // file contents when the install switch below runs; only Config.IsStartup may be
                // filled in later.
                _ = LoadConfig();

                // Install and uninstall switches count only as the sole argument, and each ends
                // the process with Environment.Exit.
                if (args.Length == 1)
                {
                    switch (args[0])
                    {
                        case "-Install":
                            Install();
                            break;
                        case "-Uninstall":
                            Uninstall();
                            break;
                    }
                }

                // During an install or uninstall pass RunCommand is not attached to Startup, so no
                // menu actions or home view run.
                if (!isInstall && !isUninstall)
                {
                    Startup += (sender, e) => RunCommand(args, true);
                }
                try
                {
                    // Run blocks until Shutdown. base.OnStartup raises the Startup event, so the
                    // queued RunCommand runs before the rest of OnStartup continues.
                    Run();
                }
                catch (Exception ex)
                {
                    SuperDesktop.Helpers.GeneralHelper.ReportException(ex);
                }
            }
            else
                RunCommand(args, false);
        }

        /// <summary>
        /// Loads the Languages.xaml dictionary from the Languages assembly and casts its "Language"
        /// entry. A missing resource or a wrong type throws, which LoadLanguage catches.
        /// </summary>
        private IList<LanguageInfo> InitLanguage()
        {
            ResourceDictionary dict = new ResourceDictionary();
            dict.Source = new Uri("pack://application:,,,/Languages;component/Languages.xaml", UriKind.RelativeOrAbsolute);
            return (IList<LanguageInfo>)dict["Language"];
        }

        private void LoadLanguage()
        {
            // IsAbroad is only ever set to true here, when the culture is anything but zh-CN on
            // the store platform.
            if (System.Globalization.CultureInfo.CurrentCulture.Name != "zh-CN" && Config.DataServicesPlatform == PublishPlatform.SuperDesktopStore)
            {
                IsAbroad = true;
            }

            IList<LanguageInfo> languages;
            try
            {
                languages = InitLanguage();
            }
            catch (Exception ex)
            {
                Netpower.Common.NetpowerDev.Logger.Error("加载语言列表失败：" + ex.Message, Netpower.Common.NetpowerDev.Logger.EventLogTag.Debug);
                // An empty list keeps the lookups below working, and the final fallback then
                // yields en-US.
                languages = new List<LanguageInfo>();
            }

            Config.Languages = languages ?? new List<LanguageInfo>();

            var currentLanguage = System.Globalization.CultureInfo.CurrentUICulture.Name;
            // Exact, case-insensitive match of the UI culture against each ShortCode, skipping
            // null entries and blank codes. For example, a UI culture of de-DE matches only an
            // entry whose code is de-DE, not one coded de.
            var language = Config.Languages.FirstOrDefault(t => t != null
                && !string.IsNullOrWhiteSpace(t.ShortCode)
                && string.Equals(t.ShortCode, currentLanguage, StringComparison.OrdinalIgnoreCase));
            // With no match, the en-US entry is used; if that is missing too, a bare LanguageInfo
            // with ShortCode en-US is used.
            if (language == null)
            {
                language = Config.Languages.FirstOrDefault(t => t != null && string.Equals(t.ShortCode, "en-US", StringComparison.OrdinalIgnoreCase));
            }

            Config.Language = language ?? new LanguageInfo { ShortCode = "en-US" };
            // WallpaperHelper gets the short form from LanguageSplit, for example zh instead of
            // zh-CN.
            WallpaperHelper.Lang = LanguageSplit(Config.Language.ShortCode);


            LanguageHelper.SetLanguage(Config.Language.ShortCode);
        }

        /// <summary>
        /// Returns en-US unchanged on the store platform. Every other code is lower-cased and cut
        /// at the first hyphen, so zh-CN gives zh and en-US off the store gives en; a code without
        /// a hyphen is returned lower-cased.
        /// </summary>
        public string LanguageSplit(string lang)
        {
            if (lang == "en-US" && Config.DataServicesPlatform == PublishPlatform.SuperDesktopStore)
            {
                return lang;
            }
            return lang.ToLower().Split('-')[0];
        }

        /// <summary>
        /// Handles one command-line verb. Some verbs return at once; the others fall through to
        /// retention handling for later launches and then may open the home view.
        /// </summary>
        private void RunCommand(string[] args, bool isFirst)
        {
            if (args.Length > 0)
            {
                switch (args[0])
                {
                    // Auto-start launches return before the home-view logic, so the app starts
                    // without opening a window.
                    case "-AutoStart":
                        return;
                    // Breaks rather than returns, so the home-view check below still runs
                    // afterwards.
                    case "-RestartAfterInstall":
                        RestartAfterInstall();
                        break;
                    case "-MapToNewGroup":
                        // Needs exactly one folder path as second argument. A missing or
                        // nonexistent folder breaks out and continues like an unknown verb.
                        if (args.Length == 2 && Directory.Exists(args[1]))
                        {
                            GeneralHelper.ReportButtonClickEvent("系统右键菜单", "新建快捷文件夹");
                            GroupViewModel.CreateNewMapShellView(null, args[1]);
                            return;
                        }
                        break;
                    // Turns on auto-arrange and applies the skin. A raw-desktop selection is first
                    // switched to the default partition so that there is a skin to apply.
                    case "DesktopCleanup":
                        GeneralHelper.ReportButtonClickEvent("系统右键菜单", "桌面整理");
                        if (Config != null)
                        {
                            Config.AutoUseArrangeOnStart = true;
                            if (Config.ArrangeSkin == ArrangeSkin.RawDesktop) Config.ArrangeSkin = ArrangeSkin.DefaultPartition;
                            Config.ArrangeSkin.ApplyCommand.Execute(null);
                        }
                        break;
                    // Opens the home view on its second tab and returns, so no further home-view
                    // handling runs.
                    case "SwitchWallpaper":
                        GeneralHelper.ReportButtonClickEvent("系统右键菜单", "切换壁纸");
                        ShowHomeView();
                        if (homeView != null) homeView.TabControl.SelectedIndex = 1;
                        return;
                }

                // Only calls from a later launch pass their arguments to UninstallRetention.
                if (!isFirst)
                {
                    GeneralHelper.UninstallRetention(args);
                }
            }

            // A later launch without a verb that returned brings up the home view, unless the user
            // chose to start without it.
            if (!isFirst && !isInstall && !isUninstall && !Config.StartWithoutOpenMain)
                ShowHomeView();
        }

        /// <summary>
        /// Identifier passed to RegisterHotKey and UnregisterHotKey; the case 9000 in HwndHook must
        /// use the same value.
        /// </summary>
        private const int CtrlSpaceKeyEventId = 9000;
        private HwndSource _source;

        [DllImport("user32.dll")]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// Window-procedure hook for WM_HOTKEY. The file-search hot key launches the search helper
        /// when no pipe client has connected yet, or sends it a message over the pipe; every other
        /// message passes through with handled left false.
        /// </summary>
        private IntPtr HwndHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_HOTKEY = 0x0312;

            switch (msg)
            {
                case WM_HOTKEY:
                    switch (wParam.ToInt32())
                    {
                        case 9000:
                            ////触发快捷键事件
                            if (PipeWriter == null)
                            {
                                GeneralHelper.ReportButtonClickEvent("快捷键Ctrl+Space", "文件搜索");
                                SearchViewVisibility(true);
                            }
                            else
                            {
                                // IsShow is left null here, unlike the explicit true and false
                                // that SearchViewVisibility sends.
                                var obj = JsonConvert.SerializeObject(new Common.FileSearchParameter { IsShow = null, SearchAutoHide = Config.SearchAutoHide });
                                PipeWriter?.WriteLine(obj);
                                PipeWriter?.Flush();
                            }
                            break;
                    }
                    break;
            }

            return IntPtr.Zero;
        }

        private CancellationTokenSource _cancellationTokenSource;
        private CancellationTokenSource previewModeCancellationTokenSource;
        private PreviewModeTopTipWindow previewModeTopTipWindow;
        private Task exitApplicationTask;

        /// <summary>
        /// Runs once during Run. For normal starts it prepares UI config, logs in, decides which
        /// views to load and starts timers and hot keys; install and uninstall passes only set
        /// rendering options. Being async void, each part after an await continues later on the
        /// dispatcher, after Run is already processing messages.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            // Raises Startup, so the queued RunCommand runs here, before the UI config below is
            // prepared.
            base.OnStartup(e);

            //避免不兼容 D3D9.dll
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;

            if (!isInstall && !isUninstall)
            {
                // Makes the app-level implicit Window style the default for every Window subclass,
                // which would otherwise not pick up a style keyed to Window itself.
                FrameworkElement.StyleProperty.OverrideMetadata(typeof(Window),
                                                                new FrameworkPropertyMetadata { DefaultValue = FindResource(typeof(Window)) });
                // Fills defaults and maps ArrangeSkin to a shared instance before any view or the
                // screen snapshot reads Config.
                LoadUIConfig();
                // Baseline screen layout for later display-change remapping.
                RememberArrangeScreenSnapshot();

                SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

                // Initialization and login are awaited before any of the VIP-dependent decisions
                // below.
                await GeneralHelper.InitGeneral();
                await GeneralHelper.EnsureStartupLoginAsync();
                // Non-VIP users who never accepted the arrange prompt do not get auto-arrange on
                // start, even if it was saved as on.
                if (!IsCurrentUserVip() && !Config.AiDesktopArrangePromptAccepted) Config.AutoUseArrangeOnStart = false;
                defaultDesktopTidyTrialCheckPending = false;
                // For default desktop tidy the trial state decides. When the trial is not active,
                // the check is left pending for CompleteDefaultDesktopTidyTrialCheckAfterLogin.
                if (IsDefaultDesktopTidyEnabledOnStart() && Netpower.AppBase.AppManager.Current.Account.User?.IsVip != true)
                {
                    await VIPManagHelper.InitializeDefaultDesktopTidyTrialAsync();
                    defaultDesktopTidyTrialCheckPending = !VIPManagHelper.IsDefaultDesktopTidyTrialActive();
                }
                // Arrange data is loaded eagerly for VIP users or when arrange will be shown;
                // otherwise ShowMainView loads it on first use.
                if (Netpower.AppBase.AppManager.Current.Account.User.IsVip || ShouldLoadDesktopArrangeOnStart())
                {
                    EnsureArrangeInfosInitialized();
                }
                // LoadViews blocks a pool thread on Dispatcher.Invoke, so its body runs only once
                // this handler yields at the next await, after the trial check below.
                LoadViews();
                CompleteDefaultDesktopTidyTrialCheckAfterLogin();
                await ArrangeSkin.LoadSkinsTest();
                // From here on, SaveConfig runs every 30 seconds.
                BeginAutoSaveConfig();
                BeginAIProactiveDesktopArrangePromptCheck();
                BeginAIProactiveWallpaperWidgetPromptCheck();
                BeginAIProactiveEyeCarePromptCheck();
                EyeCareService.Instance.Initialize();
                // Off the store platform, a dynamic wallpaper is cached in the background; the
                // call is not awaited.
                if (AppManager.Current.AppInfo?.Platform != PublishPlatform.SuperDesktopStore) WallpaperHelper.EnsureOneDynamicWallpaperCachedAsync();
                GeneralHelper.ReportScreenCountEvent(Screen.AllScreens.Count());

                // Global hot keys are set up only off the store platform.
                if (AppManager.Current.AppInfo?.Platform != PublishPlatform.SuperDesktopStore)
                {
                    InitHotKey();
                }
            }

            // Every animation Timeline defaults to 60 frames per second; this is set on normal
            // starts and on install and uninstall passes alike.
            System.Windows.Media.Animation.Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(System.Windows.Media.Animation.Timeline), new FrameworkPropertyMetadata { DefaultValue = 60 });
        }

        /// <summary>
        /// Restores saved hot keys, falling back to a single Ctrl+Space file-search key when
        /// nothing usable is saved, registers each key and reports conflicts. Afterwards it loads
        /// the wallpaper database and, when the region is CN, shows a new-wallpaper tip. Being
        /// async void, it returns to OnStartup at its first await.
        /// </summary>
        private async void InitHotKey()
        {
            string HotKeyData = HotKeyHelper.RestoreHotKey();
            if (!string.IsNullOrEmpty(HotKeyData))
            {
                // Saved data is JSON for an ObservableCollection<HotKeyItem>; deserialization
                // errors are not caught here.
                SystemInfo.HotKeys = JsonConvert.DeserializeObject<ObservableCollection<HotKeyItem>>(HotKeyData);

                if (SystemInfo.HotKeys is not null && SystemInfo.HotKeys.Any())
                {
                    foreach (var keyValuePair in SystemInfo.HotKeys)
                    {
                        // A failing registration counts as a conflict: its name is collected and
                        // the remaining keys are still tried.
                        try
                        {
                            _ = HotKeyHelper.RegisterHotKey(keyValuePair);
                        }
                        catch (Exception ex)
                        {
                            ConflictingHotkeys.Add(keyValuePair.HotKeyName);
                            Console.WriteLine(ex.Message);
                        }
                    }
                }
                else
                {
                    // Saved data that deserializes to null or an empty list gets the default key,
                    // which is written back so the next start finds it.
                    SystemInfo.HotKeys = new ObservableCollection<HotKeyItem>() {
                        new HotKeyItem() { HotKeyDescription = ModifierKeys.Control + "+" + Key.Space, HotKeyName = "FileSearchHotKey", Key = Key.Space, Modifiers = ModifierKeys.Control },
                    };
                    HotKeyHelper.SaveHotKey(SystemInfo.HotKeys);
                    foreach (var keyValuePair in SystemInfo.HotKeys)
                    {
                        try
                        {
                            _ = HotKeyHelper.RegisterHotKey(keyValuePair);
                        }
                        catch (Exception ex)
                        {
                            ConflictingHotkeys.Add(keyValuePair.HotKeyName);
                            Console.WriteLine(ex.Message);
                        }
                    }
                }
            }
            else
            {
                // With no saved hot-key data at all, the same default is saved and registered.
                SystemInfo.HotKeys = new ObservableCollection<HotKeyItem>() {new HotKeyItem() { HotKeyDescription = ModifierKeys.Control + "+" + Key.Space, HotKeyName = "FileSearchHotKey",Key = Key.Space, Modifiers = ModifierKeys.Control }
            };
                HotKeyHelper.SaveHotKey(SystemInfo.HotKeys);
                foreach (var keyValuePair in SystemInfo.HotKeys)
                {
                    try
                    {
                        _ = HotKeyHelper.RegisterHotKey(keyValuePair);
                    }
                    catch (Exception)
                    {
                        ConflictingHotkeys.Add(keyValuePair.HotKeyName);
                    }
                }
            }

            // Any number of conflicts produces a single modal dialog, after which the settings
            // page opens.
            if (ConflictingHotkeys.Count > 0)
            {
                MsgBoxDialog dlg = new MsgBoxDialog() { ShowNotPromptAgain = false, ShowCancel = false };
                dlg.ShowDialog(LanguageHelper.GetResourceValue("HotkeyConflict"), LanguageHelper.GetResourceValue("L_Ui_AHotkeyConflictWasDetectedPleaseCheck"));
                ShowSettingsView();
            }

            // The database is awaited before NewPaperCount is read below.
            var wallpaperDataBase = await SuperDesktop.Helpers.WallpaperHelper.GetDataBaseAsync();
            if (Config.IsInChina)
            {
                if (WallpaperHelper.NewPaperCount > 0)
                {
                    ViewModelLocator.Instance.WallPaperTipViewModel.NewCount = WallpaperHelper.NewPaperCount;
                    WallPaperTipWin newWallPaperTipWin = new WallPaperTipWin { ShowInTaskbar = false, Topmost = true };
                    newWallPaperTipWin.Show();
                }
            }
        }

        /// <summary>
        /// Stops wallpapers, removes the tray icon and closes the fish window. It then saves config
        /// (except on install or uninstall passes), unhooks display events, unregisters the hot
        /// key, kills the search helpers and disposes both pipes. Each cleanup block catches its
        /// own errors, so one failure does not skip the rest.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            // Closes the wallpaper windows and restores the original system wallpapers, but keeps
            // AutoSetWallpaperOnStart so the wallpaper returns on the next start.
            StopLiveDesktopView(false);
            base.OnExit(e);
            // Without Dispose, the tray icon can stay in the notification area after the process
            // ends.
            if (notifyIcon != null)
            {
                notifyIcon.Visible = false;
                notifyIcon.Dispose();
            }
            // updateConfig false keeps FishVisible set, so the fish window reopens next start; the
            // backup below records that flag.
            CloseFishWindow(false);
            if (!isInstall && !isUninstall)
            {
                // The backup copy is filled first, then the main config file is written.
                SyncWidgetConfigBackup();
                SaveConfig();
            }

            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            wallpaperDisplaySettingsRefreshCancellationTokenSource?.Cancel();
            wallpaperDisplaySettingsRefreshCancellationTokenSource?.Dispose();
            wallpaperDisplaySettingsRefreshCancellationTokenSource = null;

            if (AppManager.Current.AppInfo?.Platform != PublishPlatform.SuperDesktopStore)
            {
                IntPtr? windowHandle = _source?.Handle;

                if (windowHandle.HasValue)
                {
                    UnregisterHotKey(windowHandle.Value, CtrlSpaceKeyEventId);
                }
            }

            try
            {
                // Helpers are found by process name, which is the executable name without
                // extension.
                if (IsProgramRunning(Path.GetFileNameWithoutExtension(fileSearchPath)))
                {
                    CloseProcessByFileName(Path.GetFileNameWithoutExtension(fileSearchPath));
                }
            }
            catch (Exception ex)
            {
                Netpower.Common.NetpowerDev.Logger.Debug(ex.Message, Netpower.Common.NetpowerDev.Logger.EventLogTag.Debug);
            }

            try
            {
                if (IsProgramRunning(Path.GetFileNameWithoutExtension(taskbarfileSearchPath)))
                {
                    CloseProcessByFileName(Path.GetFileNameWithoutExtension(taskbarfileSearchPath));
                }
            }
            catch (Exception ex)
            {
                Netpower.Common.NetpowerDev.Logger.Debug(ex.Message, Netpower.Common.NetpowerDev.Logger.EventLogTag.Debug);
            }

            // Disposal errors for the pipes and writers are only logged.
            try
            {
                taskbarpipeServer?.Dispose();
                taskbarPipeWriter?.Dispose();
            }
            catch (Exception ex)
            {
                Netpower.Common.NetpowerDev.Logger.Debug(ex.Message, Netpower.Common.NetpowerDev.Logger.EventLogTag.Debug);
            }
            try
            {
                pipeServer?.Dispose();
                PipeWriter?.Dispose();
            }
            catch (Exception ex)
            {
                Netpower.Common.NetpowerDev.Logger.Debug(ex.Message, Netpower.Common.NetpowerDev.Logger.EventLogTag.Debug);
            }
        }

        /// <summary>
        /// Copies widget visibility, widget state and rating fields into ConfigBackup. LoadConfig
        /// reads these same backup fields back into Config at the next start, so the two lists must
        /// stay in step.
        /// </summary>
        private static void SyncWidgetConfigBackup()
        {
            try
            {
                ConfigBackup.Instance.WhethErenableWallpaper = Config.AutoSetWallpaperOnStart;
                ConfigBackup.Instance.SearchVisibleBackup = Config.SearchVisible;
                ConfigBackup.Instance.ScreenshotVisibleBackup = Config.ScreenshotVisible;
                ConfigBackup.Instance.ClockVisibleBackup = Config.ClockVisible;
                ConfigBackup.Instance.NoteVisibleBackup = Config.NoteVisible;
                ConfigBackup.Instance.TodoVisibleBackup = Config.TodoVisible;
                ConfigBackup.Instance.FishVisibleBackup = Config.FishVisible;
                ConfigBackup.Instance.TodoBackup = Config.Todo;
                ConfigBackup.Instance.TodoItemsBackup = Config.TodoItems;
                ConfigBackup.Instance.NotesBackup = Config.Notes;
                ConfigBackup.Instance.ClockBackup = Config.Clock;
                ConfigBackup.Instance.ScreenshotPreviewBackup = Config.ScreenshotPreview;
                ConfigBackup.Instance.IsScoredBackup = Config.IsScored;
                ConfigBackup.Instance.FeedbackTimeRecordBackup = Config.FeedbackTimeRecord;
            }
            catch (Exception ex)
            {
                Netpower.Common.NetpowerDev.Logger.Debug("Sync widget config backup failed: " + ex.Message, Netpower.Common.NetpowerDev.Logger.EventLogTag.Debug);
            }
        }

        private void CheckUpdate()
        {
            UpdateChecker.CheckUpadte();
            var timer = new DispatcherTimer { Interval = TimeSpan.FromHours(2) };
            timer.Tick += (sender, e) => UpdateChecker.CheckUpadte();
            timer.Start();
        }

        /// <summary>
        /// Creates the startup views on the UI thread: Task.Run hops to a pool thread, which then
        /// blocks in Dispatcher.Invoke until the dispatcher is free. The arrange, wallpaper,
        /// widget, fish and AI windows follow Config, and the tray icon comes last.
        /// </summary>
        private void LoadViews()
        {
            _ = Task.Run(() => Dispatcher.Invoke(async () =>
            {
                bool hasView = false;
                bool shouldLoadDesktopArrange = ShouldLoadDesktopArrangeOnStart();
                // For VIP users the arrange window is created and becomes MainWindow even when
                // arrange is not going to be shown.
                if ((Netpower.AppBase.AppManager.Current.Account.User.IsVip) || shouldLoadDesktopArrange)
                {
                    MainWindow = mainView = new MainView();
                    if (shouldLoadDesktopArrange)
                    {
                        hasView = true;
                        // With the default partition and no groups yet, the window defers its
                        // first item load and SwitchSkinTest applies the partition instead of a
                        // plain ShowMainView.
                        if (Config.ArrangeSkin == ArrangeSkin.DefaultPartition && !MainViewModel.Instance.Groups.Any())
                        {
                            mainView.DeferInitialDesktopItemsLoad = true;
                            await MainViewModel.Instance.Arrange.SwitchSkinTest(ArrangeSkin.DefaultPartition);
                        }
                        else ShowMainView();
                    }
                }

                // A wallpaper is reapplied only when auto-start is on and a wallpaper GUID is
                // saved.
                if (Config.AutoSetWallpaperOnStart && Config.Wallpaper?.GUID != null)
                {
                    hasView = true;

                    Config.Wallpaper.SetAsWallpaper(disableListening: false);
                }

                // The widget root window is shown on every start.
                ShowWidgetRootView();
                if (Config.AiAssistantVisible) ShowAIFloatingWindow();
                if (Config.FishVisible)
                {
                    ShowFishWindow();
                    hasView = true;
                }
                // Schedules the one-time greeting; the call does nothing once the greeting has
                // been shown before.
                ScheduleAIAssistantFirstOpenGreeting();

                // With none of these four widgets visible, the home view opens unless the user
                // chose to start without it; fish and wallpaper windows do not count here.
                if (Config.TodoVisible || Config.NoteVisible || Config.ClockVisible || Config.ScreenshotVisible)
                {
                    hasView = true;
                }
                else if (!Config.StartWithoutOpenMain)
                {
                    ShowHomeView();
                }

                // The tray icon is created last, once per LoadViews call.
                ShowTrayIcon();
            }));
        }

        /// <summary>
        /// A non-VIP user with a VIP-controlled feature in use is sent to the VIP page instead,
        /// unless a free preview was granted. On acceptance, each feature now in use is set to
        /// start automatically, the config is saved and the tip is hidden.
        /// </summary>
        public void AcceptPreviewModeUse()
        {
            if (!previewModeCanUseWithoutVip && IsVipControlledFeatureInUse() && !Netpower.AppBase.AppManager.Current.Account.User.IsVip)
            {
                VIPManagHelper.OpenDefaultVIP("PreviewModeTopTipUse");
                return;
            }
            previewModeUseAccepted = true;
            // Only features that are visible right now are turned on for the next start.
            if (IsArrangeInUse())
            {
                Config.AutoUseArrangeOnStart = true;
                MainViewModel.Instance.Arrange.MarkCurrentSkinAsSelected();
            }
            if (IsWallpaperInUse())
            {
                Config.AutoSetWallpaperOnStart = true;
            }
            publicSaveConfig();
            HidePreviewModeTip();
            previewModeCanUseWithoutVip = false;
        }

        /// <summary>
        /// Returns true only when it opened the VIP page, which happens for a user who is not known
        /// to be VIP and falls into the A/B test group.
        /// </summary>
        public bool TryInterceptPreviewModeVipDirectly(string source = "PreviewModeABTest")
        {
            if (Netpower.AppBase.AppManager.Current.Account.User?.IsVip == true) return false;
            if (!SuperDesktop.Helpers.Manage.ABTestManageHelper.PreviewModeVipTest20260827()) return false;
            VIPManagHelper.OpenDefaultVIP(source);
            return true;
        }

        /// <summary>
        /// Starts a countdown and, because restartExisting is true, replaces any running one.
        /// Exceptions other than cancellation escape this async void method to the dispatcher
        /// handler.
        /// </summary>
        public async void StartPreviewModeCountDown()
        {
            await RunPreviewModeCountDownAsync(restartExisting: true);
        }

        /// <summary>
        /// Marks use as accepted and cancels the countdown token, then turns off every preview
        /// feature. The accepted flag keeps the loop from reaching the expiry dialog.
        /// </summary>
        public void CancelPreviewModeCountDown()
        {
            previewModeUseAccepted = true;
            previewModeCanUseWithoutVip = false;
            previewModeCancellationTokenSource?.Cancel();
            HidePreviewModeTip();
            CancelPreviewModeFeatureUse();
        }

        /// <summary>
        /// Shows the use-only tip without a countdown and allows one acceptance without VIP.
        /// </summary>
        public void StartFreePreviewMode()
        {
            previewModeUseAccepted = false;
            previewModeCanUseWithoutVip = true;
            ShowPreviewModeUseTip();
        }

        /// <summary>
        /// Reuses the tip window unless it was closed, and shows the countdown start value before
        /// the first tick.
        /// </summary>
        private void ShowPreviewModeTip()
        {
            if (!WindowHelper.IsWindowExists(previewModeTopTipWindow))
            {
                previewModeTopTipWindow = new PreviewModeTopTipWindow();
            }
            previewModeTopTipWindow.UpdateRemainingSeconds(AiDesktopArrangePromptCheckIntervalMinutes);
            if (!previewModeTopTipWindow.IsVisible)
            {
                previewModeTopTipWindow.Show();
            }
        }

        /// <summary>
        /// Same window reuse as ShowPreviewModeTip, but in the mode without a countdown.
        /// </summary>
        private void ShowPreviewModeUseTip()
        {
            if (!WindowHelper.IsWindowExists(previewModeTopTipWindow))
            {
                previewModeTopTipWindow = new PreviewModeTopTipWindow();
            }
            previewModeTopTipWindow.ShowUseOnlyMode();
            if (!previewModeTopTipWindow.IsVisible)
            {
                previewModeTopTipWindow.Show();
            }
        }

        /// <summary>
        /// Ignores updates once the tip window has been closed.
        /// </summary>
        private void UpdatePreviewModeTip(int remainingSeconds)
        {
            if (WindowHelper.IsWindowExists(previewModeTopTipWindow))
            {
                previewModeTopTipWindow.UpdateRemainingSeconds(remainingSeconds);
            }
        }

        private void HidePreviewModeTip()
        {
            if (WindowHelper.IsWindowExists(previewModeTopTipWindow))
            {
                previewModeTopTipWindow.Hide();
            }
        }

        /// <summary>
        /// True when any open MainView window is visible.
        /// </summary>
        private bool IsArrangeInUse()
        {
            return Application.Current.Windows.Cast<Window>().Any(p => p is MainView { IsVisible: true });
        }

        /// <summary>
        /// Counts down from 30 to 0, one step per second (31 updates), while showing the tip. If it
        /// runs out without acceptance, the expiry dialog decides whether features stay. Only the
        /// run whose token source is still current may hide the tip, handle expiry or clear
        /// OnTrial, so a restarted countdown is not disturbed by the run it replaced.
        /// </summary>
        private async Task RunPreviewModeCountDownAsync(bool restartExisting = false)
        {
            // A running countdown is left alone unless a restart is requested.
            if (OnTrial && !restartExisting)
                return;

            OnTrial = true;
            previewModeUseAccepted = false;
            previewModeCanUseWithoutVip = false;
            // Cancelling the old source makes the old loop throw OperationCanceledException at its
            // next check or delay.
            previewModeCancellationTokenSource?.Cancel();
            previewModeCancellationTokenSource = new CancellationTokenSource();
            var cancellationTokenSource = previewModeCancellationTokenSource;
            var token = cancellationTokenSource.Token;
            try
            {
                ShowPreviewModeTip();
                GeneralHelper.ReportPageLoadEvent("CountDownView");
                for (int i = AiDesktopArrangePromptCheckIntervalMinutes; i >= 0; i--)
                {
                    token.ThrowIfCancellationRequested();
                    // Acceptance ends the loop early; the tip is then hidden and expiry handling
                    // is skipped.
                    if (previewModeUseAccepted)
                    {
                        break;
                    }
                    UpdatePreviewModeTip(i);
                    await Task.Delay(1000, token);
                }
                // A replaced run finds a different current source here and does nothing.
                if (ReferenceEquals(previewModeCancellationTokenSource, cancellationTokenSource))
                {
                    HidePreviewModeTip();
                    if (!previewModeUseAccepted)
                    {
                        HandlePreviewModeExpired();
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Only the current run disposes the source and clears OnTrial, leaving a newer
                // run's source intact.
                if (ReferenceEquals(previewModeCancellationTokenSource, cancellationTokenSource))
                {
                    previewModeCancellationTokenSource.Dispose();
                    previewModeCancellationTokenSource = null;
                    OnTrial = false;
                }
            }
        }

        /// <summary>
        /// Shows the expiry dialog modally. When the user agrees and the VIP page opens, the
        /// features stay as they are; otherwise they are all switched off.
        /// </summary>
        private void HandlePreviewModeExpired()
        {
            ExpireView expireView = new ExpireView();
            var result = expireView.ShowDialog();
            if (result.Value)
            {
                if (VIPManagHelper.OpenDefaultVIP("expireView"))
                {
                    return;
                }
            }
            CancelPreviewModeFeatureUse();
        }

        /// <summary>
        /// Turns off wallpaper and arrange when visible, closes search and fish, and clears the
        /// widget flags. The flags are mirrored into ConfigBackup so the next LoadConfig does not
        /// restore them; ClockVisible is copied to the backup but not cleared.
        /// </summary>
        private void CancelPreviewModeFeatureUse()
        {
            if (IsWallpaperInUse())
            {
                HideLiveDesktopView();
                Config.AutoSetWallpaperOnStart = false;
            }
            if (IsArrangeInUse())
            {
                HideMainView();
                Config.AutoUseArrangeOnStart = false;
                MainViewModel.Instance.Arrange.ClearSkinSelection();
            }
            if (Config.SearchVisible)
            {
                SearchViewVisibility(false);
            }
            if (Config.FishVisible)
            {
                // updateConfig false avoids a separate save, because FishVisible is cleared and
                // saved below.
                CloseFishWindow(false);
            }
            Config.TodoVisible = false;
            Config.NoteVisible = false;
            Config.SearchVisible = false;
            Config.ScreenshotVisible = false;
            Config.FishVisible = false;
            Config.ProtectionVisible = false;
            ConfigBackup.Instance.WhethErenableWallpaper = Config.AutoSetWallpaperOnStart;
            ConfigBackup.Instance.SearchVisibleBackup = Config.SearchVisible;
            ConfigBackup.Instance.ScreenshotVisibleBackup = Config.ScreenshotVisible;
            ConfigBackup.Instance.ClockVisibleBackup = Config.ClockVisible;
            ConfigBackup.Instance.NoteVisibleBackup = Config.NoteVisible;
            ConfigBackup.Instance.TodoVisibleBackup = Config.TodoVisible;
            ConfigBackup.Instance.FishVisibleBackup = Config.FishVisible;
            publicSaveConfig();
        }

        /// <summary>
        /// A VIP-controlled feature is arrange with a skin other than the default partition, any
        /// wallpaper, or any of the widgets listed in IsVipControlledWidgetInUse.
        /// </summary>
        private bool IsVipControlledFeatureInUse()
        {
            return IsVipControlledArrangeInUse() || IsWallpaperInUse() || IsVipControlledWidgetInUse();
        }

        /// <summary>
        /// The default partition never counts as VIP-controlled here; ShowMainView gates it through
        /// the desktop tidy trial instead.
        /// </summary>
        private bool IsVipControlledArrangeInUse()
        {
            if (IsDefaultPartitionSelected()) return false;
            return IsArrangeInUse();
        }

        /// <summary>
        /// Matches by reference or by name, so a deserialized skin carrying the default partition's
        /// name also counts. With no skin at all, the legacy ArrangeMode 4 means default partition.
        /// </summary>
        private static bool IsDefaultPartitionSelected()
        {
            var arrangeSkin = Config.ArrangeSkin;
            if (arrangeSkin == null) return Config.ArrangeMode == 4;
            return arrangeSkin == ArrangeSkin.DefaultPartition
                || string.Equals(arrangeSkin.Name, ArrangeSkin.DefaultPartition.Name, StringComparison.Ordinal);
        }

        /// <summary>
        /// Also true while WallpaperRestoreHelper still holds an original system wallpaper, even
        /// with no wallpaper window visible.
        /// </summary>
        private bool IsWallpaperInUse()
        {
            return Application.Current.Windows.Cast<Window>().Any(p => p is VlcWallPaperView { IsVisible: true })
                || WallpaperRestoreHelper.HasOriginalSystemWallpaper;
        }

        /// <summary>
        /// Debounces display changes: each event cancels the previous pending refresh and queues a
        /// new one at background priority. Install and uninstall passes ignore these events.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            if (isInstall || isUninstall) return;

            wallpaperDisplaySettingsRefreshCancellationTokenSource?.Cancel();
            var refreshCancellationTokenSource = new CancellationTokenSource();
            wallpaperDisplaySettingsRefreshCancellationTokenSource = refreshCancellationTokenSource;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => RefreshWallpaperAfterDisplaySettingsChanged(refreshCancellationTokenSource)));
        }

        /// <summary>
        /// Waits 1.2 s for the display change to settle, drops wallpaper windows for screens that
        /// are gone and reapplies the wallpaper without restarting unchanged windows. One second
        /// later it refits every window. The play state captured first is applied again after the
        /// reapply and after the refit, so a paused wallpaper stays paused.
        /// </summary>
        private async void RefreshWallpaperAfterDisplaySettingsChanged(CancellationTokenSource refreshCancellationTokenSource)
        {
            var token = refreshCancellationTokenSource.Token;
            try
            {
                await Task.Delay(1200, token);
                // A newer display event has replaced this source, so that event's refresh does the
                // work instead.
                if (!ReferenceEquals(wallpaperDisplaySettingsRefreshCancellationTokenSource, refreshCancellationTokenSource)) return;

                // Captured before anything changes: a manual pause, or windows that existed
                // without any playing, make the pauses below apply.
                var hadWallpaperViews = _vlcWallPaperViews.Count > 0;
                var shouldPlay = _vlcWallPaperViews.Values.Any(x => x.IsPlaying);
                var manualPause = Config.ManualPauseDynamicWallpaper;
                token.ThrowIfCancellationRequested();

                var currentScreenKeys = new HashSet<string>(
                    Screen.AllScreens.Select(GetWallpaperScreenKey).Where(key => !string.IsNullOrWhiteSpace(key)),
                    StringComparer.OrdinalIgnoreCase);
                RemoveWallpaperViewsForMissingScreens(currentScreenKeys);

                // Windows for missing screens are removed even when wallpaper auto-start is off;
                // new windows are created only when it is on.
                if (!(Config?.AutoSetWallpaperOnStart == true && Config.Wallpaper?.GUID != null)) return;

                // No error UI and no disabling of auto-start, so a display change alone never
                // turns the wallpaper off.
                await ShowLiveDesktopViewAsync(showError: false, disableAutoStartOnError: false, restartExistingWallpaper: false);
                // For example, two windows that were both paused before the change are paused
                // again; a manual pause pauses every window even if some were playing.
                if (Config.Wallpaper.Type == WallpaperType.Dynamic && (manualPause || (hadWallpaperViews && !shouldPlay)))
                    _vlcWallPaperViews.Values.ToList().ForEach(x => x.Pause(manualPause));

                await Task.Delay(1000, token);
                token.ThrowIfCancellationRequested();

                // Windows closed in the meantime are skipped.
                foreach (var view in _vlcWallPaperViews.Values.ToList())
                {
                    if (!WindowHelper.IsWindowExists(view)) continue;
                    view.FitToScreen();
                    view.RefreshVideoLayout();
                }

                if (Config.Wallpaper.Type == WallpaperType.Dynamic && (manualPause || (hadWallpaperViews && !shouldPlay)))
                    _vlcWallPaperViews.Values.ToList().ForEach(x => x.Pause(manualPause));
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Netpower.Common.NetpowerDev.Logger.Debug("Refresh wallpaper after display settings changed failed: " + ex.Message, Netpower.Common.NetpowerDev.Logger.EventLogTag.Debug);
                GeneralHelper.ReportException(ex);
            }
            finally
            {
                // Clears the field only if no newer refresh has replaced it; the local source is
                // disposed either way.
                if (ReferenceEquals(wallpaperDisplaySettingsRefreshCancellationTokenSource, refreshCancellationTokenSource))
                    wallpaperDisplaySettingsRefreshCancellationTokenSource = null;
                refreshCancellationTokenSource.Dispose();
            }
        }

        /// <summary>
        /// Picks the screen for arrange operations. It uses the home view's current screen when the
        /// home view is visible and not minimized, and the cached screen when it is minimized.
        /// Otherwise it returns the primary working area, or the system working area if there is no
        /// primary screen.
        /// </summary>
        public Rectangle GetArrangeTargetWorkingArea()
        {
            try
            {
                if (WindowHelper.IsWindowExists(homeView) && homeView.IsVisible)
                {
                    // A successful lookup also refreshes the cache for later calls while the
                    // window is minimized.
                    if (homeView.WindowState != WindowState.Minimized && TryCacheArrangeTargetWorkingAreaFromHomeView())
                    {
                        return cachedArrangeTargetWorkingArea;
                    }
                    if (hasCachedArrangeTargetWorkingArea) return cachedArrangeTargetWorkingArea;
                }
            }
            catch (Exception ex)
            {
                Netpower.Common.NetpowerDev.Logger.Debug("Get arrange target screen failed: " + ex.Message, Netpower.Common.NetpowerDev.Logger.EventLogTag.Debug);
            }

            return Screen.PrimaryScreen?.WorkingArea ?? SystemInformation.WorkingArea;
        }

        /// <summary>
        /// Stores the working area of the screen holding the home view. It returns false and leaves
        /// the cache unchanged when the window is gone or no screen is found.
        /// </summary>
        private bool TryCacheArrangeTargetWorkingAreaFromHomeView()
        {
            if (!WindowHelper.IsWindowExists(homeView)) return false;

            var screen = WindowHelper.GetScreenFromWindow(homeView);
            if (screen == null) return false;

            cachedArrangeTargetWorkingArea = screen.WorkingArea;
            hasCachedArrangeTargetWorkingArea = true;
            return true;
        }

        /// <summary>
        /// Drops the cache and, if the home view is on screen, refills it from the home view's
        /// current screen; it runs first when the arrange window handles a display change.
        /// </summary>
        internal void InvalidateArrangeTargetWorkingAreaCache()
        {
            hasCachedArrangeTargetWorkingArea = false;
            if (WindowHelper.IsWindowExists(homeView) && homeView.IsVisible && homeView.WindowState != WindowState.Minimized)
            {
                TryCacheArrangeTargetWorkingAreaFromHomeView();
            }
        }

        /// <summary>
        /// Once per process, pulls arrange groups back onto the current screens, converting from
        /// the DPI scale saved last time to the window's current vertical scale. It then stores the
        /// new scale and takes a fresh screen snapshot, and throws for a null window.
        /// </summary>
        internal void RestoreArrangeLayoutAtStartup(Window window)
        {
            if (window == null) throw new ArgumentNullException(nameof(window));
            if (arrangeStartupLayoutRestored) return;

            // M22 of the device transform is the vertical DPI factor, for example 1.5 at 144 DPI;
            // 1 is used before the window has a presentation source.
            var dpiScale = PresentationSource.FromVisual(window)?.CompositionTarget?.TransformToDevice.M22 ?? 1;
            // Recovery is skipped during a skin switch, but the scale and the once-flag are still
            // updated, so no later startup call retries it.
            if (!SuperDesktop.ViewModels.MainViewModel.Instance.Arrange.IsSwitchingSkin)
                RecoverSkinViewsIntoScreens(window, MainViewModel.Instance.Groups, Config.ArrangeDpiScale, dpiScale);
            Config.ArrangeDpiScale = dpiScale;
            arrangeStartupLayoutRestored = true;
            RememberArrangeScreenSnapshot();
        }

        /// <summary>
        /// Same once-per-process recovery for widget view models, using the widget DPI scale; the
        /// moved widgets are then mirrored into ConfigBackup.
        /// </summary>
        internal void RestoreWidgetLayoutAtStartup(Window window)
        {
            if (window == null) throw new ArgumentNullException(nameof(window));
            if (widgetStartupLayoutRestored) return;

            var dpiScale = PresentationSource.FromVisual(window)?.CompositionTarget?.TransformToDevice.M22 ?? 1;
            RecoverSkinViewsIntoScreens(window, GetWidgetSkinViewsForDisplayRemap(), Config.WidgetDpiScale, dpiScale);
            Config.WidgetDpiScale = dpiScale;
            SyncWidgetLayoutBackupAfterDisplayRemap();
            widgetStartupLayoutRestored = true;
        }

        /// <summary>
        /// Builds DIP rectangles of all current working areas relative to the primary screen and
        /// lets ArrangeLayoutHelper.Restore compute adjusted rectangles for the views. Only views
        /// whose rectangle changed are written back.
        /// </summary>
        private void RecoverSkinViewsIntoScreens(Window window, IEnumerable<SkinViewModelBase> skinViews, double savedScale = 1, double currentScale = 1)
        {
            // Nulls and duplicates are removed so each view is adjusted once; the original and
            // adjusted arrays follow the same order as views.
            var views = skinViews.Where(view => view != null).Distinct().ToArray();
            var screens = Screen.AllScreens.Select(screen => WindowHelper.DeviceRectToDipRelativeToPrimary(window, screen.WorkingArea)).ToArray();
            var original = views.Select(group => new System.Windows.Rect(group.Left, group.Top, group.Width, group.Height)).ToArray();
            var adjusted = ArrangeLayoutHelper.Restore(original, screens, savedScale, currentScale);
            int recoveredCount = 0;
            for (int i = 0; i < views.Length; i++)
            {
                // Views whose rectangle came back unchanged are skipped and not counted.
                if (original[i] == adjusted[i]) continue;
                views[i].Left = adjusted[i].Left;
                views[i].Top = adjusted[i].Top;
                views[i].Width = adjusted[i].Width;
                views[i].Height = adjusted[i].Height;
                // A folded view keeps its saved unfolded height; only an unfolded view records the
                // new height as its unfolded height.
                if (!views[i].IsFold) views[i].UnfoldHeight = adjusted[i].Height;
                recoveredCount++;
            }

            // Logs only when at least one view moved.
            if (recoveredCount > 0) Netpower.Common.NetpowerDev.Logger.Debug($"Recovered desktop layout: views={recoveredCount}, screens={screens.Length}", "DesktopLayout");
        }

        /// <summary>
        /// Display-change entry point for the arrange window: the home-view screen cache is
        /// refreshed first, then layouts are remapped.
        /// </summary>
        internal void HandleArrangeDisplaySettingsChanged()
        {
            InvalidateArrangeTargetWorkingAreaCache();
            RemapArrangeLayoutForDisplayChange();
        }

        /// <summary>
        /// Display-change entry point for the widget window: remaps layouts, then pulls the fish
        /// window back into visible bounds.
        /// </summary>
        internal void HandleWidgetDisplaySettingsChanged()
        {
            RemapArrangeLayoutForDisplayChange();
            if (WindowHelper.IsWindowExists(fishWindow)) fishWindow.RecoverVisibleBounds();
        }

        /// <summary>
        /// Records each screen's working area by device name, skipping blank names, plus the
        /// primary working area; this becomes the "before" state of the next remap.
        /// </summary>
        internal void RememberArrangeScreenSnapshot()
        {
            var screens = Screen.AllScreens;
            lastArrangeScreenWorkingAreas = screens
                .Where(screen => !string.IsNullOrWhiteSpace(screen.DeviceName))
                .ToDictionary(screen => screen.DeviceName, screen => screen.WorkingArea, StringComparer.OrdinalIgnoreCase);
            lastArrangePrimaryWorkingArea = Screen.PrimaryScreen?.WorkingArea ?? SystemInformation.WorkingArea;
            hasLastArrangeScreenWorkingAreas = true;
        }

        /// <summary>
        /// Moves arrange groups and widgets from their old screens to the same relative spot on the
        /// new screens, then pulls stragglers into the current screens. It ends by taking a new
        /// snapshot in every case, so a second call for the same display change finds nothing
        /// changed and returns early.
        /// </summary>
        private void RemapArrangeLayoutForDisplayChange()
        {
            try
            {
                var screens = Screen.AllScreens;
                var currentScreenWorkingAreas = screens
                    .Where(screen => !string.IsNullOrWhiteSpace(screen.DeviceName))
                    .ToDictionary(screen => screen.DeviceName, screen => screen.WorkingArea, StringComparer.OrdinalIgnoreCase);
                var currentPrimaryWorkingArea = Screen.PrimaryScreen?.WorkingArea ?? SystemInformation.WorkingArea;
                // Without a baseline there is nothing to map from, so this call only records one.
                if (!hasLastArrangeScreenWorkingAreas)
                {
                    RememberArrangeScreenSnapshot();
                    return;
                }

                // Same screens with the same working areas: nothing moved, so layouts are left
                // alone.
                if (AreScreenSnapshotsEqual(lastArrangeScreenWorkingAreas, lastArrangePrimaryWorkingArea, currentScreenWorkingAreas, currentPrimaryWorkingArea))
                {
                    RememberArrangeScreenSnapshot();
                    return;
                }

                // A window is needed to convert device pixels to DIPs; with no open window the
                // layout stays as it is.
                var window = GetDisplayRemapReferenceWindow();
                if (!WindowHelper.IsWindowExists(window))
                {
                    RememberArrangeScreenSnapshot();
                    return;
                }

                // Groups are first mapped proportionally, then recovered against the current
                // screens with both scale arguments at their default of 1.
                foreach (var viewModel in MainViewModel.Instance.Groups)
                {
                    RemapSkinViewForDisplayChange(
                        viewModel,
                        window,
                        lastArrangeScreenWorkingAreas,
                        lastArrangePrimaryWorkingArea,
                        currentScreenWorkingAreas,
                        currentPrimaryWorkingArea);
                }
                RecoverSkinViewsIntoScreens(window, MainViewModel.Instance.Groups);

                // Widgets use the widget root window for conversion when it exists, otherwise the
                // same window as the groups.
                var widgetWindow = WindowHelper.IsWindowExists(widgetRootView) ? widgetRootView : window;
                foreach (var widgetView in GetWidgetSkinViewsForDisplayRemap())
                {
                    RemapSkinViewForDisplayChange(
                        widgetView,
                        widgetWindow,
                        lastArrangeScreenWorkingAreas,
                        lastArrangePrimaryWorkingArea,
                        currentScreenWorkingAreas,
                        currentPrimaryWorkingArea);
                }
                RecoverSkinViewsIntoScreens(widgetWindow, GetWidgetSkinViewsForDisplayRemap());
                // Keeps ConfigBackup in step, so the next LoadConfig restores the remapped widget
                // positions.
                SyncWidgetLayoutBackupAfterDisplayRemap();
            }
            catch (Exception ex)
            {
                Netpower.Common.NetpowerDev.Logger.Debug("Remap desktop layout for display change failed: " + ex.Message, Netpower.Common.NetpowerDev.Logger.EventLogTag.Debug);
            }
            finally
            {
                // Runs even after a failure, so the next remap compares against the current
                // layout.
                RememberArrangeScreenSnapshot();
            }
        }

        /// <summary>
        /// Copies only non-null widget view models into ConfigBackup and leaves a backup entry
        /// alone when Config has none.
        /// </summary>
        private static void SyncWidgetLayoutBackupAfterDisplayRemap()
        {
            if (Config == null) return;
            if (Config.Todo != null) ConfigBackup.Instance.TodoBackup = Config.Todo;
            if (Config.Clock != null) ConfigBackup.Instance.ClockBackup = Config.Clock;
            if (Config.ScreenshotPreview != null) ConfigBackup.Instance.ScreenshotPreviewBackup = Config.ScreenshotPreview;
            if (Config.Notes != null) ConfigBackup.Instance.NotesBackup = Config.Notes;
        }

        /// <summary>
        /// Prefers the arrange window, then the widget root, the home view, MainWindow and finally
        /// any open window; returns null when none exists.
        /// </summary>
        private Window GetDisplayRemapReferenceWindow()
        {
            if (WindowHelper.IsWindowExists(mainView)) return mainView;
            if (WindowHelper.IsWindowExists(widgetRootView)) return widgetRootView;
            if (WindowHelper.IsWindowExists(homeView)) return homeView;
            if (WindowHelper.IsWindowExists(MainWindow)) return MainWindow;
            foreach (var window in Application.Current.Windows.OfType<Window>())
            {
                if (WindowHelper.IsWindowExists(window)) return window;
            }
            return null;
        }

        private static IEnumerable<SkinViewModelBase> GetWidgetSkinViewsForDisplayRemap()
        {
            if (Config == null) yield break;

            if (Config.Todo != null) yield return Config.Todo;
            if (Config.Clock != null) yield return Config.Clock;
            if (Config.ScreenshotPreview != null) yield return Config.ScreenshotPreview;
            if (Config.Notes == null) yield break;
            foreach (var note in Config.Notes)
            {
                if (note != null) yield return note;
            }
        }

        /// <summary>
        /// Equal when the primary areas match, the counts match and every old device name still
        /// exists with the same rectangle; with equal counts and unique keys, this means the same
        /// set of screens.
        /// </summary>
        private static bool AreScreenSnapshotsEqual(
            Dictionary<string, Rectangle> oldScreens,
            Rectangle oldPrimaryArea,
            Dictionary<string, Rectangle> currentScreens,
            Rectangle currentPrimaryArea)
        {
            if (!oldPrimaryArea.Equals(currentPrimaryArea) || oldScreens.Count != currentScreens.Count) return false;

            foreach (var oldScreen in oldScreens)
            {
                if (!currentScreens.TryGetValue(oldScreen.Key, out var currentArea) || !oldScreen.Value.Equals(currentArea)) return false;
            }
            return true;
        }

        /// <summary>
        /// Finds the old screen the view belonged to: the first whose area contains the view's
        /// center, otherwise the one it overlaps most. If that device still exists, the view moves
        /// proportionally into its new working area; views on removed screens are left for the
        /// later recovery step.
        /// </summary>
        private static void RemapSkinViewForDisplayChange(
            SkinViewModelBase viewModel,
            Window window,
            Dictionary<string, Rectangle> oldScreens,
            Rectangle oldPrimaryArea,
            Dictionary<string, Rectangle> currentScreens,
            Rectangle currentPrimaryArea)
        {
            if (viewModel == null) return;

            // Negative sizes count as zero for matching, while the move itself uses the view's own
            // values.
            var viewRect = new System.Windows.Rect(viewModel.Left, viewModel.Top, Math.Max(0, viewModel.Width), Math.Max(0, viewModel.Height));
            var center = new System.Windows.Point(viewRect.Left + viewRect.Width / 2, viewRect.Top + viewRect.Height / 2);
            string matchedScreenKey = null;
            System.Windows.Rect matchedOldWorkingArea = System.Windows.Rect.Empty;
            var bestIntersectionArea = 0d;
            foreach (var oldScreen in oldScreens)
            {
                // Old areas are converted relative to the old primary area, so they line up with
                // positions saved under the old layout.
                var oldWorkingArea = WindowHelper.DeviceRectToDipRelativeToPrimary(window, oldScreen.Value, oldPrimaryArea);
                if (oldWorkingArea.Contains(center))
                {
                    matchedScreenKey = oldScreen.Key;
                    matchedOldWorkingArea = oldWorkingArea;
                    break;
                }

                var intersectionArea = GetIntersectionArea(viewRect, oldWorkingArea);
                // A view with no overlap and no contained center matches nothing and does not
                // move. For example, a 300x200 view at (-200,100) has its center at x -50, outside
                // every screen, but overlaps a screen starting at x 0 by 100x200 = 20000, so that
                // screen is chosen.
                if (intersectionArea > bestIntersectionArea)
                {
                    matchedScreenKey = oldScreen.Key;
                    matchedOldWorkingArea = oldWorkingArea;
                    bestIntersectionArea = intersectionArea;
                }
            }

            // With no match, or when the matched device no longer exists, the view stays where it
            // is.
            if (string.IsNullOrEmpty(matchedScreenKey) ||
                !currentScreens.TryGetValue(matchedScreenKey, out var currentRect)) return;

            var currentWorkingArea = WindowHelper.DeviceRectToDipRelativeToPrimary(window, currentRect, currentPrimaryArea);
            MoveSkinViewBetweenScreenRects(viewModel, matchedOldWorkingArea, currentWorkingArea);
        }

        /// <summary>
        /// Keeps the view's position and size as fractions of the screen. For example, left 960 and
        /// width 480 on a 1920-wide old screen at x 0 are 0.5 and 0.25, which become left 1280 and
        /// width 640 on a 2560-wide new screen at x 0. The result is then clamped into the new
        /// screen.
        /// </summary>
        private static void MoveSkinViewBetweenScreenRects(SkinViewModelBase viewModel, System.Windows.Rect oldScreenRect, System.Windows.Rect currentScreenRect)
        {
            // A zero or negative screen size would divide by zero or flip the view, so nothing is
            // moved.
            if (oldScreenRect.Width <= 0 || oldScreenRect.Height <= 0 || currentScreenRect.Width <= 0 || currentScreenRect.Height <= 0) return;
            var relativeLeft = (viewModel.Left - oldScreenRect.Left) / oldScreenRect.Width;
            var relativeTop = (viewModel.Top - oldScreenRect.Top) / oldScreenRect.Height;
            var relativeWidth = viewModel.Width / oldScreenRect.Width;
            var relativeHeight = viewModel.Height / oldScreenRect.Height;
            viewModel.Left = currentScreenRect.Left + relativeLeft * currentScreenRect.Width;
            viewModel.Top = currentScreenRect.Top + relativeTop * currentScreenRect.Height;
            viewModel.Width = relativeWidth * currentScreenRect.Width;
            viewModel.Height = relativeHeight * currentScreenRect.Height;
            MoveSkinViewIntoRect(viewModel, currentScreenRect);
        }

        /// <summary>
        /// Clamps only the position so the view fits inside bounds; width and height are used for
        /// the clamp but not changed. For example, bounds 0..1000 and a 1200-wide view at left 300
        /// give a clamp width of 1000 and left max(0, min(300, 0)) = 0.
        /// </summary>
        private static void MoveSkinViewIntoRect(SkinViewModelBase viewModel, System.Windows.Rect bounds)
        {
            if (bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0) return;

            var width = Math.Min(viewModel.Width, bounds.Width);
            var height = Math.Min(viewModel.Height, bounds.Height);
            viewModel.Left = Math.Max(bounds.Left, Math.Min(viewModel.Left, bounds.Right - width));
            viewModel.Top = Math.Max(bounds.Top, Math.Min(viewModel.Top, bounds.Bottom - height));
        }

        /// <summary>
        /// Area where the two rectangles overlap, or 0 when they only touch or do not meet; for
        /// example, (0,0,100,100) and (50,50,100,100) overlap by 50x50 = 2500.
        /// </summary>
        private static double GetIntersectionArea(System.Windows.Rect first, System.Windows.Rect second)
        {
            var left = Math.Max(first.Left, second.Left);
            var top = Math.Max(first.Top, second.Top);
            var right = Math.Min(first.Right, second.Right);
            var bottom = Math.Min(first.Bottom, second.Bottom);
            if (right <= left || bottom <= top) return 0;
            return (right - left) * (bottom - top);
        }

        /// <summary>
        /// Asks the arrange window to recompute its desktop bounds and coordinate layout, directly
        /// when already on its thread or queued at background priority otherwise; errors are only
        /// logged.
        /// </summary>
        private void RefreshMainViewDesktopCoordinateLayout()
        {
            try
            {
                if (!WindowHelper.IsWindowExists(mainView)) return;

                if (mainView.Dispatcher.CheckAccess())
                {
                    mainView.RefreshDesktopRootBoundsAndCoordinateLayout();
                }
                else
                {
                    mainView.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(mainView.RefreshDesktopRootBoundsAndCoordinateLayout));
                }
            }
            catch (Exception ex)
            {
                Netpower.Common.NetpowerDev.Logger.Debug("Refresh desktop coordinate layout failed: " + ex.Message, Netpower.Common.NetpowerDev.Logger.EventLogTag.Debug);
            }
        }

        /// <summary>
        /// True when any widget counted as VIP-controlled is visible; ClockVisible is not among
        /// them.
        /// </summary>
        private static bool IsVipControlledWidgetInUse()
        {
            return Config.TodoVisible || Config.NoteVisible || Config.SearchVisible || Config.ScreenshotVisible || Config.FishVisible || Config.ProtectionVisible;
        }

        /// <summary>
        /// Runs a once-per-second check loop on the UI thread until the token source created here
        /// is cancelled; any other exception ends the loop silently. The returned task tracks that
        /// loop, because Task.Run unwraps the Task returned by Dispatcher.Invoke for the async
        /// lambda.
        /// </summary>
        public Task StartCountDown()
        {
            return Task.Run(() => Application.Current.Dispatcher.Invoke(async () =>
            {
                try
                {
                    _cancellationTokenSource = new CancellationTokenSource();
                    while (!_cancellationTokenSource.IsCancellationRequested)
                    {
                        _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                        await Task.Delay(1000);

                        //非Vip用户
                        if (!Netpower.AppBase.AppManager.Current.Account.User.IsVip && !OnTrial)
                        {
                            // Nothing starts while any VIP purchase or retention window is open.
                            // Awaiting the countdown pauses this loop until the countdown ends.
                            var exist = Application.Current.Windows.Cast<Window>().ToList()
                            .Exists(t => t is DefaultVipView or MicrosoftVipView or NewMicrosoftVipView or NewVipWindow or StayView);
                            if (!exist)
                            {
                                if (IsVipControlledFeatureInUse())
                                {
                                    await RunPreviewModeCountDownAsync();
                                }
                            }
                        }
                        else
                        {
                            // This branch also covers non-VIP users during a trial. Only
                            // store-platform VIP users with a VIP-controlled feature in use and no
                            // recorded rating raise ShowScoreView, checked on every one-second
                            // pass.
                            if (AppManager.Current.AppInfo.Platform == PublishPlatform.SuperDesktopStore)
                            {
                                //MS 正常用户
                                if (Netpower.AppBase.AppManager.Current.Account.User.IsVip)
                                {
                                    //非初始状态
                                    if (IsVipControlledFeatureInUse())
                                    {
                                        //未弹出过评分弹窗
                                        if (!ConfigBackup.Instance.IsScoredBackup)
                                        {
                                            Program.CurrentApp.ShowScoreView?.Invoke();
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception)
                {

                }
            }, DispatcherPriority.Background));
        }

        private async Task ReadTaskbarSearchPipe()
        {
            using StreamReader sr = new StreamReader(taskbarpipeServer);
            while (true)
            {
                try
                {
                    string message = sr.ReadLine();
                    if (message == null) break;
                    if (!string.IsNullOrEmpty(message))
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                if (Netpower.AppBase.AppManager.Current.Account.User.IsVip)
                                {
                                    taskbarPipeWriter.WriteLine("SUCCESS");
                                    taskbarPipeWriter?.Flush();
                                }
                                else
                                {
                                    taskbarPipeWriter.WriteLine("Flase");
                                    taskbarPipeWriter?.Flush();
                                    ShowHomeView();
                                    VIPManagHelper.OpenDefaultVIP("TaskbarSearchButtonClick");
                                }
                            }
                            catch (Exception)
                            {

                            }
                        });

                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// After an Explorer restart, and only when a view was embedded earlier in the session,
        /// recreates the arrange window if it was closed and reapplies the saved wallpaper. The new
        /// window is shown unless the raw desktop is selected.
        /// </summary>
        private void RecreateViews()
        {
            if (windowEmbed)
            {
                if (!WindowHelper.IsWindowExists(mainView))
                {
                    MainWindow = mainView = new MainView();
                    if (Config.ArrangeSkin != ArrangeSkin.RawDesktop) mainView.Show();
                }
                if (Config.Wallpaper.GUID != null)
                {
                    Config.Wallpaper.SetAsWallpaper(disableListening: false);
                }
            }
        }

        /// <summary>
        /// Builds the tray icon and its context menu; item visibility is recomputed each time the
        /// menu opens. Each item reports its click before its action runs, because the reporting
        /// handler is attached first.
        /// </summary>
        private void ShowTrayIcon()
        {
            notifyIcon = new NotifyIcon
            {
                Text = Config.ProductName,
                Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath),
                ContextMenu = new ContextMenu(),
                Visible = true
            };

            var menuSetting = new MenuItem(LanguageHelper.GetResourceValue("OpenSetting"));
            // A MenuItem whose text is "-" is drawn as a separator in WinForms menus.
            var settingsSeparator = new MenuItem("-");
            var oneClickArrangeItem = new MenuItem(LanguageHelper.GetResourceValue("OneClick"));
            var stopArrangeItem = new MenuItem(LanguageHelper.GetResourceValue("StopDesktop"));
            var enableArrangeItem = new MenuItem(LanguageHelper.GetResourceValue("EnableDesktop"));
            var arrangeSeparator = new MenuItem("-");
            var playWallpaperItem = new MenuItem(LanguageHelper.GetResourceValue("PlayDynamicWallpaper"));
            var pauseWallpaperItem = new MenuItem(LanguageHelper.GetResourceValue("StopDynamicWallpaper"));
            var disableWallpaperItem = new MenuItem(LanguageHelper.GetResourceValue("DeactivateWallpaper"));
            var enableWallpaperItem = new MenuItem(LanguageHelper.GetResourceValue("EnableWallpaper"));
            var wallpaperSeparator = new MenuItem("-");
            var menuExit = new MenuItem(LanguageHelper.GetResourceValue("ExitDesktop"));
            notifyIcon.ContextMenu.MenuItems.AddRange(new[] {
                menuSetting, settingsSeparator, oneClickArrangeItem, stopArrangeItem, enableArrangeItem, arrangeSeparator, playWallpaperItem, pauseWallpaperItem, disableWallpaperItem, enableWallpaperItem, wallpaperSeparator, menuExit
            });

            TrackTrayMenuItemClick(menuSetting, "open_settings");
            TrackTrayMenuItemClick(oneClickArrangeItem, "one_click_arrange");
            TrackTrayMenuItemClick(stopArrangeItem, "disable_desktop_arrange");
            TrackTrayMenuItemClick(enableArrangeItem, "enable_desktop_arrange");
            TrackTrayMenuItemClick(playWallpaperItem, "play_dynamic_wallpaper");
            TrackTrayMenuItemClick(pauseWallpaperItem, "pause_dynamic_wallpaper");
            TrackTrayMenuItemClick(disableWallpaperItem, "disable_wallpaper");
            TrackTrayMenuItemClick(enableWallpaperItem, "enable_wallpaper");
            TrackTrayMenuItemClick(menuExit, "exit_app");

            // MouseClick does not check the button, so any click on the icon, including the right
            // click that opens the menu, also shows the home view.
            notifyIcon.MouseClick += (sender, e) =>
            {
                GeneralHelper.ReportButtonClickEvent("托盘图标", "双击打开设置");
                ShowHomeView();
            };

            // Arrange items appear only for a non-raw skin: stop and one-click while the arrange
            // window is showing, enable otherwise.
            notifyIcon.ContextMenu.Popup += (sender, e) =>
            {
                bool isShow = Config.ArrangeSkin != ArrangeSkin.RawDesktop;
                oneClickArrangeItem.Visible = stopArrangeItem.Visible = isShow && IsMainShowing;
                enableArrangeItem.Visible = isShow && !IsMainShowing;
                arrangeSeparator.Visible = isShow;

                // Wallpaper items need a saved GUID. Play and pause appear only for dynamic
                // wallpapers, depending on whether some window is paused or playing, so both can
                // show when windows differ.
                isShow = Config.Wallpaper?.GUID != null;
                playWallpaperItem.Visible = isShow && IsLiveDesktopShowing && Config.Wallpaper.Type == WallpaperType.Dynamic && _vlcWallPaperViews.Values.Any(x => !x.IsPlaying);
                pauseWallpaperItem.Visible = isShow && IsLiveDesktopShowing && Config.Wallpaper.Type == WallpaperType.Dynamic && _vlcWallPaperViews.Values.Any(x => x.IsPlaying);
                disableWallpaperItem.Visible = isShow && IsLiveDesktopShowing;
                enableWallpaperItem.Visible = isShow && !IsLiveDesktopShowing;
                wallpaperSeparator.Visible = isShow;
            };

            menuSetting.Click += (sender, e) => ShowSettingsView();

            oneClickArrangeItem.Click += (sender, e) => DesktopShellViewModel.OneKeyArrange();

            // Stopping arrange also turns off auto-arrange on start and clears the skin selection,
            // so it stays off after a restart.
            stopArrangeItem.Click += (sender, e) =>
            {
                HideMainView();
                Config.AutoUseArrangeOnStart = false;
                MainViewModel.Instance.Arrange.ClearSkinSelection();
            };

            // For the default partition, the trial state is refreshed before ShowMainView checks
            // it.
            enableArrangeItem.Click += async (sender, e) =>
            {
                if (ArrangeViewModel.IsDefaultPartition(Config.ArrangeSkin)) await VIPManagHelper.InitializeDefaultDesktopTidyTrialAsync();
                ShowMainView();
            };

            playWallpaperItem.Click += (sender, e) => _vlcWallPaperViews.Values.ToList().ForEach(x => x.Play());
            pauseWallpaperItem.Click += (sender, e) => _vlcWallPaperViews.Values.ToList().ForEach(x => x.Pause(true));
            // Disabling the wallpaper turns off auto-start in both Config and ConfigBackup, so the
            // next start keeps it off.
            disableWallpaperItem.Click += (sender, e) =>
            {
                HideLiveDesktopView();
                Config.AutoSetWallpaperOnStart = false;
                ConfigBackup.Instance.WhethErenableWallpaper = Config.AutoSetWallpaperOnStart;
                _vlcWallPaperViews.Clear();
            };
            enableWallpaperItem.Click += (sender, e) => ShowLiveDesktopView();

            // Users who are not logged in or not VIP may see a retention page first; when that
            // call returns true, the exit does not happen.
            menuExit.Click += (sender, e) =>
            {
                if (!AppManager.Current.Account.IsLogin || !AppManager.Current.Account.User.IsVip)
                {
                    if (VIPManagHelper.OpenAppRetainVIP())
                    {
                        return;
                    }
                }

                ExitApplication();
            };

        }

        /// <summary>
        /// Adds a reporting handler that sends both the localized item text and a fixed menu key
        /// that does not depend on the UI language.
        /// </summary>
        private static void TrackTrayMenuItemClick(MenuItem item, string menuKey)
        {
            item.Click += (sender, e) =>
            {
                SuperDesktop.Helpers.GeneralHelper.ReportButtonClickEvent("托盘图标", item.Text);
                SuperDesktop.Helpers.SDTrackHelper.ReportTrayMenuClick(menuKey, item.Text, "tray_context_menu");
            };
        }

        /// <summary>
        /// Shows the arrange window and records whether arrange should start automatically. When
        /// enableAutoUseArrangeOnStart is true and the default partition is selected, a non-VIP
        /// user without an active trial gets the trial-expired message instead and nothing is
        /// shown.
        /// </summary>
        public void ShowMainView(bool enableAutoUseArrangeOnStart = true, bool deferInitialLoad = false)
        {
            if (enableAutoUseArrangeOnStart && ArrangeViewModel.IsDefaultPartition(Config.ArrangeSkin) && Netpower.AppBase.AppManager.Current.Account.User?.IsVip != true && !VIPManagHelper.IsDefaultDesktopTidyTrialActive())
            {
                VIPManagHelper.ShowDefaultDesktopTidyTrialExpired();
                return;
            }

            EnsureArrangeInfosInitialized();

            // A new MainView is created when the field is null or its window has closed; a window
            // created but not yet shown is shown as it is.
            if (mainView == null || !Application.Current.Windows.OfType<MainView>().Contains(mainView))
            {
                MainWindow = mainView = new MainView { DeferInitialDesktopItemsLoad = deferInitialLoad };
            }
            mainView.Show();
            // Marks that a view is embedded, so RecreateViews acts after an Explorer restart.
            windowEmbed = true;
            GeneralHelper.ReportPageLoadEvent("桌面整理窗口");
            MainViewModel.Instance.ShowIcons();
            // Passing false shows the window for this session and turns auto-start off. Passing
            // true also marks the arrange prompt as accepted, which
            // ShouldLoadDesktopArrangeOnStart reads.
            Config.AutoUseArrangeOnStart = enableAutoUseArrangeOnStart;
            if (enableAutoUseArrangeOnStart) Config.AiDesktopArrangePromptAccepted = true;
            MainViewModel.Instance.Arrange.SyncSkinSelectionWithConfig();
            // The layout is refreshed after the skin selection has been synced.
            RefreshMainViewDesktopCoordinateLayout();
        }

        public void HideMainView()
        {
            mainView?.Hide();
        }

        /// <summary>
        /// Fire-and-forget wrapper that uses the default error handling, so failures can turn
        /// auto-start off.
        /// </summary>
        public async void ShowLiveDesktopView(bool showError = true)
        {
            await ShowLiveDesktopViewAsync(showError);
        }

        /// <summary>
        /// Downloads the configured wallpaper, makes sure LibVLC is ready for a dynamic one, then
        /// creates or refreshes one window per screen. It returns true only if every screen got the
        /// wallpaper; having no screens counts as failure. Superseded calls return false without
        /// changing anything.
        /// </summary>
        public async Task<bool> ShowLiveDesktopViewAsync(bool showError = true, bool disableAutoStartOnError = true, bool restartExistingWallpaper = true)
        {
            // The version is taken before waiting for the lock. For example, calls A and B take
            // versions 1 and 2; A is already past the first check but finds 2 after its download
            // and returns false at the second check, leaving the work to B.
            var showVersion = Interlocked.Increment(ref liveDesktopViewVersion);
            await liveDesktopViewSemaphore.WaitAsync();
            try
            {
                if (showVersion != Volatile.Read(ref liveDesktopViewVersion)) return false;
                if (Config?.Wallpaper == null) return false;
                try
                {
                    // A failed download is logged and returns false, but never turns auto-start
                    // off, whatever the caller asked.
                    await Config.Wallpaper.DownloadAsync();
                }
                catch (Exception ex)
                {
                    HandleLiveDesktopViewException(ex, showError, disableAutoStart: false);
                    return false;
                }
                // Checked again because the download is awaited, and a newer request may have
                // arrived meanwhile.
                if (showVersion != Volatile.Read(ref liveDesktopViewVersion)) return false;

                // Dynamic wallpapers need LibVLC; its error message is wrapped in an exception so
                // the shared handler logs it.
                if (Config.Wallpaper.Type == WallpaperType.Dynamic && !LibVlcHelper.TryInitialize(out var errorMessage))
                {
                    HandleLiveDesktopViewException(new InvalidOperationException(errorMessage), showError, disableAutoStartOnError);
                    return false;
                }

                // Auto-start is switched on before any window exists, and switched off again below
                // only if a screen fails and the caller asked for that.
                Config.AutoSetWallpaperOnStart = true;

                var screens = Screen.AllScreens.ToList();
                var currentScreenKeys = new HashSet<string>(
                    screens.Select(GetWallpaperScreenKey).Where(key => !string.IsNullOrWhiteSpace(key)),
                    StringComparer.OrdinalIgnoreCase);
                // Windows for screens that no longer exist, or whose window has closed, are
                // dropped first.
                RemoveWallpaperViewsForMissingScreens(currentScreenKeys);

                // Starts true only when there is at least one screen; any screen that fails sets
                // it to false.
                var allScreensApplied = screens.Count > 0;
                foreach (var screen in screens)
                {
                    try
                    {
                        string screenKey = GetWallpaperScreenKey(screen);
                        if (string.IsNullOrWhiteSpace(screenKey))
                        {
                            allScreensApplied = false;
                            continue;
                        }

                        // An existing entry is reused unless its window has closed, in which case
                        // a new window replaces it under the same key.
                        if (_vlcWallPaperViews.TryGetValue(screenKey, out VlcWallPaperView view))
                        {
                            if (!WindowHelper.IsWindowExists(view))
                            {
                                view = new VlcWallPaperView { Screen = screen };
                                _vlcWallPaperViews[screenKey] = view;
                            }
                        }
                        else
                        {
                            view = new VlcWallPaperView { Screen = screen };
                            _vlcWallPaperViews.Add(screenKey, view);
                        }

                        // The wallpaper restarts unless the caller allows reuse and the window is
                        // already visible and showing the same local file. A display-change call
                        // that meets these conditions only refreshes the video layout.
                        bool shouldRestartWallpaper = !(!restartExistingWallpaper
                            && view.IsVisible
                            && view.IsShowingWallpaperPath(Config.Wallpaper?.LocalPath));
                        // The window is bound to the screen first; if its desktop layer cannot be
                        // prepared, this screen counts as failed and is skipped.
                        bool layerReady = view.RefreshScreen(screen, true);
                        if (!layerReady)
                        {
                            Netpower.Common.NetpowerDev.Logger.Debug("Wallpaper desktop layer initialization failed.", Netpower.Common.NetpowerDev.Logger.EventLogTag.Wallpaper);
                            allScreensApplied = false;
                            continue;
                        }
                        if (shouldRestartWallpaper)
                        {
                            bool applied = view.ShowWallpaper();
                            if (!applied)
                            {
                                Netpower.Common.NetpowerDev.Logger.Debug("Wallpaper window failed to apply media.", Netpower.Common.NetpowerDev.Logger.EventLogTag.Wallpaper);
                                allScreensApplied = false;
                            }
                        }
                        else view.RefreshVideoLayout();
                        view = null;
                    }
                    catch (Exception ex)
                    {
                        // An exception stops the remaining screens, and disableAutoStartOnError
                        // decides whether it turns auto-start off.
                        HandleLiveDesktopViewException(ex, showError, disableAutoStartOnError);
                        allScreensApplied = false;
                        break;
                    }
                }

                windowEmbed = true;
                // A partial failure turns auto-start off in both Config and ConfigBackup only when
                // the caller asked for it.
                if (!allScreensApplied && disableAutoStartOnError)
                {
                    Config.AutoSetWallpaperOnStart = false;
                    ConfigBackup.Instance.WhethErenableWallpaper = false;
                }
                // Auto-pause monitoring is updated for the wallpaper type and the windows now
                // open.
                ApplyDynamicWallpaperAutoPauseSetting();
                return allScreensApplied;
            }
            finally
            {
                liveDesktopViewSemaphore.Release();
            }
        }

        /// <summary>
        /// User-facing hide, which also turns wallpaper auto-start off.
        /// </summary>
        public void HideLiveDesktopView()
        {
            StopLiveDesktopView(true);
        }

        /// <summary>
        /// Starts the exit sequence unless one is already running, so repeated clicks while it
        /// waits are ignored.
        /// </summary>
        public void ExitApplication()
        {
            if (exitApplicationTask == null || exitApplicationTask.IsCompleted) exitApplicationTask = ExitApplicationAsync();
        }

        /// <summary>
        /// Waits for every pending rename of desktop items, applies pending watcher actions, stops
        /// wallpapers and shuts down. If any rename task faults, the exception is logged and
        /// Shutdown is not reached.
        /// </summary>
        private async Task ExitApplicationAsync()
        {
            try
            {
                await Task.WhenAll(MainViewModel.Instance.ShellViews
                    .SelectMany(x => x.ShellItems)
                    .Select(x => x.RenameTask)
                    .ToArray());
                DesktopShellViewModel.DrainWatcherActions();
                StopLiveDesktopView(false);
                Shutdown();
            }
            catch (Exception ex)
            {
                Netpower.Common.NetpowerDev.Logger.Debug($"Exit after desktop rename failed: {ex}", Netpower.Common.NetpowerDev.Logger.EventLogTag.DesktopArrange);
            }
        }

        /// <summary>
        /// Invalidates pending show requests, cancels any pending display refresh and optionally
        /// turns off auto-start. It then closes every wallpaper window and restores the original
        /// system wallpapers.
        /// </summary>
        private void StopLiveDesktopView(bool disableAutoStart)
        {
            Interlocked.Increment(ref liveDesktopViewVersion);
            wallpaperDisplaySettingsRefreshCancellationTokenSource?.Cancel();
            if (disableAutoStart) Config.AutoSetWallpaperOnStart = false;
            CloseLiveDesktopViews(true);
            WallpaperRestoreHelper.RestoreOriginalWallpapers();
        }

        /// <summary>
        /// Closes and recreates the dynamic wallpaper windows without refreshing the desktop in
        /// between, then pauses them again if none was playing before. Does nothing unless a
        /// dynamic wallpaper is showing.
        /// </summary>
        public async void ApplyDynamicWallpaperPlaybackSetting()
        {
            if (!IsLiveDesktopShowing || Config?.Wallpaper?.Type != WallpaperType.Dynamic) return;
            var wasPlaying = _vlcWallPaperViews.Values.Any(x => x.IsPlaying);
            var manualPause = Config.ManualPauseDynamicWallpaper;

            CloseLiveDesktopViews(refreshDesktop: false);
            await ShowLiveDesktopViewAsync(showError: false, disableAutoStartOnError: true, restartExistingWallpaper: true);
            if (!wasPlaying) _vlcWallPaperViews.Values.ToList().ForEach(x => x.Pause(manualPause));
        }

        public void ApplyDynamicWallpaperAutoSleepSetting()
        {
            ApplyDynamicWallpaperPlaybackSetting();
        }

        /// <summary>
        /// Without a dynamic wallpaper or open windows, it stops monitoring without resuming. With
        /// both pause options off, it stops and resumes a wallpaper it had paused itself. Otherwise
        /// it starts the 1.5 s poll, subscribes to full-screen events once and evaluates
        /// immediately.
        /// </summary>
        public void ApplyDynamicWallpaperAutoPauseSetting()
        {
            if (Config?.Wallpaper?.Type != WallpaperType.Dynamic || _vlcWallPaperViews.Count == 0)
            {
                StopDynamicWallpaperAutoPauseMonitoring(false);
                return;
            }

            if (!Config.AutoPauseWhenFullScreen && !Config.AutoPauseWhenMaximized)
            {
                StopDynamicWallpaperAutoPauseMonitoring(true);
                return;
            }

            if (dynamicWallpaperAutoPauseTimer == null)
            {
                dynamicWallpaperAutoPauseTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1500) };
                dynamicWallpaperAutoPauseTimer.Tick += DynamicWallpaperAutoPauseTimer_Tick;
            }

            if (!dynamicWallpaperAutoPauseSubscribed)
            {
                ExplorerHelper.WindowFullScreenToggled += ExplorerHelper_WindowFullScreenToggled;
                dynamicWallpaperAutoPauseSubscribed = true;
            }

            dynamicWallpaperAutoPauseTimer.Start();
            UpdateDynamicWallpaperAutoPause();
        }

        private void DynamicWallpaperAutoPauseTimer_Tick(object sender, EventArgs e)
        {
            UpdateDynamicWallpaperAutoPause();
        }

        private void ExplorerHelper_WindowFullScreenToggled(object sender, bool isFullScreen)
        {
            dynamicWallpaperFullScreen = isFullScreen;
            UpdateDynamicWallpaperAutoPause();
        }

        /// <summary>
        /// Pauses all windows when a full-screen foreground window or any maximized window is seen,
        /// as the enabled options say, and resumes only a pause it caused. A manual pause wins: the
        /// automatic flag is cleared, so a condition that later clears does not start playback.
        /// </summary>
        private void UpdateDynamicWallpaperAutoPause()
        {
            if (Config?.Wallpaper?.Type != WallpaperType.Dynamic || _vlcWallPaperViews.Count == 0) return;

            if (!Config.AutoPauseWhenFullScreen && !Config.AutoPauseWhenMaximized)
            {
                StopDynamicWallpaperAutoPauseMonitoring(true);
                return;
            }

            if (Config.ManualPauseDynamicWallpaper)
            {
                dynamicWallpaperPausedAutomatically = false;
                return;
            }

            // With full-screen pausing on, polling overrides the event value. With only maximized
            // pausing on, the stored full-screen value is never read because the first operand is
            // false.
            if (Config.AutoPauseWhenFullScreen)
            {
                dynamicWallpaperFullScreen = WindowHelper.IsForegroundWindowFullScreen();
            }

            var shouldPause = (Config.AutoPauseWhenFullScreen && dynamicWallpaperFullScreen)
                || (Config.AutoPauseWhenMaximized && WindowHelper.IsAnyWindowMaximized());

            // Acts only on transitions, so a 1.5 s tick while already paused does nothing.
            if (shouldPause)
            {
                if (!dynamicWallpaperPausedAutomatically)
                {
                    dynamicWallpaperPausedAutomatically = true;
                    _vlcWallPaperViews.Values.ToList().ForEach(x => x.PauseAutomatically());
                }
            }
            else if (dynamicWallpaperPausedAutomatically)
            {
                dynamicWallpaperPausedAutomatically = false;
                _vlcWallPaperViews.Values.ToList().ForEach(x => x.Play());
            }
        }

        /// <summary>
        /// Stops the timer and the event subscription and resets both flags. It resumes playback
        /// only when asked, when the pause was automatic and when the user has not paused manually.
        /// </summary>
        private void StopDynamicWallpaperAutoPauseMonitoring(bool resumeAutomatically)
        {
            dynamicWallpaperAutoPauseTimer?.Stop();

            if (dynamicWallpaperAutoPauseSubscribed)
            {
                ExplorerHelper.WindowFullScreenToggled -= ExplorerHelper_WindowFullScreenToggled;
                dynamicWallpaperAutoPauseSubscribed = false;
            }

            if (resumeAutomatically && dynamicWallpaperPausedAutomatically && Config?.ManualPauseDynamicWallpaper != true)
            {
                _vlcWallPaperViews.Values.ToList().ForEach(x => x.Play());
            }

            dynamicWallpaperPausedAutomatically = false;
            dynamicWallpaperFullScreen = false;
        }

        /// <summary>
        /// Monitoring stops without resuming before the windows close, and then the dictionary is
        /// emptied.
        /// </summary>
        private void CloseLiveDesktopViews(bool refreshDesktop)
        {
            StopDynamicWallpaperAutoPauseMonitoring(false);
            foreach (var view in _vlcWallPaperViews.Values.ToList())
            {
                view?.CloseWallpaper(refreshDesktop);
            }
            _vlcWallPaperViews.Clear();
        }

        /// <summary>
        /// The key is the screen's device name; an unnamed screen uses its bounds as
        /// "left,top,width,height", for example "1920,0,1920,1080". A null screen gives null.
        /// </summary>
        private static string GetWallpaperScreenKey(Screen screen)
        {
            if (screen == null) return null;
            if (!string.IsNullOrWhiteSpace(screen.DeviceName)) return screen.DeviceName;

            var bounds = screen.Bounds;
            return $"{bounds.Left},{bounds.Top},{bounds.Width},{bounds.Height}";
        }

        /// <summary>
        /// Keeps only entries whose screen is still present and whose window still exists; live
        /// windows for missing screens close without refreshing the desktop. It loops over a copy,
        /// so removing entries during the loop is allowed.
        /// </summary>
        private void RemoveWallpaperViewsForMissingScreens(HashSet<string> currentScreenKeys)
        {
            foreach (var item in _vlcWallPaperViews.ToList())
            {
                if (currentScreenKeys.Contains(item.Key) && WindowHelper.IsWindowExists(item.Value)) continue;

                if (WindowHelper.IsWindowExists(item.Value)) item.Value.CloseWallpaper(false);
                _vlcWallPaperViews.Remove(item.Key);
            }
        }

        /// <summary>
        /// No toast is shown before the home view has been created once.
        /// </summary>
        public void ShowToastWindow(string message, double showTimer = 3)
        {
            if (homeView != null)
            {
                ToastWindow.ShowToast(message, homeView, showTimer);
            }
        }

        /// <summary>
        /// Opens the home view and, after a 20 ms delay, selects page index 3 of its view model;
        /// nothing more happens if the DataContext is not a HomeViewModel.
        /// </summary>
        public async void ShowSettingsView()
        {
            ShowHomeView();
            await Task.Delay(20);
            var vm = homeView?.DataContext as HomeViewModel;
            if (vm != null)
            {
                vm.SelectedPageIndex = 3;
            }
        }

        /// <summary>
        /// Creates the home view once and reuses it afterwards; its two handlers toggle the arrange
        /// window's dialog grid. Each call restores, activates and shows it, then caches its screen
        /// for arrange operations.
        /// </summary>
        public async void ShowHomeView()
        {
            if (homeView == null)
            {
                homeView = new HomeView();
                homeView.IsVisibleChanged += (x, y) => UpdateDialogGridVisibility();
                homeView.StateChanged += (x, y) => UpdateDialogGridVisibility();
            }
            homeView.WindowState = WindowState.Normal;
            homeView.Activate();
            homeView.Show();
            TryCacheArrangeTargetWorkingAreaFromHomeView();
            RefreshMainViewDesktopCoordinateLayout();
            await Task.Delay(20);
        }

        /// <summary>
        /// The arrange window's dialog grid is visible only while the home view is hidden or
        /// minimized.
        /// </summary>
        private void UpdateDialogGridVisibility()
        {
            if (mainView != null)
            {
                var isShow = !homeView.IsVisible || homeView.WindowState == WindowState.Minimized;
                mainView.dialogGrid.Visibility = isShow ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Caches the screen and refreshes the desktop layout before hiding, then resets the state
        /// to Normal for the next show. Until the user opts out, each hide also shows a notice, and
        /// its "do not prompt again" choice is stored in NotPromptNotifyIconAgain.
        /// </summary>
        public void HideHomeView()
        {
            if (homeView != null)
            {
                TryCacheArrangeTargetWorkingAreaFromHomeView();
                RefreshMainViewDesktopCoordinateLayout();
                homeView.Hide();
                homeView.WindowState = WindowState.Normal;
            }

            if (Config.NotPromptNotifyIconAgain == false)
            {
                MsgBoxDialog msgBoxDialog = new MsgBoxDialog() { ShowNotPromptAgain = true, ShowCancel = false };
                msgBoxDialog.ShowDialog(LanguageHelper.GetResourceValue("L_ShowWindow_1"));
                Config.NotPromptNotifyIconAgain = msgBoxDialog.NotPromptAgain;
            }
        }

        /// <summary>
        /// The screen is cached before minimizing, because GetArrangeTargetWorkingArea uses the
        /// cache while the home view is minimized.
        /// </summary>
        public void MinimizeHomeView()
        {
            if (homeView != null)
            {
                TryCacheArrangeTargetWorkingAreaFromHomeView();
                RefreshMainViewDesktopCoordinateLayout();
                homeView.WindowState = WindowState.Minimized;
            }
        }

        /// <summary>
        /// Creates a new widget root window only if the previous one was closed.
        /// </summary>
        public void ShowWidgetRootView()
        {
            if (!WindowHelper.IsWindowExists(widgetRootView)) widgetRootView = new WidgetRootView();
            widgetRootView.Show();
        }

        public void HideWidgetRootView()
        {
            widgetRootView?.Hide();
        }

        public void ShowAIFloatingWindow(bool activate = false, bool saveConfig = false)
        {
        }

        /// <summary>
        /// Returns false and shows nothing when the assistant is turned off; otherwise it forwards
        /// the prompt type to the floating window and returns true.
        /// </summary>
        public bool ShowAIProactivePrompt(AiProactivePromptType type)
        {
            if (!Config.AiAssistantVisible) return false;

            ShowAIFloatingWindow();
            aiFloatingWindow?.ShowPrompt(type);
            return true;
        }

        public void HideAIFloatingWindow(bool saveConfig = false)
        {
            if (!IsCurrentUserVip())
            {
                ShowAIFloatingWindow(false, saveConfig);
                return;
            }

            Config.AiAssistantVisible = false;
            if (saveConfig) publicSaveConfig();
            aiFloatingWindow?.HidePrompt();
            aiFloatingWindow?.Hide();
        }

        /// <summary>
        /// Normalizes the fish settings, marks the widget visible and registers its hot keys. It
        /// then reuses an open FishWindow or creates one, restores it from minimized and shows it.
        /// </summary>
        public void ShowFishWindow(bool activate = false)
        {
            Config.FishWidget = Config.FishWidget ?? new FishWidgetConfig();
            Config.FishWidget.Normalize();
            Config.FishVisible = true;
            RegisterFishHotKeys();
            if (!WindowHelper.IsWindowExists(fishWindow))
            {
                // A FishWindow already open in the app is adopted and its Closed event hooked, so
                // no second window is created.
                fishWindow = Application.Current.Windows.OfType<FishWindow>().FirstOrDefault();
                if (fishWindow != null) fishWindow.Closed += FishWindow_Closed;
            }
            if (!WindowHelper.IsWindowExists(fishWindow))
            {
                fishWindow = new FishWindow();
                fishWindow.Closed += FishWindow_Closed;
            }
            if (fishWindow.WindowState == WindowState.Minimized) fishWindow.WindowState = WindowState.Normal;
            fishWindow.Show();
            if (activate) fishWindow.Activate();
        }

        /// <summary>
        /// Unregisters the hot keys and closes the window; with updateConfig true, the default, the
        /// widget is also marked hidden and the config saved. The field is cleared before closing,
        /// so Closed handlers see no current window.
        /// </summary>
        public void CloseFishWindow(bool updateConfig = true)
        {
            Config.FishWidget = Config.FishWidget ?? new FishWidgetConfig();
            Config.FishWidget.Normalize();
            if (updateConfig) Config.FishVisible = false;
            UnregisterFishHotKeys();
            var closingWindow = fishWindow;
            fishWindow = null;
            if (WindowHelper.IsWindowExists(closingWindow))
            {
                // The Closed handler is detached and the flag is set, so closing from here never
                // runs the user-close path that would clear FishVisible.
                closingFishWindowFromApp = true;
                try
                {
                    closingWindow.Closed -= FishWindow_Closed;
                    closingWindow.Close();
                }
                finally
                {
                    closingFishWindowFromApp = false;
                }
            }
            if (updateConfig) publicSaveConfig();
        }

        /// <summary>
        /// Applies the fish settings to the open window again and re-registers the hot keys, so
        /// changed key bindings take effect.
        /// </summary>
        public void RefreshFishWidgetSettings()
        {
            Config.FishWidget = Config.FishWidget ?? new FishWidgetConfig();
            Config.FishWidget.Normalize();
            fishWindow?.ApplyConfigChanges(true);
            RefreshFishHotKeys();
        }

        /// <summary>
        /// Returns true when the pressed key matches a registered fish hot key on both key and
        /// modifiers: the disguise key toggles disguise mode, and the close key closes the window
        /// and saves. Nothing matches while the widget is hidden.
        /// </summary>
        public bool TryHandleFishHotKey(HotKey hotKey)
        {
            if (hotKey == null || !Config.FishVisible) return false;
            var hotKeyConfig = Config.FishWidget ?? new FishWidgetConfig();
            hotKeyConfig.Normalize();
            if (fishDisguiseHotKey != null && MatchesFishHotKey(hotKey, hotKeyConfig.BossDisguiseHotKey))
            {
                fishWindow?.ToggleDisguiseMode();
                return true;
            }
            if (fishCloseHotKey != null && MatchesFishHotKey(hotKey, hotKeyConfig.BossCloseHotKey))
            {
                CloseFishWindow();
                return true;
            }
            return false;
        }

        /// <summary>
        /// A close started by the user marks the widget hidden, releases its hot keys and saves;
        /// closes started by CloseFishWindow return early.
        /// </summary>
        private void FishWindow_Closed(object sender, EventArgs e)
        {
            if (ReferenceEquals(sender, fishWindow)) fishWindow = null;
            if (closingFishWindowFromApp) return;
            Config.FishVisible = false;
            UnregisterFishHotKeys();
            publicSaveConfig();
        }

        private void RefreshFishHotKeys()
        {
            UnregisterFishHotKeys();
            RegisterFishHotKeys();
        }

        /// <summary>
        /// Registers only while the widget is visible, and only keys not registered yet. An invalid
        /// or taken key leaves its field null.
        /// </summary>
        private void RegisterFishHotKeys()
        {
            if (!Config.FishVisible) return;
            Config.FishWidget = Config.FishWidget ?? new FishWidgetConfig();
            Config.FishWidget.Normalize();
            if (fishDisguiseHotKey == null) fishDisguiseHotKey = TryRegisterFishHotKey(Config.FishWidget.BossDisguiseHotKey);
            if (fishCloseHotKey == null) fishCloseHotKey = TryRegisterFishHotKey(Config.FishWidget.BossCloseHotKey);
        }

        /// <summary>
        /// A registration failure is reported and shown as a toast, and null is returned so the
        /// other key can still register.
        /// </summary>
        private HotKey TryRegisterFishHotKey(FishHotKeyConfig hotKeyConfig)
        {
            if (hotKeyConfig == null || !hotKeyConfig.IsValid()) return null;
            try
            {
                return HotKeyHelper.RegisterHotKey(hotKeyConfig.Key, hotKeyConfig.Modifiers);
            }
            catch (Exception ex)
            {
                GeneralHelper.ReportException(ex);
                ShowToastWindow("摸鱼组件热键被占用", 3);
                return null;
            }
        }

        private void UnregisterFishHotKeys()
        {
            UnregisterFishHotKey(ref fishDisguiseHotKey);
            UnregisterFishHotKey(ref fishCloseHotKey);
        }

        /// <summary>
        /// Always clears the field, even when unregistering throws, so a later RegisterFishHotKeys
        /// call tries again.
        /// </summary>
        private void UnregisterFishHotKey(ref HotKey hotKey)
        {
            if (hotKey == null) return;
            try
            {
                HotKeyHelper.UnregisterHotKey(hotKey);
            }
            catch (Exception ex)
            {
                GeneralHelper.ReportException(ex);
            }
            finally
            {
                hotKey = null;
            }
        }

        /// <summary>
        /// A null config never matches; otherwise both the key and the exact modifier set must be
        /// equal.
        /// </summary>
        private static bool MatchesFishHotKey(HotKey hotKey, FishHotKeyConfig config)
        {
            return config != null && hotKey.Key == config.Key && hotKey.Modifiers == config.Modifiers;
        }

        /// <summary>
        /// Sets install mode, tries to close the installer and copies the shell-extension files for
        /// this process's bitness. It then registers the context menu suited to the Windows version
        /// and exits the process.
        /// </summary>
        private void Install()
        {
            isInstall = true;
            KillInstaller();
            // IntPtr.Size picks the x64 or x86 folder.
            CopyShellExtensionFilesForBitness();
            // Windows 10 and older use the classic context-menu registration, while Windows 11
            // registers the shell DLL.
            if (!IsWindows11())
            {
                SuperDesktop.Helpers.ShellContextMenu.RegisterSystemContextMenu();
                SuperDesktop.Helpers.ShellContextMenu.UninstallRemainingOldVersion();
            }
            else
            {
                RegisterWin11RightKey();
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// 处理桌布相关的异常，并根据需要停止自动设置背景图的选项。
        /// </summary>
        /// <param name="ex">异常对象。</param>
        private void HandleLiveDesktopViewException(Exception ex, bool showError, bool disableAutoStart = true)
        {
            // Logs the full exception text. When disableAutoStart is true, wallpaper auto-start is
            // turned off in both Config and ConfigBackup so the next start does not try again.
            Netpower.Common.NetpowerDev.Logger.Debug($"Wallpaper application failed: {ex}", Netpower.Common.NetpowerDev.Logger.EventLogTag.Wallpaper);

            if (disableAutoStart)
            {
                Config.AutoSetWallpaperOnStart = false;
                ConfigBackup.Instance.WhethErenableWallpaper = false;
            }
        }

        /// <summary>
        /// Windows 11 is detected by build number, 10.0.22000 or later; for example 10.0.19045
        /// compares lower and returns false, while 10.0.22631 returns true.
        /// </summary>
        public static bool IsWindows11()
        {
            var os = new Version(10, 0, 22000);
            var currentOSVersion = Environment.OSVersion.Version;
            return currentOSVersion.CompareTo(os) >= 0;
        }

        /// <summary>
        /// Turns off auto-start, removes the context-menu entries, unregisters the shell DLL on
        /// Windows 11 and exits. If the first await does not finish at once, RunApp continues into
        /// Run meanwhile, and isUninstall keeps OnStartup from loading any UI.
        /// </summary>
        private async void Uninstall()
        {
            isUninstall = true;
            await AutoStartHelper.SetAutoStartAsync(false);
            Helpers.ShellContextMenu.UnregisterSystemContextMenu();
            Helpers.ShellContextMenu.UninstallRemainingOldVersion();
            if (IsWindows11())
            {
                UnRegisterDll();
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// On the listed platforms, looks for the installer process by a name built from product
        /// version and platform, then closes and kills every match. It repeats this 15 times, 2
        /// seconds apart (about 30 seconds in all), ignoring errors for single processes, and
        /// returns to its caller at the first delay.
        /// </summary>
        private async void KillInstaller()
        {
            switch (Config.DataServicesPlatform)
            {
                case PublishPlatform.SuperDesktop:
                case PublishPlatform.SuperDesktopMicrosoftBeta:
                case PublishPlatform.SD_AI:
                    for (int i = 0; i < 15; i++)
                    {
                        string processName = $"SuperDesktop_v{System.Windows.Forms.Application.ProductVersion}_{Config.DataServicesPlatform}";
                        foreach (var process in Process.GetProcessesByName(processName))
                        {
                            try
                            {
                                Interop.User32.CloseWindow(process.MainWindowHandle);
                                process.Kill();
                            }
                            catch { }
                        }

                        await Task.Delay(2000);
                    }
                    break;
            }
        }

        /// <summary>
        /// Relaunches the entry assembly with one argument through a hidden cmd that waits one
        /// second first, then ends this process.
        /// </summary>
        private void Restart(string argument)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = "cmd.exe",
                Arguments = $"/c timeout /t 1 && \"{Assembly.GetEntryAssembly().Location}\" \"{argument}\"",
                WindowStyle = ProcessWindowStyle.Hidden
            };
            ExplorerHelper.Execute(startInfo);
            Environment.Exit(0);
        }

        /// <summary>
        /// An 8-byte pointer means a 64-bit process; the matching files are copied into the current
        /// directory.
        /// </summary>
        private void CopyShellExtensionFilesForBitness()
        {
            int pointerSize = IntPtr.Size;
            if (pointerSize == 8)
            {
                //64位
                var x64ShellDir = System.IO.Path.Combine(Environment.CurrentDirectory, "NppShell", "x64");
                CopyFolder(x64ShellDir, Environment.CurrentDirectory);
            }
            else
            {
                //32位
                var x86ShellDir = System.IO.Path.Combine(Environment.CurrentDirectory, "NppShell", "x86");
                CopyFolder(x86ShellDir, Environment.CurrentDirectory);
            }
        }

        /// <summary>
        /// Copies files and subfolders recursively, overwriting existing files and creating the
        /// target folder when needed.
        /// </summary>
        public static void CopyFolder(string sourceFolder, string destinationFolder)
        {
            //如果目标文件夹不存在，则创建它
            if (!Directory.Exists(destinationFolder))
            {
                Directory.CreateDirectory(destinationFolder);
            }

            // 复制文件
            var files = Directory.GetFiles(sourceFolder);
            foreach (var file in files)
            {
                var fileName = Path.GetFileName(file);
                var destFile = Path.Combine(destinationFolder, fileName);
                File.Copy(file, destFile, true); // true 表示覆盖文件
            }

            // 递归复制子文件夹
            var directories = Directory.GetDirectories(sourceFolder);
            foreach (var directory in directories)
            {
                var dirName = directory.Replace(sourceFolder, destinationFolder);
                CopyFolder(directory, dirName);
            }
        }

        /// <summary>
        /// Registers the shell-extension DLL for this process's bitness with regsvr32 in silent
        /// mode and waits for it. Any error is shown in a message box, and the finally block ends
        /// the process either way.
        /// </summary>
        public static void RegisterWin11RightKey()
        {
            try
            {
                var executableName = Environment.CurrentDirectory;
                string path = string.Empty;
                if (IntPtr.Size == 8)
                {
                    path = System.IO.Path.Combine(executableName, "NppShell.x64.dll");
                }
                else
                {
                    path = System.IO.Path.Combine(executableName, "NppShell.x86.dll");
                }

                string executable;
                if (Environment.Is64BitOperatingSystem)
                {
                    executable = Environment.ExpandEnvironmentVariables("%windir%\\System32\\regsvr32.exe");
                }
                else
                {
                    executable = Environment.ExpandEnvironmentVariables("%windir%\\SysWOW64\\regsvr32.exe");
                }
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = executable;
                    process.StartInfo.Arguments = $"/s \"{path}\"";

                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;

                    process.Start();

                    process.WaitForExit();

                    int exitCode = process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// When the DLL file exists, silently unregisters it with regsvr32 /u, waits for the tool
        /// and writes a line about its exit code to the console.
        /// </summary>
        private static void UnRegisterDll()
        {
            var executableName = Environment.CurrentDirectory;
            string path = string.Empty;
            if (IntPtr.Size == 8)
            {
                path = System.IO.Path.Combine(executableName, "NppShell.x64.dll");
            }
            else
            {
                path = System.IO.Path.Combine(executableName, "NppShell.x86.dll");
            }

            if (File.Exists(path))
            {
                string executable;
                if (Environment.Is64BitOperatingSystem)
                {
                    executable = Environment.ExpandEnvironmentVariables("%windir%\\System32\\regsvr32.exe");
                }
                else
                {
                    executable = Environment.ExpandEnvironmentVariables("%windir%\\SysWOW64\\regsvr32.exe");
                }
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = executable;
                    process.StartInfo.Arguments = $"/s /u \"{path}\"";

                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;

                    process.Start();

                    process.WaitForExit();

                    int exitCode = process.ExitCode;

                    if (exitCode == 0)
                    {
                        Console.WriteLine("DLL registration succeeded.");
                    }
                    else
                    {
                        Console.WriteLine($"DLL registration failed with error code {exitCode}.");
                    }
                }
            }
        }

        /// <summary>
        /// Starts closing the installer without waiting for its retries, then turns auto-start on.
        /// </summary>
        private async void RestartAfterInstall()
        {
            KillInstaller();
            await AutoStartHelper.SetAutoStartAsync(true);
        }

        /// <summary>
        /// Builds the appsettings configuration, loads the per-user config file and replaces it
        /// when unreadable or written for another platform. It then fills platform, time, region
        /// and widget fields, many of them from ConfigBackup. Everything before the final await
        /// runs synchronously on the caller.
        /// </summary>
        private async Task LoadConfig()
        {
            var localPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            // appsettings.json is required; a missing or invalid file makes Build throw, which is
            // only logged.
            Microsoft.Extensions.Configuration.IConfigurationBuilder configurationBuilder = new Microsoft.Extensions.Configuration.ConfigurationBuilder().SetBasePath(localPath).AddJsonFile("appsettings.json", optional: false, reloadOnChange: false);
            try
            {
                Configuration = configurationBuilder.Build();
            }
            catch (Exception exception)
            {
                Netpower.Common.NetpowerDev.Logger.Debug(exception.Message, Netpower.Common.NetpowerDev.Logger.EventLogTag.Debug);
            }
            // A user counts as new when no config file exists yet.
            Config.IsNewUser = !File.Exists(ConfigFilePath);
            Config.IsUwp = PackageHelper.IsRunningAsUwp();

            if (!Config.IsNewUser)
            {
                // Read as UTF-16, the encoding SaveConfig writes.
                var json = File.ReadAllText(ConfigFilePath, System.Text.Encoding.Unicode);
                try
                {
                    Config = JsonConvert.DeserializeObject<ConfigInfo>(json);
                }
                catch (Exception ex)
                {
                    GeneralHelper.ReportException(ex);
                    // An unreadable file is moved aside under a name prefixed with the current
                    // time down to the second, so the next save starts a fresh file.
                    var destFileName = Path.Combine(AppdataDirPath, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + "_config.json");
                    System.IO.File.Move(ConfigFilePath, destFileName);
                }
                // A JSON null also ends up as a new default config.
                if (Config == null) Config = new ConfigInfo();
            }

            // Packaged runs always count as the store platform.
            var channel = PackageHelper.IsRunningAsUwp() ? PublishPlatform.SuperDesktopStore : GeneralHelper.Platform;

            // Settings saved under a different platform are discarded entirely.
            if (Config.DataServicesPlatform != channel)
                Config = new ConfigInfo();

            // Computed again because Config may have been replaced above.
            Config.IsNewUser = !File.Exists(ConfigFilePath);
            Config.IsUwp = PackageHelper.IsRunningAsUwp();
            Config.ABGroups = Config.ABGroups ?? new Dictionary<string, string>();
            Config.FirstStartTimes = Config.FirstStartTimes ?? new Dictionary<PublishPlatform, DateTime>();
            // The base directory's last write time becomes LastUpdateTime, and its creation time
            // becomes the first start time for a platform seen for the first time.
            var di = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            Config.LastUpdateTime = di.LastWriteTime;
            if (Config.IsUwp)
                channel = PublishPlatform.SuperDesktopStore;
            Config.DataServicesPlatform = channel;

            // First start times are kept per platform, so switching platforms preserves each
            // platform's value.
            if (!Config.FirstStartTimes.TryGetValue(channel, out DateTime startTime))
            {
                startTime = di.CreationTime;
                Config.FirstStartTimes.Add(channel, startTime);
            }
            Config.FirstStartTime = startTime;

            Config.OsType = GetWindowsType();
            // Based on the system region, not the UI language.
            Config.IsInChina = "CN".Equals(RegionInfo.CurrentRegion.TwoLetterISORegionName);
            Config.ProductName = LanguageHelper.GetResourceValue("Title");

            // Widget visibility and widget data come from ConfigBackup and override what the
            // config file held; SyncWidgetConfigBackup writes them at exit.
            Config.AutoSetWallpaperOnStart = ConfigBackup.Instance.WhethErenableWallpaper;
            Config.TodoVisible = ConfigBackup.Instance.TodoVisibleBackup;
            Config.NoteVisible = ConfigBackup.Instance.NoteVisibleBackup;
            Config.ClockVisible = ConfigBackup.Instance.ClockVisibleBackup;
            // Search always starts hidden, in both Config and its backup.
            Config.SearchVisible = false;
            ConfigBackup.Instance.SearchVisibleBackup = false;
            Config.ScreenshotVisible = ConfigBackup.Instance.ScreenshotVisibleBackup;
            Config.FishVisible = ConfigBackup.Instance.FishVisibleBackup;

            Config.FeedbackTimeRecord = ConfigBackup.Instance.FeedbackTimeRecordBackup;
            Config.IsScored = ConfigBackup.Instance.IsScoredBackup;
            Config.TodoItems = ConfigBackup.Instance.TodoItemsBackup;
            Config.Notes = ConfigBackup.Instance.NotesBackup;
            Config.Clock = ConfigBackup.Instance.ClockBackup;
            Config.Todo = ConfigBackup.Instance.TodoBackup;
            Config.ScreenshotPreview = ConfigBackup.Instance.ScreenshotPreviewBackup;

            //壁纸保持App刷新前的条件
            if (Config.Wallpaper != null)
            {
                // ConfigBackup takes the file's wallpaper GUID only when it has none; after that
                // the config always uses the backup's GUID.
                if (ConfigBackup.Instance.GUID == null && Config.Wallpaper.GUID != null) ConfigBackup.Instance.GUID = Config.Wallpaper.GUID;
                Config.Wallpaper.GUID = ConfigBackup.Instance.GUID;
            }

            if (Config.Schedule == null)
            {
                Config.Schedule = new PopupSchedule();
            }

            // Creates a default eye-care config when missing and normalizes it.
            Config.EyeCare = Config.EyeCare ?? new EyeCareConfig();
            Config.EyeCare.Normalize();

            // The only awaited step, so IsStartup may be set after the caller has moved on.
            Config.IsStartup = await AutoStartHelper.IsAutoStartAsync();
        }

        /// <summary>
        /// Version 6.1 is reported as Windows 7; every other version, older ones included, is
        /// reported as Windows 10 or later.
        /// </summary>
        private OsType GetWindowsType()
        {
            OsType type = OsType.Win10OrLater;
            var os = Environment.OSVersion;
            if (6 == os.Version.Major && 1 == os.Version.Minor)
                type = OsType.Win7;
            return type;
        }

        /// <summary>
        /// Fills UI defaults from the system fonts, creates missing collections and widget models,
        /// and maps the saved skin to one of the shared ArrangeSkin instances.
        /// </summary>
        private void LoadUIConfig()
        {
            // A font size below 1, including 0 for a missing value, falls back to the system icon
            // font size.
            if (Config.IconFontSize < 1)
                Config.IconFontSize = System.Windows.SystemFonts.IconFontSize;

            if (string.IsNullOrWhiteSpace(Config.IconFont))
                Config.IconFont = System.Windows.SystemFonts.IconFontFamily.Source;

            Config.Wallpaper = Config.Wallpaper ?? new WallpaperInfo();
            Config.CustomWallpapers = Config.CustomWallpapers ?? new ObservableCollection<WallpaperInfo>();

            // Without a saved skin, the legacy ArrangeMode decides: 4 default partition, 1 or 5
            // efficient office, 0 or less raw desktop, 2 minimalism, anything else such as 3
            // square space. A saved skin is replaced by the shared instance of the same name, so
            // comparisons such as == ArrangeSkin.DefaultPartition in this class succeed; an
            // unknown name keeps the deserialized object.
            if (Config.ArrangeSkin == null)
            {
                //曾经使用过桌面美化界面
                if (Config.ArrangeMode == 4) Config.ArrangeSkin = ArrangeSkin.DefaultPartition;
                else if (Config.ArrangeMode == 5) Config.ArrangeSkin = ArrangeSkin.EfficientOffice;
                else if (Config.ArrangeMode == 1) Config.ArrangeSkin = ArrangeSkin.EfficientOffice;
                else if (Config.ArrangeMode <= 0) Config.ArrangeSkin = ArrangeSkin.RawDesktop;
                else if (Config.ArrangeMode == 2) Config.ArrangeSkin = ArrangeSkin.Minimalism;
                else Config.ArrangeSkin = ArrangeSkin.SquareSpace;
            }
            else if (Config.ArrangeSkin.IsRawDesktop) Config.ArrangeSkin = ArrangeSkin.RawDesktop;
            else if (Config.ArrangeSkin.Name == ArrangeSkin.DefaultPartition.Name) Config.ArrangeSkin = ArrangeSkin.DefaultPartition;
            else if (Config.ArrangeSkin.Name == ArrangeSkin.EfficientOffice.Name) Config.ArrangeSkin = ArrangeSkin.EfficientOffice;
            else if (Config.ArrangeSkin.Name == ArrangeSkin.Minimalism.Name) Config.ArrangeSkin = ArrangeSkin.Minimalism;
            else if (Config.ArrangeSkin.Name == ArrangeSkin.SquareSpace.Name) Config.ArrangeSkin = ArrangeSkin.SquareSpace;

            // Widget view models are created when missing, so later code can use them without null
            // checks.
            Config.Todo = Config.Todo ?? new TodoListViewModel();
            Config.ScreenshotPreview = Config.ScreenshotPreview ?? new ScreenshotPreviewViewModel();
            Config.FishWidget = Config.FishWidget ?? new FishWidgetConfig();
            Config.FishWidget.Normalize();
            Config.EyeCare = Config.EyeCare ?? new EyeCareConfig();
            Config.EyeCare.Normalize();

            Config.TodoItems = Config.TodoItems ?? new ObservableCollection<TodoItem>();
            Config.Notes = Config.Notes ?? new ObservableCollection<NoteViewModel>();
            // When the last note is removed, notes are marked hidden in both Config and
            // ConfigBackup. The handler watches only the collection present now, not one assigned
            // to Config.Notes later.
            Config.Notes.CollectionChanged += (sender, e) =>
            {
                if (Config.Notes.Count == 0)
                {
                    Config.NoteVisible = false;
                    ConfigBackup.Instance.NoteVisibleBackup = Config.NoteVisible;
                }
            };
            Config.Clock = Config.Clock ?? new ClockViewModel();
            // The clock timer starts only if the clock was visible.
            if (Config.ClockVisible)
                Config.Clock.Timer.Start();
        }

        /// <summary>
        /// InitArrangeInfos runs at most once per process.
        /// </summary>
        internal void EnsureArrangeInfosInitialized()
        {
            if (arrangeInfosInitialized) return;
            MainViewModel.Instance.InitArrangeInfos();
            arrangeInfosInitialized = true;
        }

        /// <summary>
        /// Runs only if OnStartup left the trial check pending, and only once. If auto-arrange with
        /// the default partition is still on, a VIP user gets the arrange window restored; anyone
        /// else has auto-arrange turned off and saved and sees the trial-expired message.
        /// </summary>
        public void CompleteDefaultDesktopTidyTrialCheckAfterLogin()
        {
            if (!defaultDesktopTidyTrialCheckPending) return;
            defaultDesktopTidyTrialCheckPending = false;
            if (!IsDefaultDesktopTidyEnabledOnStart()) return;
            if (Netpower.AppBase.AppManager.Current.Account.User?.IsVip ?? false)
            {
                RestoreDefaultDesktopTidyAfterLogin();
                return;
            }
            Config.AutoUseArrangeOnStart = false;
            publicSaveConfig();
            VIPManagHelper.ShowDefaultDesktopTidyTrialExpired();
        }

        /// <summary>
        /// Creates the arrange window if needed. With no groups yet, it defers the item load and
        /// queues the default-partition skin switch at background priority; otherwise it simply
        /// shows the window.
        /// </summary>
        private void RestoreDefaultDesktopTidyAfterLogin()
        {
            EnsureArrangeInfosInitialized();
            if (!WindowHelper.IsWindowExists(mainView)) MainWindow = mainView = new MainView();
            if (!MainViewModel.Instance.Groups.Any())
            {
                mainView.DeferInitialDesktopItemsLoad = true;
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => MainViewModel.Instance.Arrange.SwitchSkinTest(ArrangeSkin.DefaultPartition)));
            }
            else ShowMainView();
        }

        /// <summary>
        /// Needs both auto-arrange on start and the default partition skin.
        /// </summary>
        private static bool IsDefaultDesktopTidyEnabledOnStart()
        {
            return Config.AutoUseArrangeOnStart && ArrangeViewModel.IsDefaultPartition(Config.ArrangeSkin);
        }

        /// <summary>
        /// False when auto-arrange is off, no skin is set or the skin is the raw desktop. VIP users
        /// always load; others need an active trial for the default partition, or an accepted
        /// arrange prompt for any other skin.
        /// </summary>
        private static bool ShouldLoadDesktopArrangeOnStart()
        {
            if (!Config.AutoUseArrangeOnStart || Config.ArrangeSkin == null || Config.ArrangeSkin == ArrangeSkin.RawDesktop) return false;
            if (Netpower.AppBase.AppManager.Current.Account.User?.IsVip ?? false) return true;
            return ArrangeViewModel.IsDefaultPartition(Config.ArrangeSkin) ? VIPManagHelper.IsDefaultDesktopTidyTrialActive() : Config.AiDesktopArrangePromptAccepted;
        }

        /// <summary>
        /// Shows or hides the file-search helper over the named pipe, off the store platform only.
        /// Showing starts the helper elevated if it is not running, waits for it to connect and
        /// sends a JSON line with IsShow true; hiding sends IsShow false when a writer exists.
        /// </summary>
        public async void SearchViewVisibility(bool isShow)
        {
            if (AppManager.Current.AppInfo?.Platform != PublishPlatform.SuperDesktopStore)
            {
                if (isShow)
                {
                    var name = Path.GetFileNameWithoutExtension(fileSearchPath);
                    // A helper that is not running gets a fresh pipe server; the old server and
                    // writer are dropped first, so nothing writes to a dead pipe.
                    if (!IsProgramRunning(name))
                    {
                        pipeServer?.Dispose();
                        PipeWriter = null;
                        RunProgramSilently(fileSearchPath);
                        pipeServer = new NamedPipeServerStream("FileSearchPipe");
                    }
                    // The helper is running but this instance has no server, so the helper is
                    // killed and restarted to connect to a new one; failures end the call.
                    if (pipeServer == null)
                    {
                        try
                        {
                            CloseProcessByFileName(name);
                            RunProgramSilently(fileSearchPath);
                            pipeServer = new NamedPipeServerStream("FileSearchPipe");
                        }
                        catch (Exception e)
                        {
                            Netpower.Common.NetpowerDev.Logger.Debug(e.Message, Netpower.Common.NetpowerDev.Logger.EventLogTag.Debug);
                            return;
                        }
                    }
                    // Waits without a timeout; the writer is created only after a client connects.
                    if (!pipeServer.IsConnected)
                    {
                        await pipeServer.WaitForConnectionAsync();
                        PipeWriter = new StreamWriter(pipeServer);
                    }

                    var searchParameter = JsonConvert.SerializeObject(new Common.FileSearchParameter { IsShow = true, SearchAutoHide = Config.SearchAutoHide });
                    PipeWriter.WriteLine(searchParameter);
                    PipeWriter.Flush();
                    // Only the show path sets SearchVisible; the hide path leaves it as it was.
                    Config.SearchVisible = true;
                }
                else
                {
                    var searchParameter = JsonConvert.SerializeObject(new Common.FileSearchParameter { IsShow = false, SearchAutoHide = Config.SearchAutoHide });
                    PipeWriter?.WriteLine(searchParameter);
                    PipeWriter?.Flush();
                }
            }
        }

        /// <summary>
        /// Starts the taskbar search helper when there is no server, waits for its connection, then
        /// reads request lines on a pool thread and answers each on the UI thread. VIP users get
        /// SUCCESS; others get a different reply and also see the home view and the VIP page. The
        /// call's own await ends only when the helper disconnects.
        /// </summary>
        public async void OpenSearchBox()
        {
            if (AppManager.Current.AppInfo?.Platform != PublishPlatform.SuperDesktopStore)
            {
                // An existing server is reused; only a null server kills and restarts the helper.
                if (taskbarpipeServer == null)
                {
                    try
                    {
                        CloseProcessByFileName(Path.GetFileNameWithoutExtension(taskbarfileSearchPath));
                        RunProgramSilently(taskbarfileSearchPath);
                        taskbarpipeServer = new NamedPipeServerStream("TaskbarSearch");
                    }
                    catch (Exception e)
                    {
                        Netpower.Common.NetpowerDev.Logger.Debug(e.Message, Netpower.Common.NetpowerDev.Logger.EventLogTag.Debug);
                        return;
                    }
                }
                if (!taskbarpipeServer.IsConnected)
                {
                    await taskbarpipeServer.WaitForConnectionAsync();
                    taskbarPipeWriter = new StreamWriter(taskbarpipeServer);
                }
                await Task.Run(async () =>
                {

                    using StreamReader sr = new StreamReader(taskbarpipeServer);
                    while (true)
                    {
                        try
                        {
                            string message = sr.ReadLine();
                            if (message == null) break;
                            if (!string.IsNullOrEmpty(message))
                            {
                                this.Dispatcher.Invoke(() =>
                                {
                                    try
                                    {
                                        if (Netpower.AppBase.AppManager.Current.Account.User.IsVip)
                                        {
                                            taskbarPipeWriter.WriteLine("SUCCESS");
                                            taskbarPipeWriter?.Flush();
                                        }
                                        else
                                        {
                                            taskbarPipeWriter.WriteLine("Flase");
                                            taskbarPipeWriter?.Flush();
                                            ShowHomeView();
                                            VIPManagHelper.OpenDefaultVIP("TaskbarSearchButtonClick");
                                        }
                                    }
                                    catch (Exception)
                                    {

                                    }
                                });

                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                    // End of stream means the helper disconnected; clearing the field makes the
                    // next call start a new helper and server.
                    taskbarpipeServer = null;
                });
            }
        }

        /// <summary>
        /// The name must be the executable name without extension, as Process.GetProcessesByName
        /// expects.
        /// </summary>
        public bool IsProgramRunning(string programName)
        {
            // 获取所有名称为指定进程名的进程
            Process[] processes = Process.GetProcessesByName(programName);

            return processes.Length > 0;
        }

        /// <summary>
        /// Kills every process with that name. Kill can throw, for example for a process that has
        /// already exited or cannot be accessed, and the callers shown wrap it in try blocks.
        /// </summary>
        public void CloseProcessByFileName(string fileName)
        {
            // 获取所有名称为指定文件名的进程
            Process[] processes = Process.GetProcessesByName(fileName);

            // 关闭找到的进程
            foreach (Process process in processes)
            {
                process.Kill();
            }
        }

        /// <summary>
        /// Starts the program with the runas verb, which needs UseShellExecute and may show an
        /// elevation prompt; a refusal or any other start failure is only logged.
        /// </summary>
        public void RunProgramSilently(string programPath)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = programPath,
                Verb = "runas",
                UseShellExecute = true,
                WorkingDirectory = Path.GetDirectoryName(programPath)
            };

            try
            {
                Process process = Process.Start(startInfo);
            }
            catch (Exception e)
            {
                Netpower.Common.NetpowerDev.Logger.Debug("Exception: " + e.Message, Netpower.Common.NetpowerDev.Logger.EventLogTag.Debug);
            }
        }

        /// <summary>
        /// Writes Config as UTF-16 JSON without nulls, always on the UI thread, marshalling there
        /// synchronously unless the dispatcher has shut down. It skips saving while a skin switch
        /// or an incomplete desktop load is in progress, so a half-built arrange state never
        /// overwrites the saved one.
        /// </summary>
        private void SaveConfig()
        {
            if (!Dispatcher.CheckAccess())
            {
                if (!Dispatcher.HasShutdownFinished) Dispatcher.Invoke(SaveConfig);
                return;
            }
            // During a skin switch the save is skipped entirely, and a later call saves instead.
            if (MainViewModel.Instance.Arrange.IsSwitchingSkin) return;
            // Pending watcher actions are applied first, so the arrange state is current before it
            // is checked and copied.
            DesktopShellViewModel.DrainWatcherActions();
            if (arrangeInfosInitialized &&
                (MainViewModel.Instance.IsArranging ||
                 MainViewModel.Instance.ShellViews.Any(x => x.IsLoadingItems) ||
                 MainViewModel.Instance.DesktopShellViews.Any(x => !x.HasLoadedItems)))
            {
                DesktopShellViewModel.WriteArrangeDebugLog("SaveConfig skipped incomplete desktop load; persisted snapshot retained");
                return;
            }

            try
            {
                if (arrangeInfosInitialized)
                {
                    // Each desktop view pushes its items into the model before the layout is
                    // normalized and copied into Config.
                    foreach (var desktop in MainViewModel.Instance.DesktopShellViews) desktop.UpdateDesktopItems();
                    NormalizeArrangeLayoutState();
                    Config.MainBox = MainViewModel.Instance.MainBox;
                    Config.Groups = MainViewModel.Instance.Groups;
                    // ArrangeMode is the legacy number that LoadUIConfig maps back to a skin: raw
                    // desktop or no groups 0, default partition 4, efficient office 5, minimalism
                    // 2, any other skin 3.
                    if (Config.ArrangeSkin == ArrangeSkin.RawDesktop || !Config.Groups.Any()) Config.ArrangeMode = 0;
                    else if (Config.ArrangeSkin == ArrangeSkin.DefaultPartition) Config.ArrangeMode = 4;
                    else if (Config.ArrangeSkin == ArrangeSkin.EfficientOffice) Config.ArrangeMode = 5;
                    else if (Config.ArrangeSkin == ArrangeSkin.Minimalism) Config.ArrangeMode = 2;
                    else Config.ArrangeMode = 3;
                    // Records, by ID, which group each special item and each rule category
                    // targets.
                    Config.ComputerArrageID = ShellItemViewModel.Computer.ArrangeID;
                    Config.RecycleBinArrageID = ShellItemViewModel.RecycleBin.ArrangeID;
                    Config.FolderArrageID = ArrangeRuleViewModel.Folder.TargetView.ID;
                    Config.ShortcutArrageID = ArrangeRuleViewModel.Shortcut.TargetView.ID;
                    Config.DocumentArrageID = ArrangeRuleViewModel.Document.TargetView.ID;
                    Config.ImageArrageID = ArrangeRuleViewModel.Image.TargetView.ID;
                    Config.VideoArrageID = ArrangeRuleViewModel.Video.TargetView.ID;
                    Config.AudioArrageID = ArrangeRuleViewModel.Audio.TargetView.ID;
                    Config.CompressedArrageID = ArrangeRuleViewModel.Compressed.TargetView.ID;
                    Config.OtherArrageID = ArrangeRuleViewModel.Other.TargetView.ID;
                    Config.ComputerIconVisible = ShellItemViewModel.Computer.Visible;
                    Config.RecycleBinIconVisible = ShellItemViewModel.RecycleBin.Visible;
                }

                // Null values are left out, so those properties keep their defaults when the file
                // is read back.
                string json = JsonConvert.SerializeObject(Config, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                // The folder is created if missing, then the file is overwritten in full.
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
                System.IO.File.WriteAllText(ConfigFilePath, json, System.Text.Encoding.Unicode);
            }
            catch (Exception ex)
            {
                Netpower.Common.NetpowerDev.Logger.Debug($"Save desktop configuration failed: {ex}", Netpower.Common.NetpowerDev.Logger.EventLogTag.DesktopArrange);
            }
        }

        public void publicSaveConfig() => SaveConfig();

        /// <summary>
        /// Normalizes the layout of each desktop view; a failure is logged and saving continues.
        /// </summary>
        private void NormalizeArrangeLayoutState()
        {
            try
            {
                foreach (var desktop in MainViewModel.Instance.DesktopShellViews)
                {
                    desktop.NormalizeLayoutState();
                }
            }
            catch (Exception ex)
            {
                Netpower.Common.NetpowerDev.Logger.Debug("Normalize arrange layout failed: " + ex.Message, Netpower.Common.NetpowerDev.Logger.EventLogTag.Debug);
            }
        }

        /// <summary>
        /// Saves every 30 seconds on the UI thread; SaveConfig itself skips skin switches and
        /// incomplete loads.
        /// </summary>
        private void BeginAutoSaveConfig()
        {
            configTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
            configTimer.Tick += (sender, e) => SaveConfig();
            configTimer.Start();
        }

        /// <summary>
        /// Checks once after one minute, then every 30 minutes; the previous repeating timer is
        /// stopped first.
        /// </summary>
        private void BeginAIProactiveDesktopArrangePromptCheck()
        {
            aiDesktopArrangePromptTimer?.Stop();
            aiDesktopArrangePromptTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMinutes(30) };
            aiDesktopArrangePromptTimer.Tick += (sender, e) => TryShowAIProactiveDesktopArrangePrompt();
            aiDesktopArrangePromptTimer.Start();

            // One-shot timer that stops itself on its first tick.
            var firstCheckTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromMinutes(1)
            };
            firstCheckTimer.Tick += (sender, e) =>
            {
                firstCheckTimer.Stop();
                TryShowAIProactiveDesktopArrangePrompt();
            };
            firstCheckTimer.Start();
        }

        /// <summary>
        /// One timer serves every check: its first tick comes after 5 minutes, and it is
        /// rescheduled after each check.
        /// </summary>
        private void BeginAIProactiveWallpaperWidgetPromptCheck()
        {
            aiWallpaperWidgetPromptTimer?.Stop();
            aiWallpaperWidgetPromptTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromMinutes(AiWallpaperWidgetPromptFirstCheckDelayMinutes)
            };
            aiWallpaperWidgetPromptTimer.Tick += (sender, e) =>
            {
                var isShown = TryShowAIProactiveWallpaperWidgetPrompt();
                ScheduleNextAIProactiveWallpaperWidgetPromptCheck(isShown);
            };
            aiWallpaperWidgetPromptTimer.Start();
        }

        /// <summary>
        /// One-shot, 5 seconds after the views load, scheduled only until the greeting has been
        /// shown once.
        /// </summary>
        private void ScheduleAIAssistantFirstOpenGreeting()
        {
            if (Config.AiAssistantFirstOpenGreetingShown) return;

            var firstOpenGreetingTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(AiAssistantFirstOpenGreetingDelaySeconds)
            };
            firstOpenGreetingTimer.Tick += (sender, e) =>
            {
                firstOpenGreetingTimer.Stop();
                TryShowAIAssistantFirstOpenGreeting();
            };
            firstOpenGreetingTimer.Start();
        }

        /// <summary>
        /// Marks the greeting as shown and saves after the attempt, so it is attempted only once
        /// across runs; errors are reported.
        /// </summary>
        private void TryShowAIAssistantFirstOpenGreeting()
        {
            try
            {
                if (Config.AiAssistantFirstOpenGreetingShown) return;

                ShowAIProactivePrompt(AiProactivePromptType.FirstOpenGreeting);
                Config.AiAssistantFirstOpenGreetingShown = true;
                publicSaveConfig();
                GeneralHelper.ReportButtonClickEvent("AI助手", "首次打开问候自动弹出");
            }
            catch (Exception ex)
            {
                GeneralHelper.ReportException(ex);
            }
        }

        /// <summary>
        /// After a shown prompt the next check is in 3 days; otherwise it retries in 5 minutes. For
        /// example, a VIP user never sees the prompt, so the check repeats every 5 minutes.
        /// </summary>
        private void ScheduleNextAIProactiveWallpaperWidgetPromptCheck(bool isShown)
        {
            if (aiWallpaperWidgetPromptTimer == null) return;
            aiWallpaperWidgetPromptTimer.Stop();
            aiWallpaperWidgetPromptTimer.Interval = isShown
                ? TimeSpan.FromDays(AiWallpaperWidgetPromptCheckIntervalDays)
                : TimeSpan.FromMinutes(AiWallpaperWidgetPromptRetryIntervalMinutes);
            aiWallpaperWidgetPromptTimer.Start();
        }

        public void CheckAIProactiveWallpaperWidgetPromptNow()
        {
            TryShowAIProactiveWallpaperWidgetPrompt(true);
        }

        /// <summary>
        /// For non-VIP users only. Unless forced, it waits 3 days after the last shown prompt, and
        /// after a successful show it records the time and type so the next prompt alternates.
        /// </summary>
        private bool TryShowAIProactiveWallpaperWidgetPrompt(bool ignoreInterval = false)
        {
            try
            {
                if (IsCurrentUserVip()) return false;

                var now = DateTime.Now;
                // DateTime.MinValue means never shown, which always passes. For example, a prompt
                // shown 2 days ago blocks this check, while one shown 3 days ago does not.
                if (!ignoreInterval && Config.AiWallpaperWidgetPromptLastShownTime != DateTime.MinValue
                    && now - Config.AiWallpaperWidgetPromptLastShownTime < TimeSpan.FromDays(AiWallpaperWidgetPromptCheckIntervalDays))
                {
                    return false;
                }

                var type = GetNextWallpaperWidgetPromptType();
                if (!ShowAIProactivePrompt(type)) return false;

                Config.AiWallpaperWidgetPromptLastShownTime = now;
                Config.AiWallpaperWidgetPromptLastShownType = type.ToString();
                publicSaveConfig();
                GeneralHelper.ReportButtonClickEvent("AI助手", type == AiProactivePromptType.Wallpaper ? "壁纸提示自动弹出" : "组件提示自动弹出");
                return true;
            }
            catch (Exception ex)
            {
                GeneralHelper.ReportException(ex);
                return false;
            }
        }

        /// <summary>
        /// Alternates prompt types: Widget follows Wallpaper, and Wallpaper follows anything else,
        /// including no earlier prompt.
        /// </summary>
        private static AiProactivePromptType GetNextWallpaperWidgetPromptType()
        {
            var lastType = Config.AiWallpaperWidgetPromptLastShownType;
            return string.Equals(lastType, AiProactivePromptType.Wallpaper.ToString(), StringComparison.Ordinal)
                ? AiProactivePromptType.Widget
                : AiProactivePromptType.Wallpaper;
        }

        public void CheckAIProactiveDesktopArrangePromptNow()
        {
            TryShowAIProactiveDesktopArrangePrompt(true);
        }

        /// <summary>
        /// Resets the arrange prompt so it can show again, both in later runs and in this session.
        /// </summary>
        public void ClearAIProactiveDesktopArrangePromptRecord()
        {
            Config.AiDesktopArrangePromptLastShownDate = DateTime.MinValue;
            Config.AiDesktopArrangePromptAccepted = false;
            suppressDesktopArrangePromptForSession = false;
            publicSaveConfig();
            ShowToastWindow(LanguageHelper.GetResourceValue("L_Ui_PromptHistoryCleared"));
        }

        /// <summary>
        /// Automatic calls show nothing when the prompt was accepted or already shown this session,
        /// while a manual check shows a toast with the reason and the desktop counts. Non-VIP users
        /// see the dialog once per session, and accepting it switches to the default partition.
        /// </summary>
        private void TryShowAIProactiveDesktopArrangePrompt(bool showResultToast = false)
        {
            try
            {
                if (Config.AiDesktopArrangePromptAccepted || suppressDesktopArrangePromptForSession)
                {
                    if (showResultToast) ShowToastWindow(LanguageHelper.GetResourceValue("L_Ui_PromptAlreadyHandled"));
                    return;
                }

                // Metrics are gathered only for manual checks, whose toast shows them.
                var metrics = showResultToast ? AIProactivePromptTriggerHelper.GetDesktopArrangePromptMetrics() : null;
                if (IsCurrentUserVip())
                {
                    if (showResultToast) ShowToastWindow(string.Format(LanguageHelper.GetResourceValue("L_Ui_VipSkipsArrangePrompt"), FormatDesktopArrangePromptMetrics(metrics)));
                    return;
                }
                // From here on this session does not prompt again, and the repeating timer is
                // stopped.
                suppressDesktopArrangePromptForSession = true;
                aiDesktopArrangePromptTimer?.Stop();

                GeneralHelper.ReportButtonClickEvent("桌面整理提示", "自动弹出");

                var dialog = new MsgBoxDialog
                {
                    OKText = LanguageHelper.GetResourceValue("L_Ui_OrganizeNow"),
                    CancelText = LanguageHelper.GetResourceValue("L_ShowWindow_20")
                };
                var result = dialog.ShowDialog(LanguageHelper.GetResourceValue("TabSettleHeader"), LanguageHelper.GetResourceValue("L_Ui_YourDesktopLooksClutteredOrganizeItNow"));
                // Declining leaves the prompt unaccepted, so a later session may ask again.
                if (!result) return;

                Config.AiDesktopArrangePromptAccepted = true;
                publicSaveConfig();
                GeneralHelper.ReportButtonClickEvent("桌面整理提示", "立即整理");
                MainViewModel.Instance.Arrange.SwitchSkin(ArrangeSkin.DefaultPartition, updateSelection: true);
            }
            catch (Exception ex)
            {
                GeneralHelper.ReportException(ex);
            }
        }

        /// <summary>
        /// Empty text without metrics; otherwise the icon and file counts in the localized format.
        /// </summary>
        private static string FormatDesktopArrangePromptMetrics(DesktopArrangePromptMetrics metrics)
        {
            if (metrics == null) return string.Empty;
            return string.Format(LanguageHelper.GetResourceValue("L_Ui_DesktopItemCounts"), metrics.IconCount, metrics.FileCount);
        }

        /// <summary>
        /// One-shot eye-care prompt 60 seconds after start, never scheduled once it has been shown.
        /// </summary>
        private void BeginAIProactiveEyeCarePromptCheck()
        {
            if (Config.AiEyeCarePromptShown) return;

            aiEyeCarePromptTimer?.Stop();
            aiEyeCarePromptTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(AiEyeCarePromptDelaySeconds)
            };
            aiEyeCarePromptTimer.Tick += AIEyeCarePromptTimer_Tick;
            aiEyeCarePromptTimer.Start();
        }

        /// <summary>
        /// The timer stops on its first tick. The prompt is marked shown only if it was actually
        /// displayed, which requires the assistant to be visible; otherwise it is tried again at
        /// the next start.
        /// </summary>
        private void AIEyeCarePromptTimer_Tick(object sender, EventArgs e)
        {
            aiEyeCarePromptTimer?.Stop();
            if (Config.AiEyeCarePromptShown) return;

            try
            {
                if (!ShowAIProactivePrompt(AiProactivePromptType.EyeCare)) return;

                Config.AiEyeCarePromptShown = true;
                publicSaveConfig();
                GeneralHelper.ReportButtonClickEvent("AI助手", "护眼提示自动弹出");
            }
            catch (Exception ex)
            {
                GeneralHelper.ReportException(ex);
            }
        }

        /// <summary>
        /// False for a missing user and for any exception while reading account state.
        /// </summary>
        public static bool IsCurrentUserVip()
        {
            try
            {
                return Netpower.AppBase.AppManager.Current.Account.User != null
                    && Netpower.AppBase.AppManager.Current.Account.User.IsVip;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Shows network error dialogs on the UI thread. An offline machine gets a generic message;
        /// otherwise the text depends on the error kind, an authentication failure is also
        /// reported, and confirming the dialog opens the contact dialog.
        /// </summary>
        public void ShowNetworkErrorMsg(NetworkError error)
        {
            Dispatcher.Invoke(() =>
            {
                if (!InternetHelper.IsConnected())
                {
                    var dialog = new MsgBoxDialog { ShowCancel = false };
                    dialog.ShowDialog(LanguageHelper.GetResourceValue("L_ShowWindow_2"), LanguageHelper.GetResourceValue("L_ShowWindow_3"));
                    return;
                }

                string txt;
                string detail;
                switch (error)
                {
                    case NetworkError.EvritraAuth:
                        txt = LanguageHelper.GetResourceValue("L_ShowWindow_4");
                        detail = LanguageHelper.GetResourceValue("L_ShowWindow_5");
                        GeneralHelper.ReportException(new Exception($"{LanguageHelper.GetResourceValue("L_ShowWindow_4")}，{LanguageHelper.GetResourceValue("L_ShowWindow_6")}：{DateTime.Now:MM-dd HH:mm:ss}"));
                        break;
                    case NetworkError.AliOssOverTime:
                        txt = LanguageHelper.GetResourceValue("L_ShowWindow_7");
                        detail = LanguageHelper.GetResourceValue("L_ShowWindow_8");
                        break;
                    default:
                        txt = LanguageHelper.GetResourceValue("L_ShowWindow_2");
                        detail = LanguageHelper.GetResourceValue("L_ShowWindow_9");
                        break;
                }

                var dialog = new MsgBoxDialog { OKText = LanguageHelper.GetResourceValue("L_ShowWindow_10") };
                var result = dialog.ShowDialog(txt, detail);
                if (result)
                {
                    HandyControl.Controls.Dialog.Show<ContactView>("Home")
                        .Initialize<ContactViewModel>(a => { })
                        .GetResultAsync<bool>();
                }
            });
        }

        /// <summary>
        /// Invokes TrialUseShowScoreView directly; with no handler attached, this throws
        /// NullReferenceException.
        /// </summary>
        public void TrialUseShowScore()
        {
            TrialUseShowScoreView();
        }

        /// <summary>
        /// Installs handlers for UI-thread, unobserved-task and AppDomain exceptions; the first two
        /// mark the error handled, so the app keeps running.
        /// </summary>
        private void CatchException()
        {
            DispatcherUnhandledException += (sender, e) =>
            {
                Netpower.Common.NetpowerDev.Logger.Debug("捕获UI线程内未处理异常", Netpower.Common.NetpowerDev.Logger.EventLogTag.Debug);
                // Handled = true keeps the dispatcher running after the report.
                SuperDesktop.Helpers.GeneralHelper.ReportException(WrapException(e.Exception, "DispatcherUnhandledException"));
                e.Handled = true;
            };

            TaskScheduler.UnobservedTaskException += (sender, e) =>
            {
                Netpower.Common.NetpowerDev.Logger.Debug("捕获Task线程内未处理异常", Netpower.Common.NetpowerDev.Logger.EventLogTag.Debug);
                SuperDesktop.Helpers.GeneralHelper.ReportException(WrapException(e.Exception, "UnobservedTaskException"));
                // SetObserved stops the unobserved task exception from being escalated.
                e.SetObserved();
            };

            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                Netpower.Common.NetpowerDev.Logger.Debug("捕获非UI线程未处理异常", Netpower.Common.NetpowerDev.Logger.EventLogTag.Debug);
                if (e.IsTerminating)
                {
                    Netpower.Common.NetpowerDev.Logger.Debug("程序发生致命错误，将终止", Netpower.Common.NetpowerDev.Logger.EventLogTag.Debug);
                }

                var exception = e.ExceptionObject as Exception ?? new Exception(e.ExceptionObject?.ToString());
                SuperDesktop.Helpers.GeneralHelper.ReportException(WrapException(exception, "AppDomainUnhandledException", e.IsTerminating));

                // A terminating exception cannot be stopped, so the app schedules its own relaunch
                // with -RestartAfterCollapse before the process ends.
                if (e.IsTerminating) Restart("-RestartAfterCollapse");
            };
        }

        /// <summary>
        /// Wraps the original as the inner exception, putting the source, the terminating flag and
        /// the managed thread ID in the message.
        /// </summary>
        private static Exception WrapException(Exception exception, string source, bool isTerminating = false)
        {
            return new Exception($"ExceptionSource:{source}; IsTerminating:{isTerminating}; ThreadId:{Environment.CurrentManagedThreadId}", exception);
        }
    }
}
