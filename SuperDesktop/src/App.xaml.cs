/*
 * Coordinates the desktop companion for the life of the process. RunApp starts WPF on the first
 * launch and hands later launches' arguments to RunCommand once startupReady completes. OnStartup
 * waits for LoadConfig, then normalizes the shared static Config, opens views, timers and hotkeys;
 * SaveConfig, RequestSaveConfig (a 250 ms debounce) and a 30-second timer persist Config and
 * mirror widget state into ConfigBackup. Wallpaper windows are kept per screen in
 * _vlcWallPaperViews, with a semaphore and a version counter serializing rebuilds and a timer plus
 * a system monitor driving auto-pause. A 30-second preview countdown decides whether paid features
 * are kept or switched off, and display changes proportionally remap icon groups and widgets onto
 * the new screens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Extensions.Configuration;
using Netpower.Models;
using Netpower.Models.App;
using GlobalHotKey;
using Forms = System.Windows.Forms;
using MenuItem = System.Windows.Forms.ToolStripMenuItem;
using Application = System.Windows.Application;
using Language = Languages.Models.LanguageInfo;
using Newtonsoft.Json;
using Netpower.Common;
using Common;
using HandyControl.Tools.Extension;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.ViewModels;
using SuperDesktop.Views;
using SuperDesktop.VipViews;
using Netpower.AppBase;
using System.ComponentModel;
using SuperDesktop.LibVlcRelated;
using SuperDesktop.Services;

namespace SuperDesktop
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public sealed partial class App : Application
    {
        /// <summary>
        /// Shared by every window and helper; LoadConfig replaces this instance, so anything read
        /// before that finishes sees a fresh default ConfigInfo rather than the saved settings.
        /// </summary>
        public static ConfigInfo Config { get; private set; } = new ConfigInfo();
        /// <summary>
        /// 本次启动是否命中随机优惠券实验组；源码中没有分组的来源，故默认不命中。
        /// </summary>
        public static bool RandomCouponExperimentGroup { get; private set; }
        /// <summary>
        /// Roaming AppData folder under SuperDesktop and the product name; the config, wallpaper
        /// data, wallpaper cache and skin library paths below are all built from it.
        /// </summary>
        public static readonly string AppdataDirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SuperDesktop", Forms.Application.ProductName);
        public static readonly string ConfigFilePath = Path.Combine(AppdataDirPath, "config.json");
        public static readonly string WallpaperDataFilePath = Path.Combine(AppdataDirPath, "wallpaper.json");
        public static readonly string WallpaperDirPath = Path.Combine(AppdataDirPath, "Wallpaper");
        public static readonly string ArrangeSkinLibPath = Path.Combine(AppdataDirPath, "ArrangeSkin.dll");
        public static SystemInfo SystemInfo { get; set; } = new SystemInfo();
        /// <summary>
        /// Raised by StartCountDown each second a VIP on the Formal platform uses a paid feature
        /// and has not yet scored the app.
        /// </summary>
        public event Action ShowScoreView;

        public event Action TrialUseShowScoreView;

        public void TrialUseShowScore()
        {
            TrialUseShowScoreView();
        }

        /// <summary>
        /// Set only when the file search helper's pipe connects; HwndHook treats null as "helper
        /// not running yet" and launches it instead of writing a toggle message.
        /// </summary>
        public StreamWriter PipeWriter { get; private set; }
        /// <summary>
        /// Writes config.json as UTF-16 (Encoding.Unicode); SaveConfig queues writes through
        /// SaveAsync and OnExit calls FlushPendingWrites so queued writes reach disk before the
        /// process ends.
        /// </summary>
        private readonly AtomicConfigWriter configWriter = new(ConfigFilePath, Encoding.Unicode);
        /// <summary>
        /// Starts as a completed task so awaiting it is harmless; RunApp replaces it with the
        /// running LoadConfig on the first launch, and OnStartup awaits that before touching
        /// Config.
        /// </summary>
        private Task configurationLoadTask = Task.CompletedTask;
        /// <summary>
        /// Gate for launch commands: OnStartup sets true just before LoadViews, while any failure,
        /// early return or OnExit sets false, so RunCommandAfterStartupAsync waiters are released
        /// either way. RunContinuationsAsynchronously keeps those waiters from running inline
        /// inside TrySetResult.
        /// </summary>
        private readonly TaskCompletionSource<bool> startupReady = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public StreamWriter taskbarPipeWriter { get; private set; }
        public static IConfiguration Configuration { get; private set; }
        /// <summary>
        /// Collects the names of hotkeys whose registration threw; InitHotKey shows one conflict
        /// dialog if the list is not empty after all registrations.
        /// </summary>
        public static List<string> ConflictingHotkeys = new();
        public bool IsMainShowing => mainView != null && mainView.IsVisible;

        /// <summary>
        /// The Count check matters because All over an empty collection is true; without it, having
        /// no wallpaper windows at all would report the live desktop as showing.
        /// </summary>
        public bool IsLiveDesktopShowing => _vlcWallPaperViews.Count > 0 && _vlcWallPaperViews.Values.All(x => x.IsVisible);
        /// <summary>
        /// Falls back to the OS UI culture when Config or its language is not set yet, so the check
        /// is usable before LoadLanguage runs.
        /// </summary>
        public static bool IsChineseUi =>
            string.Equals((Config?.Language?.ShortCode ?? CultureInfo.CurrentUICulture.Name), "zh-CN", StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// The helper executable is looked up next to the app in a FileSearch folder; the process
        /// name used for kill and running checks is this file name without its extension.
        /// </summary>
        public string fileSearchPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FileSearch", FileSearchExecutableName);
        private const string FileSearchExecutableName = "超级桌面-文件搜索.exe";
        private NamedPipeServerStream pipeServer;
        public string taskbarfileSearchPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaskbarSearch", "TaskbarSearch.exe");
        NamedPipeServerStream taskbarpipeServer;
        public static bool GiveupUninstall = false;
        public static bool IsAbroad;
        /// <summary>
        /// Set only at the end of LoadConfig; WaitForConfigurationAsync, SaveConfig,
        /// RequestSaveConfig and OnExit all refuse to proceed without it so a default Config never
        /// overwrites the saved file.
        /// </summary>
        private bool configurationLoadCompleted;
        /// <summary>
        /// Set once ConfigBackup has been consulted; OnExit flushes ConfigBackup writes only when
        /// this is true.
        /// </summary>
        private bool componentConfigurationInitialized;
        /// <summary>
        /// Becomes true once the desktop arrange window or a wallpaper has been shown;
        /// RecreateViews does nothing after an Explorer restart while it is still false.
        /// </summary>
        private bool windowEmbed;
        private bool arrangeInfosInitialized;
        /// <summary>
        /// Set in OnStartup when the default partition skin is due to auto-arrange for a non-VIP
        /// whose trial is not active; CompleteDefaultDesktopTidyTrialCheckAfterLogin consumes it
        /// exactly once.
        /// </summary>
        private bool defaultDesktopTidyTrialCheckPending;
        /// <summary>
        /// Set when the desktop arrange prompt has been shown in this run so the timer does not
        /// show it again; cleared by ClearAIProactiveDesktopArrangePromptRecord.
        /// </summary>
        private bool suppressDesktopArrangePromptForSession;
        private MainView mainView;
        public HomeView homeView;
        private WidgetRootView widgetRootView;
        private AIFloatingWindow aiFloatingWindow;
        private FishWindow fishWindow;
        private HotKey fishDisguiseHotKey;
        private HotKey fishCloseHotKey;
        /// <summary>
        /// Lets FishWindow_Closed tell an app-initiated close (config already handled) from the
        /// user closing the window.
        /// </summary>
        private bool closingFishWindowFromApp;
        private NotifyIcon notifyIcon;
        private DispatcherTimer configTimer;
        private DispatcherTimer requestedConfigSaveTimer;
        /// <summary>
        /// Records that a save was asked for; SaveConfig reschedules a deferred save only while
        /// this is set, so skipped timer saves do not keep re-queuing themselves.
        /// </summary>
        private bool configSaveRequested;
        private bool isExiting;
        private bool isInstall;
        private bool isUninstall;
        /// <summary>
        /// Identifier passed to RegisterHotKey and returned in WM_HOTKEY's wParam; HwndHook matches
        /// on it and OnExit unregisters it.
        /// </summary>
        private const int CtrlSpaceKeyEventId = 9000;
        private HwndSource _source;
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// True when the current countdown was started for arrange only; CancelArrangePreview acts
        /// only in that case.
        /// </summary>
        private bool previewModeStartedByArrange;
        private CancellationTokenSource previewModeCancellationTokenSource;
        private PreviewModeTopTipWindow previewModeTopTipWindow;
        private Task exitApplicationTask;
        /// <summary>
        /// One wallpaper window per monitor keyed by GetWallpaperScreenKey, compared
        /// case-insensitively so device names that differ only in case map to the same window.
        /// </summary>
        private readonly Dictionary<string, VlcWallPaperView> _vlcWallPaperViews = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Last known working area of each monitor keyed by device name;
        /// RemapArrangeLayoutForDisplayChange compares it with the current screens to find where
        /// each view used to be.
        /// </summary>
        private Dictionary<string, Rectangle> lastArrangeScreenWorkingAreas = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds only the views that auto-pause itself paused, so it resumes those and leaves
        /// wallpapers paused by the user or by preview alone.
        /// </summary>
        private readonly HashSet<VlcWallPaperView> dynamicWallpaperAutoPausedViews = new();
        /// <summary>
        /// Allows one ShowLiveDesktopViewAsync body at a time so two rebuilds cannot create
        /// duplicate windows for the same screen.
        /// </summary>
        private readonly SemaphoreSlim liveDesktopViewSemaphore = new(1, 1);

        [DllImport("user32.dll", EntryPoint = "RegisterHotKey")]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", EntryPoint = "UnregisterHotKey")]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// Hooks Explorer restarts so embedded desktop windows, which are lost with the old shell,
        /// are rebuilt by RecreateViews.
        /// </summary>
        public App()
        {
            InitializeComponent();
            InternetHelper.InitNetworkSettings();
            ExplorerHelper.ExplorerRestarted += (sender, e) => RecreateViews();
        }

        /// <summary>
        /// Entry for both the first process and later launches; isFirst decides whether to start
        /// WPF here or to forward args to the running instance's startup flow.
        /// </summary>
        public void RunApp(string[] args, bool isFirst)
        {
            if (args is null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            if (isFirst)
            {
                // Exception handlers and the language list come before LoadConfig so failures
                // during load are reported and LoadConfig can overwrite the language on the loaded
                // Config.
                CatchException();
                LoadLanguage();
                // Not awaited here: the synchronous part of LoadConfig runs now and the rest
                // finishes while WPF starts, and OnStartup awaits this task before using Config.
                configurationLoadTask = LoadConfig();

                #region 安装卸载

                // Only a single argument selects install or uninstall; each path sets its flag so
                // the startup code below skips the normal UI.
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

                #endregion

                if (!isInstall && !isUninstall)
                {
                    // Registered before Run so the first launch's own arguments are handled
                    // through the same wait on startupReady as forwarded launches.
                    Startup += (sender, e) => RunCommandAfterStartupAsync(args, true);
                }

                try
                {
                    // Run blocks until the application shuts down; if it throws, startupReady is
                    // resolved false so any pending command waiter ends instead of hanging.
                    Run();
                }
                catch (Exception e)
                {
                    startupReady.TrySetResult(false);
                    GeneralHelper.ReportException(e);
                }
            }
            else
            {
                // A later launch forwards its arguments from a pool thread, so the command runs on
                // the App's dispatcher; the task waits for startup to finish and is fire-and-forget,
                // with failures only logged inside it.
                Dispatcher.BeginInvoke(new Action(() => _ = RunCommandAfterStartupAsync(args, false)));
            }
        }

        /// <summary>
        /// Startup is async void, so every await is followed by an isExiting or HasShutdownStarted
        /// check: the user can exit while a network or login call is pending, and the rest of
        /// startup must not build windows on a dying dispatcher.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            try
            {
                // A failed or incomplete configuration load ends the app before any window is
                // created, so defaults never get saved over the real file.
                if (!await WaitForConfigurationAsync())
                {
                    Shutdown();
                    return;
                }

                base.OnStartup(e);
                // Forces software rendering for every window in the process.
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;

                if (!isInstall && !isUninstall)
                {
                    // Makes the App-level Window style the default for every Window type,
                    // including subclasses that would otherwise ignore an implicit style keyed on
                    // Window.
                    FrameworkElement.StyleProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata
                    {
                        DefaultValue = FindResource(typeof(Window))
                    });
                    LoadUIConfig();
                    // The screen snapshot is taken before subscribing to display changes so the
                    // first change already has a baseline to remap from.
                    RememberArrangeScreenSnapshot();
                    Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

                    await GeneralHelper.InitGeneral();
                    if (isExiting || Dispatcher.HasShutdownStarted) return;

                    WallpaperHelper.Init();
                    // Started without awaiting so the trial lookup overlaps with login; it is
                    // awaited further down only when its result is actually needed.
                    var defaultDesktopTidyTrialTask = VIPManagHelper.InitializeDefaultDesktopTidyTrialAsync(CancellationToken.None);

                    await GeneralHelper.EnsureStartupLoginAsync();
                    if (isExiting || Dispatcher.HasShutdownStarted) return;

                    // A non-VIP who never accepted the desktop arrange prompt does not get
                    // auto-arrange, whatever the saved setting says.
                    if (!IsCurrentUserVip() && !Config.AiDesktopArrangePromptAccepted) Config.AutoUseArrangeOnStart = false;

                    defaultDesktopTidyTrialCheckPending = false;
                    // Only the default partition skin auto-starting for a non-VIP needs the trial
                    // result; if the trial is not active, the decision is postponed until after
                    // login.
                    if (IsDefaultDesktopTidyEnabledOnStart() && AppManager.Current.Account.User?.IsVip != true)
                    {
                        await defaultDesktopTidyTrialTask;
                        if (isExiting || Dispatcher.HasShutdownStarted) return;
                        defaultDesktopTidyTrialCheckPending = !VIPManagHelper.IsDefaultDesktopTidyTrialActive();
                    }

                    // Arrange data is loaded before startupReady completes so a forwarded command
                    // such as DesktopCleanup finds it ready.
                    if (ShouldLoadDesktopArrangeOnStart()) EnsureArrangeInfosInitialized();
                    // TrySetResult returns false if OnExit or a failure already resolved the gate,
                    // in which case no views are loaded.
                    if (!startupReady.TrySetResult(true)) return;

                    LoadViews();
                    // Runs right after LoadViews returns; because LoadViews queues its work
                    // through Task.Run and Dispatcher.Invoke, this check can run before those
                    // views exist.
                    CompleteDefaultDesktopTidyTrialCheckAfterLogin();

                    await ArrangeSkin.LoadSkinsTest();
                    if (isExiting || Dispatcher.HasShutdownStarted) return;

                    BeginAutoSaveConfig();
                    BeginAIProactiveWallpaperWidgetPromptCheck();
                    BeginAIProactiveEyeCarePromptCheck();
                    SurveyExitHelper.StartSurveySessionTimer();
                    EyeCareService.Instance.Initialize();

                    // Non-Formal platforms pre-cache one dynamic wallpaper; the call is not
                    // awaited.
                    if (AppManager.Current.AppInfo?.Platform != PublishPlatform.Formal)
                        WallpaperHelper.EnsureOneDynamicWallpaperCachedAsync();

                    GeneralHelper.ReportScreenCountEvent(Forms.Screen.AllScreens.Count());

                    if (AppManager.Current.AppInfo?.Platform != PublishPlatform.Formal)
                    {
                        InitHotKey();
                    }
                }

                // Caps the default animation frame rate at 60 for all timelines.
                Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata { DefaultValue = 60 });
            }
            catch (Exception ex)
            {
                NetpowerDev.Logger.Debug($"Application startup failed: {ex}", "Startup");
                Shutdown();
            }
            finally
            {
                // Runs on every exit path; if the gate was already set true this call has no
                // effect, otherwise it releases command waiters with false.
                startupReady.TrySetResult(false);
            }
        }

        /// <summary>
        /// The awaited task finishing is not enough: LoadConfig sets configurationLoadCompleted
        /// only on its last line, so an early exception also yields false here.
        /// </summary>
        private async Task<bool> WaitForConfigurationAsync()
        {
            try
            {
                await configurationLoadTask;
                return configurationLoadCompleted;
            }
            catch (Exception ex)
            {
                NetpowerDev.Logger.Debug($"Initialize configuration failed: {ex}", "Configuration");
                return false;
            }
        }

        /// <summary>
        /// Waits for startupReady; commands run only when startup succeeded and the app is not
        /// exiting, and any exception is logged instead of escaping the fire-and-forget task.
        /// </summary>
        private async Task RunCommandAfterStartupAsync(string[] args, bool isFirst)
        {
            try
            {
                if (args is null)
                {
                    throw new ArgumentNullException(nameof(args));
                }

                if (await startupReady.Task && !isExiting)
                {
                    RunCommand(args, isFirst);
                }
            }
            catch (Exception ex)
            {
                NetpowerDev.Logger.Debug($"Run command after startup failed: {ex}", "Startup");
            }
        }
        /// <summary>
        /// Reads the language list from the Languages assembly's resource dictionary under the
        /// "Language" key; a missing key or wrong type throws, which LoadLanguage catches.
        /// </summary>
        private IList<Language> InitLanguage()
        {
            var languageReource = new ResourceDictionary() { Source = new Uri(@"pack://application:,,,/Languages;component/Languages.xaml", UriKind.RelativeOrAbsolute), };
            return (IList<Language>)languageReource["Language"];
        }
        /// <summary>
        /// Runs twice on the first launch, once from RunApp and once inside LoadConfig after Config
        /// has been replaced, so the loaded configuration ends up with the language list and
        /// selection too.
        /// </summary>
        private void LoadLanguage()
        {
            IList<Language> languages;
            try
            {
                languages = InitLanguage();
            }
            catch (Exception e)
            {
                NetpowerDev.Logger.Error("加载语言列表失败：" + e.Message);
                languages = new List<Language>();
            }
            Config.Languages = languages ?? new List<Language>();
            // Selection order: exact match with the OS UI culture name, then en-US from the list,
            // then a new LanguageInfo with only ShortCode en-US when the list is empty.
            var currentLanguage = CultureInfo.CurrentUICulture.Name;
            var selectedLanguage = Config.Languages.FirstOrDefault(t => t is not null
                && !string.IsNullOrWhiteSpace(t.ShortCode)
                && string.Equals(t.ShortCode, currentLanguage, StringComparison.OrdinalIgnoreCase));
            if (selectedLanguage is null)
            {
                selectedLanguage = Config.Languages.FirstOrDefault(t => t is not null
                    && string.Equals(t.ShortCode, "en-US", StringComparison.OrdinalIgnoreCase));
            }
            Config.Language = selectedLanguage ?? new Language { ShortCode = "en-US" };
            // IsAbroad is true only on the Formal platform with a non-Chinese UI.
            IsAbroad = Config.DataServicesPlatform == Netpower.Models.App.PublishPlatform.Formal && !IsChineseUi;

            // The wallpaper service gets a shortened code from LanguageSplit, while the resource
            // lookup keeps the full culture name.
            WallpaperHelper.Lang = LanguageSplit(Config.Language.ShortCode);
            LanguageHelper.SetLanguage(Config.Language.ShortCode);
        }

        /// <summary>
        /// Keeps "en-US" whole on the Formal platform; otherwise returns the lowercase first part,
        /// e.g. "zh-CN" becomes "zh" and "en-US" on another platform becomes "en".
        /// </summary>
        public string LanguageSplit(string lang)
        {
            if (lang == "en-US" && Config.DataServicesPlatform == Netpower.Models.App.PublishPlatform.Formal)
            {
                return lang;
            }
            else
            {
                return lang.ToLower().Split('-')[0];
            }
        }
        /// <summary>
        /// Handles launch arguments once startup is ready; return skips the trailing logic, while
        /// break falls through to the second-instance handling below the switch.
        /// </summary>
        void RunCommand(string[] args, bool isFirst)
        {
            if (args.Length > 0)
            {
                switch (args[0])
                {
                    // Auto-start launches exit here so the home window stays closed.
                    case "-AutoStart":
                        return;
                    case "-RestartAfterInstall":
                        RestartAfterInstall();
                        break;
                    // Only matches with exactly two arguments and an existing folder; otherwise no
                    // case applies and the launch falls through to the default handling.
                    case "-MapToNewGroup" when args.Length == 2 && Directory.Exists(args[1]):
                        GeneralHelper.ReportButtonClickEvent("系统右键菜单", "新建快捷文件夹");
                        GroupViewModel.CreateNewMapShellView(null, args[1]);
                        return;

                    case "DesktopCleanup":
                        GeneralHelper.ReportButtonClickEvent("系统右键菜单", "桌面整理");

                        // A raw desktop skin is swapped for the default partition before applying,
                        // so the context-menu action always produces grouped areas.
                        if (Config != null)
                        {
                            Config.AutoUseArrangeOnStart = true;
                            if (Config.ArrangeSkin == ArrangeSkin.RawDesktop) Config.ArrangeSkin = ArrangeSkin.DefaultPartition;

                            Config.ArrangeSkin.ApplyCommand.Execute(null);

                        }
                        break;

                    case "SwitchWallpaper":
                        GeneralHelper.ReportButtonClickEvent("系统右键菜单", "切换壁纸");
                        ShowHomeView();
                        // Page index 1 of the home view is the page this command opens; the cast
                        // assumes the home view's DataContext is a HomeViewModel.
                        if (homeView != null) ((HomeViewModel)homeView.DataContext).SelectedPageIndex = 1;
                        return;
                }

                // Only arguments forwarded from a later launch reach UninstallRetention; the first
                // launch's arguments do not.
                if (!isFirst)
                {
                    GeneralHelper.UninstallRetention(args);
                }
            }

            // A plain second launch brings the home window forward unless the user chose to start
            // without it.
            if (!isFirst && !isInstall && !isUninstall && !Config.StartWithoutOpenMain) ShowHomeView();
        }
        /// <summary>
        /// Window-message hook for the Ctrl+Space hotkey: the first press launches the file search
        /// helper, later presses send a message with IsShow null over the pipe so the helper
        /// decides whether to show or hide.
        /// </summary>
        private IntPtr HwndHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case 0x0312: //WM_HOTKEY
                    switch (wParam.ToInt32())
                    {
                        case CtrlSpaceKeyEventId:
                            if (PipeWriter == null)
                            {
                                GeneralHelper.ReportButtonClickEvent("快捷键Ctrl+Space", "文件搜索");
                                SearchViewVisibility(true);

                            }
                            else
                            {
                                var SearchAppParameter = new FileSearchParameter
                                {
                                    IsShow = null,
                                    SearchAutoHide = Config.SearchAutoHide
                                };

                                var serializedParameter = JsonConvert.SerializeObject(SearchAppParameter);
                                PipeWriter?.WriteLine(serializedParameter);
                                PipeWriter?.Flush();
                            }
                            break;
                    }
                    break;
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Restores the saved hotkey list; when none is saved or the saved list is empty, a single
        /// Ctrl+Space file search entry is created and saved first. Each entry is registered
        /// separately so one conflict does not stop the others.
        /// </summary>
        private async void InitHotKey()
        {
            var result = HotKeyHelper.RestoreHotKey();
            if (!string.IsNullOrEmpty(result))
            {
                SystemInfo.HotKeys = JsonConvert.DeserializeObject<ObservableCollection<HotKeyItem>>(result);
                if (SystemInfo.HotKeys != null && SystemInfo.HotKeys.Any())
                {
                    foreach (HotKeyItem keyValuePair in SystemInfo.HotKeys)
                    {
                        try
                        {
                            HotKeyHelper.RegisterHotKey(keyValuePair);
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
                    SystemInfo.HotKeys = new ObservableCollection<HotKeyItem>
                    {
                        new HotKeyItem
                        {
                            HotKeyDescription = $"{ModifierKeys.Control}+{Key.Space}",
                            HotKeyName = "FileSearchHotKey",
                            Key = Key.Space,
                            Modifiers = ModifierKeys.Control
                        }
                    };

                    HotKeyHelper.SaveHotKey(SystemInfo.HotKeys);

                    foreach (HotKeyItem keyValuePair in SystemInfo.HotKeys)
                    {
                        try
                        {
                            HotKeyHelper.RegisterHotKey(keyValuePair);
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
                SystemInfo.HotKeys = new ObservableCollection<HotKeyItem>
                {
                    new HotKeyItem
                    {
                        HotKeyDescription = $"{ModifierKeys.Control}+{Key.Space}",
                        HotKeyName = "FileSearchHotKey",
                        Key = Key.Space,
                        Modifiers = ModifierKeys.Control
                    }
                };

                HotKeyHelper.SaveHotKey(SystemInfo.HotKeys);

                foreach (HotKeyItem keyValuePair in SystemInfo.HotKeys)
                {
                    try
                    {
                        HotKeyHelper.RegisterHotKey(keyValuePair);
                    }
                    catch (Exception)
                    {
                        ConflictingHotkeys.Add(keyValuePair.HotKeyName);

                    }
                }
            }

            if (ConflictingHotkeys.Count > 0)
            {
                var dlg = new MsgBoxDialog { ShowNotPromptAgain = false, ShowCancel = false };
                dlg.ShowDialog(LanguageHelper.GetResourceValue("HotkeyConflict"), LanguageHelper.GetResourceValue("L_Ui_AHotkeyConflictWasDetectedPleaseCheck"));
                if (homeView?.DataContext is HomeViewModel homeViewModel) homeViewModel.SelectedPageIndex = 3;

            }
            // The wallpaper database load is awaited before NewPaperCount is read for the
            // new-wallpaper tip.
            var dataBase = await WallpaperHelper.GetDataBaseAsync();
            if (Config.IsInChina)
            {
                if (WallpaperHelper.NewPaperCount > 0)
                {
                    ViewModelLocator.Instance.WallPaperTipViewModel.NewCount = WallpaperHelper.NewPaperCount;
                    var newWallPaperTipWin = new WallPaperTipWin();
                    newWallPaperTipWin.ShowInTaskbar = false;
                    newWallPaperTipWin.Topmost = true;
                    newWallPaperTipWin.Show();

                }
            }

        }


        /// <summary>
        /// Shutdown order: flags and timers first so no save or rebuild starts mid-exit, then
        /// wallpaper and tray cleanup, then the final save, then helper processes and pipes.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            // Set before anything else so awaits still pending in OnStartup or RequestSaveConfig
            // stop at their next check.
            isExiting = true;
            startupReady.TrySetResult(false);
            // Both save timers stop before the final SaveConfig so a tick cannot race it.
            requestedConfigSaveTimer?.Stop();
            configTimer?.Stop();
            ArrangeWallpaperHelper.InvalidatePendingOperations();
            StopLiveDesktopView(false);
            base.OnExit(e);

            if (notifyIcon != null)
            {
                notifyIcon.Visible = false;
                notifyIcon.Dispose();
            }

            CloseFishWindow(false);

            if (!isInstall && !isUninstall)
            {
                // Saving is skipped when loading never completed, because Config would then hold
                // defaults that would replace the user's file.
                if (configurationLoadCompleted)
                {
                    // An unconfirmed wallpaper or skin preview is rolled back before the save so a
                    // trial state is not persisted as the user's choice.
                    ArrangeWallpaperHelper.RestoreUnconfirmedPreviewConfiguration();
                    SyncWidgetConfigBackup();
                    SaveConfig();
                }

                // SaveAsync only queues writes; the flush makes them reach disk before the process
                // ends.
                configWriter.FlushPendingWrites();
                if (componentConfigurationInitialized) SuperDesktop.Models.ConfigBackup.FlushPendingWrites();
            }
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            dynamicWallpaperSystemStateMonitor?.Dispose();
            dynamicWallpaperSystemStateMonitor = null;
            wallpaperDisplaySettingsRefreshCancellationTokenSource?.Cancel();
            wallpaperDisplaySettingsRefreshCancellationTokenSource?.Dispose();
            wallpaperDisplaySettingsRefreshCancellationTokenSource = null;

            // Mirrors InitHotKey, which only runs off the Formal platform; the handle exists only
            // if a window source was attached.
            if (AppManager.Current.AppInfo?.Platform != Netpower.Models.App.PublishPlatform.Formal)
            {
                if (_source?.Handle is { } handle)
                {
                    UnregisterHotKey(handle, CtrlSpaceKeyEventId);
                }
            }

            // Helper processes are killed by process name so they do not outlive the app.
            try
            {
                if (IsProgramRunning(Path.GetFileNameWithoutExtension(fileSearchPath)))
                {
                    CloseProcessByFileName(Path.GetFileNameWithoutExtension(fileSearchPath));
                }
            }
            catch (Exception ex)
            {
                NetpowerDev.Logger.Debug(ex.Message);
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
                NetpowerDev.Logger.Debug(ex.Message);
            }

            try
            {
                taskbarpipeServer?.Dispose();
                taskbarPipeWriter?.Dispose();
            }
            catch (Exception ex)
            {
                NetpowerDev.Logger.Debug(ex.Message);
            }



            try
            {
                pipeServer?.Dispose();
                PipeWriter?.Dispose();

            }
            catch (Exception ex)
            {
                NetpowerDev.Logger.Debug(ex.Message);
            }


        }

        /// <summary>
        /// Static because it can be reached without an instance; it uses Program.CurrentApp for the
        /// same load and CanSave guard as SaveConfig. It copies the widget visibility flags and
        /// widget models into ConfigBackup so they survive even if the main config is lost.
        /// </summary>
        private static void SyncWidgetConfigBackup()
        {
            var app = Program.CurrentApp;
            if (app is null || !app.configurationLoadCompleted || !app.configWriter.CanSave) return;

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
                NetpowerDev.Logger.Debug($"Sync widget config backup failed: {ex.Message}");
            }
        }



        /// <summary>
        /// Checks for updates now and then every two hours on the UI thread; the timer has no
        /// stored reference and runs until the dispatcher stops.
        /// </summary>
        private void CheckUpdate()
        {
            UpdateChecker.CheckUpadte();
            var timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromHours(2)
            };
            timer.Tick += (_, _) => UpdateChecker.CheckUpadte();
            timer.Start();
        }

        /// <summary>
        /// Builds startup windows on the dispatcher from a worker task. Dispatcher.Invoke with an
        /// async lambda returns at the lambda's first await, so the calling Task.Run ends before
        /// the skin switch completes.
        /// </summary>
        private void LoadViews()
        {
            Task.Run(
                      () =>
                      {
                          Dispatcher.Invoke(async () =>
                          {
                              bool hasView = false;
                              bool shouldLoadDesktopArrange = ShouldLoadDesktopArrangeOnStart();
                              if (shouldLoadDesktopArrange)
                              {
                                  MainWindow = mainView = new MainView();
                              }

                              if (shouldLoadDesktopArrange)
                              {
                                  hasView = true;
                                  // With the default partition skin and no saved groups, the first
                                  // desktop item load is deferred and SwitchSkinTest builds the
                                  // groups; otherwise the saved layout is shown directly.
                                  if (Config.ArrangeSkin == ArrangeSkin.DefaultPartition
                                      && !MainViewModel.Instance.Groups.Any())
                                  {
                                      mainView.DeferInitialDesktopItemsLoad = true;
                                      await MainViewModel.Instance.Arrange.SwitchSkinTest(ArrangeSkin.DefaultPartition);
                                  }
                                  else
                                  {
                                      ShowMainView(deferInitialLoad: false);
                                  }
                              }

                              // The saved wallpaper is reapplied only if it was on at last exit
                              // and a GUID is stored.
                              if (Config.AutoSetWallpaperOnStart && Config.Wallpaper?.GUID != null)
                              {
                                  hasView = true;
                                  Config.Wallpaper.SetAsWallpaper(false, false, true);

                              }
                              // The widget host is opened on every startup; individual widgets
                              // decide their own visibility.
                              ShowWidgetRootView();

                              if (Config.AiAssistantVisible)
                              {
                                  ShowAIFloatingWindow();
                              }

                              if (Config.FishVisible)
                              {
                                  ShowFishWindow();
                                  hasView = true;
                              }

                              ScheduleAIAssistantFirstOpenGreeting();
                              // The home window opens only when no widget is visible and the user
                              // did not choose to start hidden.
                              if (!Config.TodoVisible && !Config.NoteVisible && !Config.ClockVisible && !Config.ScreenshotVisible)
                              {
                                  if (!Config.StartWithoutOpenMain)
                                  {
                                      ShowHomeView();
                                  }
                              }
                              else
                              {
                                  hasView = true;
                              }

                              ShowTrayIcon();

                          });
                      });

        }

        /// <summary>
        /// True while a preview countdown is running; RunPreviewModeCountDownAsync sets it and only
        /// the run that owns the current token source clears it.
        /// </summary>
        private bool OnTrial = false;
        /// <summary>
        /// Set by "use" or by cancel; the countdown loop breaks on it and expiry handling is
        /// skipped.
        /// </summary>
        private bool previewModeUseAccepted;
        /// <summary>
        /// Set by StartFreePreviewMode so AcceptPreviewModeUse can keep features without the VIP
        /// check; cleared once used or when a countdown starts.
        /// </summary>
        private bool previewModeCanUseWithoutVip;
        private VideoRender VideoRender { get; set; } = new();

        /// <summary>
        /// A non-VIP using a paid feature is sent to the VIP page and the countdown keeps running;
        /// otherwise the features in use are kept, marked to start automatically, saved, and the
        /// tip is hidden.
        /// </summary>
        public void AcceptPreviewModeUse()
        {
            // 用户在预览期内点击「我要使用」，仅处理本次正在预览的功能。
            // VIP 优先级更高，点击使用后直接弹出 VIP 页面，不保存本次预览配置。
            SurveyExitHelper.RecordSurveyApplyClick();
            if (!previewModeCanUseWithoutVip
                && IsVipControlledFeatureInUse()
                && !AppManager.Current.Account.User.IsVip)
            {
                VIPManagHelper.OpenDefaultVIP("PreviewModeTopTipUse");
                return;
            }

            // The countdown loop checks this once per second and leaves without running expiry.
            previewModeUseAccepted = true;

            if (IsArrangeInUse())
            {
                Config.AutoUseArrangeOnStart = true;
                MainViewModel.Instance.Arrange.MarkCurrentSkinAsSelected();
            }

            if (IsWallpaperInUse())
            {
                // The wallpaper preview is confirmed and its GUID copied to the backup, which
                // RestoreWidgetConfigFromBackup reads back on the next start.
                ArrangeWallpaperHelper.ConfirmWallpaperPreview();
                Config.AutoSetWallpaperOnStart = true;
                ConfigBackup.Instance.GUID = Config.Wallpaper?.GUID;
            }

            publicSaveConfig();
            HidePreviewModeTip();
            previewModeCanUseWithoutVip = false;
        }

        /// <summary>
        /// Returns true only for a non-VIP when the A/B check passes, after opening the VIP page;
        /// callers treat true as "preview replaced by the VIP page".
        /// </summary>
        public bool TryInterceptPreviewModeVipDirectly(string source = "PreviewModeABTest")
        {
            if (AppManager.Current.Account.User?.IsVip == true) return false;
            if (!Helpers.Manage.ABTestManageHelper.PreviewModeVipTest20260827()) return false;
            VIPManagHelper.OpenDefaultVIP(source);
            return true;
        }

        /// <summary>
        /// Acts only on a countdown started for arrange; cancelling its token lets that run's
        /// finally clear OnTrial and the arrange flag. Returns whether anything was cancelled.
        /// </summary>
        internal bool CancelArrangePreview()
        {
            if (!previewModeStartedByArrange) return false;

            previewModeStartedByArrange = false;
            previewModeCancellationTokenSource?.Cancel();
            HidePreviewModeTip();
            return true;
        }

        /// <summary>
        /// Setting previewModeUseAccepted first makes a still-running loop exit without expiry; the
        /// features are then switched off here directly.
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
        /// Shows the tip in use-only mode with no countdown; AcceptPreviewModeUse may then keep
        /// features without the VIP check.
        /// </summary>
        public void StartFreePreviewMode()
        {
            previewModeUseAccepted = false;
            previewModeCanUseWithoutVip = true;
            ShowPreviewModeUseTip();
        }

        /// <summary>
        /// An arrange-only request does not replace a running countdown that was started for other
        /// features; every other request restarts the countdown.
        /// </summary>
        public async void StartPreviewModeCountDown(bool arrangeOnly = false)
        {
            if (arrangeOnly && OnTrial && !previewModeStartedByArrange
                && previewModeCancellationTokenSource is { IsCancellationRequested: false })
            {
                return;
            }

            previewModeStartedByArrange = arrangeOnly;
            await RunPreviewModeCountDownAsync(true);
        }

        /// <summary>
        /// Countdown length in seconds; the loop shows 30 down to 0, so a full run lasts about 31
        /// seconds.
        /// </summary>
        private const int PreviewModeCountDownSeconds = 30;
        /// <summary>
        /// Intervals for the proactive prompts; minutes, days or seconds as each name states, used
        /// by the Begin and Schedule methods below.
        /// </summary>
        private const int AiDesktopArrangePromptCheckIntervalMinutes = 30;
        private const int AiDesktopArrangePromptFirstCheckDelayMinutes = 1;
        private const int AiWallpaperWidgetPromptCheckIntervalDays = 3;
        private const int AiWallpaperWidgetPromptFirstCheckDelayMinutes = 5;
        private const int AiWallpaperWidgetPromptRetryIntervalMinutes = 5;
        private const int AiAssistantFirstOpenGreetingDelaySeconds = 5;
        private DispatcherTimer aiDesktopArrangePromptTimer;
        private DispatcherTimer aiWallpaperWidgetPromptTimer;
        private const int AiEyeCarePromptDelaySeconds = 60;
        private DispatcherTimer aiEyeCarePromptTimer;
        private DispatcherTimer dynamicWallpaperAutoPauseTimer;
        private bool dynamicWallpaperAutoPauseSubscribed;
        private DynamicWallpaperSystemStateMonitor dynamicWallpaperSystemStateMonitor;
        private string lastDynamicWallpaperAutoPauseDecision;
        private CancellationTokenSource wallpaperDisplaySettingsRefreshCancellationTokenSource;
        /// <summary>
        /// Incremented by every show or stop of the live desktop; an in-flight
        /// ShowLiveDesktopViewAsync compares its captured value with it and gives up once a newer
        /// request arrived.
        /// </summary>
        private int liveDesktopViewVersion;

    

        /// <summary>
        /// Creates the tip window again if the previous one was closed and resets it to the full
        /// countdown.
        /// </summary>
        private void ShowPreviewModeTip()
        {
            if (!WindowHelper.IsWindowExists(previewModeTopTipWindow))
            {
                previewModeTopTipWindow = new PreviewModeTopTipWindow();
            }
            previewModeTopTipWindow.UpdateRemainingSeconds(PreviewModeCountDownSeconds);
            if (!previewModeTopTipWindow.IsVisible)
            {
                previewModeTopTipWindow.Show();
            }
        }

        /// <summary>
        /// Same window reuse as ShowPreviewModeTip, but in the mode with only the use button and no
        /// remaining time.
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
        /// Updates only a tip window that still exists; closed windows are ignored.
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
        /// Arrange counts as in use while a MainView window is visible.
        /// </summary>
        private bool IsArrangeInUse()
        {
            return Application.Current.Windows.Cast<Window>().Any(p => p is MainView { IsVisible: true });
        }

        /// <summary>
        /// One countdown at a time: without restartExisting a running one is left alone, with it
        /// the previous token is cancelled and a new run takes over.
        /// </summary>
        private async Task RunPreviewModeCountDownAsync(bool restartExisting = false)
        {
            if (OnTrial && !restartExisting) return;
            OnTrial = true;
            // 每次开始新的预览前都重置“我要使用”标记，
            // 避免上一轮已经点击过使用的状态影响新一轮倒计时。
            previewModeUseAccepted = false;
            previewModeCanUseWithoutVip = false;

            previewModeCancellationTokenSource?.Cancel();
            previewModeCancellationTokenSource = new CancellationTokenSource();
            // This run keeps its own token source so it can later tell whether it has been
            // superseded by comparing with the field.
            var cancellationTokenSource = previewModeCancellationTokenSource;
            var token = cancellationTokenSource.Token;

            try
            {
                ShowPreviewModeTip();
                GeneralHelper.ReportPageLoadEvent("CountDownView");

                // Each pass shows the remaining seconds and waits one second; cancellation
                // interrupts the delay immediately.
                for (var i = PreviewModeCountDownSeconds; i >= 0; i--)
                {
                    token.ThrowIfCancellationRequested();

                    // “我要使用”会立即跳出倒计时循环，
                    // 后续状态由点击处理逻辑接管，不走过期分支。
                    if (previewModeUseAccepted)
                    {
                        break;
                    }
                    UpdatePreviewModeTip(i);

                    // 每一轮只等待 1 秒，外部取消后当前预览立即中断。
                    await Task.Delay(1000, token);
                }

                // A cancel arriving during the final delay is honoured here, before any expiry
                // handling.
                token.ThrowIfCancellationRequested();

                // Only the run that still owns the field may hide the tip and expire features; a
                // superseded run must not touch the newer preview.
                if (ReferenceEquals(previewModeCancellationTokenSource, cancellationTokenSource))
                {
                    HidePreviewModeTip();

                    // 只有没有点击“我要使用”时才走过期处理。
                    // 点击“我要使用”后仅保持当前配置，不再关闭功能。
                    if (!previewModeUseAccepted)
                    {
                        HandlePreviewModeExpired();
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // 倒计时被取消时会经过这里，状态恢复由 finally 统一负责。
            }
            finally
            {
                // Cancel() 后旧任务可能异步进入 finally；只允许它清理自己的 CTS，
                // 避免重置新一轮预览的状态。
                if (ReferenceEquals(previewModeCancellationTokenSource, cancellationTokenSource))
                {
                    previewModeCancellationTokenSource.Dispose();
                    previewModeCancellationTokenSource = null;
                    OnTrial = false;
                    previewModeStartedByArrange = false;
                }
            }
        }

        /// <summary>
        /// Expiry shows the expire dialog; declining it, or the VIP page failing to open, switches
        /// the preview features off.
        /// </summary>
        private void HandlePreviewModeExpired()
        {
            ExpireView expireView = new();

            if (!expireView.ShowDialog().Value || !VIPManagHelper.OpenDefaultVIP("expireView"))
            {
                CancelPreviewModeFeatureUse();
            }
        }

        /// <summary>
        /// Turns off wallpaper, arrange, search and fish, clears the paid widget flags, mirrors
        /// them into ConfigBackup so a restart does not bring them back, and saves. The clock's
        /// visibility is not changed.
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

            if (Config.SearchVisible) { SearchViewVisibility(false); }
            if (Config.FishVisible)
            {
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
        /// Any one paid area counts: non-default arrange, a wallpaper, or a paid widget.
        /// </summary>
        private bool IsVipControlledFeatureInUse()
        {
            return IsVipControlledArrangeInUse() || IsWallpaperInUse() || IsVipControlledWidgetInUse();
        }

        private bool IsVipControlledArrangeInUse()
        {
            // The default partition skin is excluded, so arranging with it does not trigger the
            // VIP countdown.
            if (IsDefaultPartitionSelected()) return false;
            return IsArrangeInUse();
        }

        private static bool IsDefaultPartitionSelected()
        {
            var skin = Config.ArrangeSkin;
            // With no skin object, the saved numeric mode decides.
            if (skin is null) return Config.ArrangeMode == (int)ArrangeMode.默认皮肤;
            return skin == ArrangeSkin.DefaultPartition
                || string.Equals(skin.Name, ArrangeSkin.DefaultPartition.Name, StringComparison.Ordinal);
        }

        private bool IsWallpaperInUse()
        {
            // Also true while the restore helper still holds an original system wallpaper, meaning
            // a static wallpaper was applied.
            return Application.Current.Windows.Cast<Window>().Any(p => p is VlcWallPaperView { IsVisible: true })
                || WallpaperRestoreHelper.HasOriginalSystemWallpaper;
        }

        /// <summary>
        /// Each display change cancels the refresh queued by the previous one, so a burst of events
        /// ends in a single refresh at background priority.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            if (isInstall || isUninstall) return;

            wallpaperDisplaySettingsRefreshCancellationTokenSource?.Cancel();
            var refreshCancellationTokenSource = new CancellationTokenSource();
            wallpaperDisplaySettingsRefreshCancellationTokenSource = refreshCancellationTokenSource;
            Dispatcher.BeginInvoke(
                new Action(() => RefreshWallpaperAfterDisplaySettingsChanged(refreshCancellationTokenSource)),
                DispatcherPriority.Background);
        }

        /// <summary>
        /// Waits 1.2 s for the display to settle, drops windows for removed monitors, and reapplies
        /// the wallpaper without restarting playback. Play state is read before the rebuild so a
        /// paused wallpaper stays paused; layout is corrected again after one more second.
        /// </summary>
        private async void RefreshWallpaperAfterDisplaySettingsChanged(
            CancellationTokenSource refreshCancellationTokenSource)
        {
            var token = refreshCancellationTokenSource.Token;
            try
            {
                await Task.Delay(1200, token);
                // A newer display event has replaced the field, so this refresh stops quietly.
                if (!ReferenceEquals(wallpaperDisplaySettingsRefreshCancellationTokenSource, refreshCancellationTokenSource)) return;

                var hadWallpaperViews = _vlcWallPaperViews.Count > 0;
                var shouldPlay = _vlcWallPaperViews.Values.Any(x => x.IsPlaying);
                var manualPause = Config.ManualPauseDynamicWallpaper;
                token.ThrowIfCancellationRequested();

                var currentScreenKeys = new HashSet<string>(
                    Forms.Screen.AllScreens
                        .Select(GetWallpaperScreenKey)
                        .Where(key => !string.IsNullOrWhiteSpace(key)),
                    StringComparer.OrdinalIgnoreCase);
                RemoveWallpaperViewsForMissingScreens(currentScreenKeys);

                // With automatic wallpaper off or no wallpaper chosen, only the cleanup of missing
                // screens happens.
                if (Config?.AutoSetWallpaperOnStart != true || Config.Wallpaper?.GUID is null) return;

                // Arguments: no error dialog, do not disable autostart on failure, reuse playing
                // windows, and allow autostart to be set on success.
                await ShowLiveDesktopViewAsync(false, false, false, true);
                if (Config.Wallpaper.Type == WallpaperType.Dynamic
                    && (manualPause || (hadWallpaperViews && !shouldPlay)))
                {
                    _vlcWallPaperViews.Values.ToList().ForEach(x => x.Pause(manualPause));
                }

                // 显示器增加或移除后再延后一次校正布局，
                // 并复用壁纸窗口而不是叠加多个窗口。
                await Task.Delay(1000, token);
                token.ThrowIfCancellationRequested();
                foreach (var view in _vlcWallPaperViews.Values.ToList())
                {
                    if (!WindowHelper.IsWindowExists(view)) continue;
                    view.FitToScreen();
                    view.RefreshVideoLayout();
                }

                if (Config.Wallpaper.Type == WallpaperType.Dynamic
                    && (manualPause || (hadWallpaperViews && !shouldPlay)))
                {
                    _vlcWallPaperViews.Values.ToList().ForEach(x => x.Pause(manualPause));
                }
            }
            catch (OperationCanceledException)
            {
                // A newer display-setting event or application exit supersedes this refresh.
            }
            catch (Exception ex)
            {
                NetpowerDev.Logger.Debug($"Refresh wallpaper after display settings changed failed: {ex.Message}");
                GeneralHelper.ReportException(ex);
            }
            finally
            {
                // Only the owner clears the field, so a newer refresh's token source is not lost;
                // this run's source is disposed either way.
                if (ReferenceEquals(wallpaperDisplaySettingsRefreshCancellationTokenSource, refreshCancellationTokenSource))
                    wallpaperDisplaySettingsRefreshCancellationTokenSource = null;
                refreshCancellationTokenSource.Dispose();
            }
        }

        /// <summary>
        /// Working area of the home window's monitor, reused while the home window is minimized or
        /// its screen lookup fails.
        /// </summary>
        private Rectangle cachedArrangeTargetWorkingArea;
        private bool hasCachedArrangeTargetWorkingArea;
        private Rectangle lastArrangePrimaryWorkingArea;
        private bool hasLastArrangeScreenWorkingAreas;
        private bool arrangeStartupLayoutRestored;
        private bool widgetStartupLayoutRestored;

        /// <summary>
        /// Returns the working area of the monitor showing the home window, the cached one when it
        /// is minimized, or the primary working area when it is hidden or lookup throws.
        /// </summary>
        public Rectangle GetArrangeTargetWorkingArea()
        {
            try
            {
                if (WindowHelper.IsWindowExists(homeView) && homeView.IsVisible)
                {
                    if (homeView.WindowState != WindowState.Minimized && TryCacheArrangeTargetWorkingAreaFromHomeView())
                    {
                        return cachedArrangeTargetWorkingArea;
                    }

                    if (hasCachedArrangeTargetWorkingArea) return cachedArrangeTargetWorkingArea;
                }
            }
            catch (Exception ex)
            {
                NetpowerDev.Logger.Debug($"Get arrange target screen failed: {ex.Message}");
            }

            return Forms.Screen.PrimaryScreen?.WorkingArea ?? SystemInformation.WorkingArea;
        }

        /// <summary>
        /// Caches the home window's monitor working area; returns false when the window is gone or
        /// no screen is found, keeping the old cache.
        /// </summary>
        private bool TryCacheArrangeTargetWorkingAreaFromHomeView()
        {
            if (!WindowHelper.IsWindowExists(homeView)) return false;
            var screen = WindowHelper.GetScreenFromWindow(homeView);
            if (screen is null) return false;
            cachedArrangeTargetWorkingArea = screen.WorkingArea;
            hasCachedArrangeTargetWorkingArea = true;
            return true;
        }

        /// <summary>
        /// Drops the cache and, if the home window is visible and not minimized, captures its
        /// current monitor straight away.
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
        /// Runs once per process. Device scale comes from TransformToDevice.M22, e.g. 1.5 at 144
        /// DPI, and is passed with the saved scale so groups saved under another DPI are moved back
        /// onto the screens.
        /// </summary>
        internal void RestoreArrangeLayoutAtStartup(Window window)
        {
            if (window is null) throw new ArgumentNullException(nameof(window));
            if (arrangeStartupLayoutRestored) return;

            var dpiScale = PresentationSource.FromVisual(window)
                ?.CompositionTarget
                ?.TransformToDevice
                .M22 ?? 1d;
            // Skipped while a skin switch is building new groups; the switch lays them out itself.
            if (!MainViewModel.Instance.Arrange.IsSwitchingSkin)
                RecoverSkinViewsIntoScreens(window, MainViewModel.Instance.Groups, Config.ArrangeDpiScale, dpiScale);

            // Stores the current scale so the next start compares against it, then refreshes the
            // screen snapshot for later remaps.
            Config.ArrangeDpiScale = dpiScale;
            arrangeStartupLayoutRestored = true;
            RememberArrangeScreenSnapshot();
        }

        /// <summary>
        /// Same one-time recovery for widgets, followed by copying the moved widget models into
        /// ConfigBackup.
        /// </summary>
        internal void RestoreWidgetLayoutAtStartup(Window window)
        {
            if (window is null) throw new ArgumentNullException(nameof(window));
            if (widgetStartupLayoutRestored) return;

            var dpiScale = PresentationSource.FromVisual(window)
                ?.CompositionTarget
                ?.TransformToDevice
                .M22 ?? 1d;
            RecoverSkinViewsIntoScreens(window, GetWidgetSkinViewsForDisplayRemap(), Config.WidgetDpiScale, dpiScale);

            Config.WidgetDpiScale = dpiScale;
            SyncWidgetLayoutBackupAfterDisplayRemap();
            widgetStartupLayoutRestored = true;
        }

        /// <summary>
        /// Converts each monitor's working area into DIPs relative to the primary screen, lets
        /// ArrangeLayoutHelper.Restore compute new rectangles, and writes back only the ones that
        /// changed.
        /// </summary>
        private void RecoverSkinViewsIntoScreens(Window window,
            IEnumerable<SkinViewModelBase> skinViews,
            double savedScale = 1d,
            double currentScale = 1d)
        {
            // Nulls and duplicates are removed so each view is moved once and the before and
            // layout arrays line up by index.
            var normalizedViews = skinViews
                .Where(view => view is not null)
                .Distinct()
                .ToArray();
            var physicalScreens = Forms.Screen.AllScreens
                .Select(screen => WindowHelper.DeviceRectToDipRelativeToPrimary(window, screen.WorkingArea))
                .ToArray();
            var before = normalizedViews
                .Select(group => new Rect(group.Left, group.Top, group.Width, group.Height))
                .ToArray();
            var layout = ArrangeLayoutHelper.Restore(before, physicalScreens, savedScale, currentScale, 340d);
            var moved = 0;
            for (var index = 0; index < normalizedViews.Length; index++)
            {
                if (before[index] == layout[index]) continue;
                normalizedViews[index].Left = layout[index].Left;
                normalizedViews[index].Top = layout[index].Top;
                normalizedViews[index].Width = layout[index].Width;
                normalizedViews[index].Height = layout[index].Height;
                // A folded view's height is its collapsed height, so UnfoldHeight is updated only
                // for unfolded views and a folded view keeps its expanded size.
                if (!normalizedViews[index].IsFold) normalizedViews[index].UnfoldHeight = layout[index].Height;
                moved++;
            }

            if (moved > 0) NetpowerDev.Logger.Debug(
                $"Recovered desktop layout: views={moved}, screens={physicalScreens.Length}",
                "DesktopLayout");
        }

        /// <summary>
        /// Arrange needs the target working area recomputed before the layout is remapped.
        /// </summary>
        internal void HandleArrangeDisplaySettingsChanged()
        {
            InvalidateArrangeTargetWorkingAreaCache();
            RemapArrangeLayoutForDisplayChange();
        }

        internal void HandleWidgetDisplaySettingsChanged()
        {
            // Widgets go through the same remap, and the fish window corrects its own bounds if it
            // is open.
            RemapArrangeLayoutForDisplayChange();
            if (WindowHelper.IsWindowExists(fishWindow)) fishWindow.RecoverVisibleBounds();
        }

        /// <summary>
        /// Screens without a device name are left out, matching how
        /// RemapArrangeLayoutForDisplayChange builds its current map.
        /// </summary>
        internal void RememberArrangeScreenSnapshot()
        {
            var screens = Forms.Screen.AllScreens;
            lastArrangeScreenWorkingAreas = screens
                .Where(screen => !string.IsNullOrWhiteSpace(screen.DeviceName))
                .ToDictionary(screen => screen.DeviceName,
                    screen => screen.WorkingArea,
                    StringComparer.OrdinalIgnoreCase);
            lastArrangePrimaryWorkingArea = Forms.Screen.PrimaryScreen?.WorkingArea ?? SystemInformation.WorkingArea;
            hasLastArrangeScreenWorkingAreas = true;
        }

        /// <summary>
        /// Maps each group and widget from its old monitor to the same monitor's new area, then
        /// clamps everything into the screens. The first call and unchanged screens only record a
        /// snapshot, and the finally records one after every attempt.
        /// </summary>
        private void RemapArrangeLayoutForDisplayChange()
        {
            try
            {
                var currentScreens = Forms.Screen.AllScreens
                    .Where(screen => !string.IsNullOrWhiteSpace(screen.DeviceName))
                    .ToDictionary(screen => screen.DeviceName,
                        screen => screen.WorkingArea,
                        StringComparer.OrdinalIgnoreCase);
                var currentPrimaryArea = Forms.Screen.PrimaryScreen?.WorkingArea ?? SystemInformation.WorkingArea;
                if (!hasLastArrangeScreenWorkingAreas)
                {
                    RememberArrangeScreenSnapshot();
                    return;
                }

                if (AreScreenSnapshotsEqual(lastArrangeScreenWorkingAreas, lastArrangePrimaryWorkingArea, currentScreens, currentPrimaryArea))
                {
                    RememberArrangeScreenSnapshot();
                    return;
                }

                // A reference window supplies the DPI for device-to-DIP conversion; without one
                // nothing can be converted, so only the snapshot is taken.
                var mainWindow = GetDisplayRemapReferenceWindow();
                if (!WindowHelper.IsWindowExists(mainWindow))
                {
                    RememberArrangeScreenSnapshot();
                    return;
                }

                foreach (var group in MainViewModel.Instance.Groups)
                {
                    RemapSkinViewForDisplayChange(group, mainWindow,
                        lastArrangeScreenWorkingAreas, lastArrangePrimaryWorkingArea,
                        currentScreens, currentPrimaryArea);
                }
                // After the proportional move, a second pass pulls anything that landed off-screen
                // back into a monitor.
                RecoverSkinViewsIntoScreens(mainWindow, MainViewModel.Instance.Groups);

                // Widgets convert coordinates through their own host window when it exists.
                var widgetWindow = WindowHelper.IsWindowExists(widgetRootView) ? widgetRootView : mainWindow;
                foreach (var widget in GetWidgetSkinViewsForDisplayRemap())
                {
                    RemapSkinViewForDisplayChange(widget, widgetWindow,
                        lastArrangeScreenWorkingAreas, lastArrangePrimaryWorkingArea,
                        currentScreens, currentPrimaryArea);
                }
                RecoverSkinViewsIntoScreens(widgetWindow, GetWidgetSkinViewsForDisplayRemap());
                SyncWidgetLayoutBackupAfterDisplayRemap();
            }
            catch (Exception ex)
            {
                NetpowerDev.Logger.Debug($"Remap desktop layout for display change failed: {ex.Message}");
            }
            finally
            {
                RememberArrangeScreenSnapshot();
            }
        }

        /// <summary>
        /// Copies only non-null widget models into the backup after a remap so their new positions
        /// survive a restart.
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
        /// Preference order for the window whose DPI is used: arrange window, widget host, home
        /// window, MainWindow, then any existing window; null if none exists.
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

        /// <summary>
        /// Lazy iterator: each enumeration re-reads Config, so the two calls in
        /// RemapArrangeLayoutForDisplayChange see the same widgets unless Config changes between
        /// them.
        /// </summary>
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
        /// Equal only when the primary area, the screen count and every named screen's area all
        /// match; a renamed screen counts as a change.
        /// </summary>
        private static bool AreScreenSnapshotsEqual(Dictionary<string, Rectangle> oldScreens,
            Rectangle oldPrimaryArea,
            Dictionary<string, Rectangle> currentScreens,
            Rectangle currentPrimaryArea)
        {
            if (!oldPrimaryArea.Equals(currentPrimaryArea) || oldScreens.Count != currentScreens.Count) return false;

            foreach (var keyValuePair in oldScreens)
            {
                if (!currentScreens.TryGetValue(keyValuePair.Key, out var currentArea) || !keyValuePair.Value.Equals(currentArea))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Chooses the old monitor whose area contains the view's centre, or else the one it
        /// overlaps most. For example, a view centred on the second monitor moves with that
        /// monitor; a view touching none keeps its position, as does one whose monitor is gone.
        /// </summary>
        private static void RemapSkinViewForDisplayChange(SkinViewModelBase viewModel,
            Window window,
            Dictionary<string, Rectangle> oldScreens,
            Rectangle oldPrimaryArea,
            Dictionary<string, Rectangle> currentScreens,
            Rectangle currentPrimaryArea)
        {
            if (viewModel is null) return;
            var viewArea = new Rect(viewModel.Left, viewModel.Top, Math.Max(0, viewModel.Width), Math.Max(0, viewModel.Height));
            var viewCenter = new System.Windows.Point(viewArea.Left + viewArea.Width / 2, viewArea.Top + viewArea.Height / 2);
            string matchedScreenName = null;
            var matchedScreenArea = Rect.Empty;
            var maximumIntersectionArea = 0d;

            foreach (var keyValuePair in oldScreens)
            {
                var oldScreenArea = WindowHelper.DeviceRectToDipRelativeToPrimary(window, keyValuePair.Value, oldPrimaryArea);
                if (oldScreenArea.Contains(viewCenter))
                {
                    matchedScreenName = keyValuePair.Key;
                    matchedScreenArea = oldScreenArea;
                    break;
                }

                var intersectionArea = GetIntersectionArea(viewArea, oldScreenArea);
                // Only strictly larger overlaps replace the current best, so on a tie the monitor
                // listed first wins.
                if (intersectionArea <= maximumIntersectionArea) continue;

                matchedScreenName = keyValuePair.Key;
                matchedScreenArea = oldScreenArea;
                maximumIntersectionArea = intersectionArea;
            }

            if (string.IsNullOrEmpty(matchedScreenName) || !currentScreens.TryGetValue(matchedScreenName, out var currentScreenArea)) return;
            var currentDeviceArea = WindowHelper.DeviceRectToDipRelativeToPrimary(window, currentScreenArea, currentPrimaryArea);
            MoveSkinViewBetweenScreenRects(viewModel, matchedScreenArea, currentDeviceArea);
        }

        /// <summary>
        /// Keeps the view's relative position and size. Example: old screen 0,0 1920x1080 with Left
        /// 960 and Width 480 gives 0.5 and 0.25; on a 1280x720 screen that becomes Left 640 and
        /// Width 320.
        /// </summary>
        private static void MoveSkinViewBetweenScreenRects(SkinViewModelBase viewModel, Rect oldScreenRect, Rect currentScreenRect)
        {
            // A zero-sized screen would divide by zero, so such a move is skipped.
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
        /// Shifts the view inside bounds without resizing it. Example: bounds 0 to 1280 wide, Left
        /// 1200 and Width 320 gives Left = max(0, min(1200, 960)) = 960.
        /// </summary>
        private static void MoveSkinViewIntoRect(SkinViewModelBase viewModel, Rect bounds)
        {
            if (bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0) return;

            var width = Math.Min(viewModel.Width, bounds.Width);
            var height = Math.Min(viewModel.Height, bounds.Height);
            viewModel.Left = Math.Max(bounds.Left, Math.Min(viewModel.Left, bounds.Right - width));
            viewModel.Top = Math.Max(bounds.Top, Math.Min(viewModel.Top, bounds.Bottom - height));
        }

        /// <summary>
        /// Returns 0 when the rectangles only touch or do not meet, otherwise the overlap's width
        /// times height.
        /// </summary>
        private static double GetIntersectionArea(Rect first, Rect second)
        {
            var left = Math.Max(first.Left, second.Left);
            var top = Math.Max(first.Top, second.Top);
            var right = Math.Min(first.Right, second.Right);
            var bottom = Math.Min(first.Bottom, second.Bottom);
            if (right <= left || bottom <= top) return 0;
            return (right - left) * (bottom - top);
        }

        /// <summary>
        /// Runs the main view's desktop bounds refresh inline on its own thread, or queues it at
        /// background priority from other threads; failures are only logged.
        /// </summary>
        private void RefreshMainViewDesktopCoordinateLayout()
        {
            try
            {
                if (!WindowHelper.IsWindowExists(mainView)) return;
                if (mainView.Dispatcher.CheckAccess())
                    mainView.RefreshDesktopRootBoundsAndCoordinateLayout();
                else mainView.Dispatcher.BeginInvoke(
                    new Action(mainView.RefreshDesktopRootBoundsAndCoordinateLayout),
                    DispatcherPriority.Background);
            }
            catch (Exception ex)
            {
                NetpowerDev.Logger.Debug($"Refresh desktop coordinate layout failed: {ex.Message}");
            }
        }

        private static bool IsVipControlledWidgetInUse()
        {
            // The clock is not counted; every other widget flag here counts as paid.
            return Config.TodoVisible || Config.NoteVisible || Config.SearchVisible || Config.ScreenshotVisible || Config.FishVisible || Config.ProtectionVisible;
        }

        /// <summary>
        /// Polls every second on the UI thread. A non-VIP with no VIP window open who uses a paid
        /// feature gets a countdown, which is awaited so polls do not overlap; a VIP on the Formal
        /// platform who has not scored gets ShowScoreView each poll. Any exception ends the loop.
        /// </summary>
        public Task StartCountDown()
        {
            return Task.Run(() =>
            {
                Application.Current.Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        _cancellationTokenSource = new CancellationTokenSource();

                        while (!_cancellationTokenSource.IsCancellationRequested)
                        {
                            _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                            await Task.Delay(1000);

                            if (!AppManager.Current.Account.User.IsVip && !OnTrial)
                            {
                                bool exist = Application.Current.Windows.Cast<Window>().ToList().Exists(t => t is DefaultVipView or MicrosoftVipView or NewMicrosoftVipView or NewVipWindow or StayView);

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
                                if (AppManager.Current.AppInfo.Platform == Netpower.Models.App.PublishPlatform.Formal)
                                {
                                    if (AppManager.Current.Account.User.IsVip)
                                    {
                                        if (IsVipControlledFeatureInUse())
                                        {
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
                }, DispatcherPriority.Background);
            });
        }

        /// <summary>
        /// Rebuilds embedded windows after Explorer restarts, only once something was embedded;
        /// calls from other threads are re-queued on the dispatcher unless it is shutting down.
        /// </summary>
        private void RecreateViews()
        {
            if (!windowEmbed || Config is null) return;
            if (!Dispatcher.CheckAccess())
            {
                if (!Dispatcher.HasShutdownStarted) Dispatcher.BeginInvoke(new Action(RecreateViews));
                return;
            }

            // The arrange window is recreated only when it no longer exists and arrange would load
            // on start.
            if (ShouldLoadDesktopArrangeOnStart() && !WindowHelper.IsWindowExists(mainView))
            {
                EnsureArrangeInfosInitialized();
                MainWindow = mainView = new MainView();
                ShowMainView(deferInitialLoad: false);
            }

            if (Config.AutoSetWallpaperOnStart && !string.IsNullOrEmpty(Config.Wallpaper?.GUID))
                Config.Wallpaper.SetAsWallpaper(false, false, true);
        }

        /// <summary>
        /// Builds the tray icon and its twelve-item menu; three of its items are separators.
        /// Visibility is recomputed each time the menu opens.
        /// </summary>
        void ShowTrayIcon()
        {
            notifyIcon = new NotifyIcon
            {
                Text = Config.ProductName,
                Icon = Icon.ExtractAssociatedIcon(Forms.Application.ExecutablePath),
                ContextMenuStrip = new ContextMenuStrip(),
                Visible = true
            };
            var openSettingsItem = new MenuItem(LanguageHelper.GetResourceValue("OpenSetting"));
            var settingsSeparator = new ToolStripSeparator();
            var oneClickArrangeItem = new MenuItem(LanguageHelper.GetResourceValue("OneClick"));
            var stopArrangeItem = new MenuItem(LanguageHelper.GetResourceValue("StopDesktop"));
            var enableArrangeItem = new MenuItem(LanguageHelper.GetResourceValue("EnableDesktop"));
            var arrangeSeparator = new ToolStripSeparator();
            var playWallpaperItem = new MenuItem(LanguageHelper.GetResourceValue("PlayDynamicWallpaper"));
            var pauseWallpaperItem = new MenuItem(LanguageHelper.GetResourceValue("StopDynamicWallpaper"));
            var disableWallpaperItem = new MenuItem(LanguageHelper.GetResourceValue("DeactivateWallpaper"));
            var enableWallpaperItem = new MenuItem(LanguageHelper.GetResourceValue("EnableWallpaper"));
            var wallpaperSeparator = new ToolStripSeparator();
            var exitItem = new MenuItem(LanguageHelper.GetResourceValue("ExitDesktop"));
            notifyIcon.ContextMenuStrip.Items.AddRange(new ToolStripItem[] { openSettingsItem, settingsSeparator, oneClickArrangeItem, stopArrangeItem, enableArrangeItem, arrangeSeparator, playWallpaperItem, pauseWallpaperItem, disableWallpaperItem, enableWallpaperItem, wallpaperSeparator, exitItem });

            TrackTrayMenuItemClick(openSettingsItem, "open_settings");
            TrackTrayMenuItemClick(oneClickArrangeItem, "one_click_arrange");
            TrackTrayMenuItemClick(stopArrangeItem, "disable_desktop_arrange");
            TrackTrayMenuItemClick(enableArrangeItem, "enable_desktop_arrange");
            TrackTrayMenuItemClick(playWallpaperItem, "play_dynamic_wallpaper");
            TrackTrayMenuItemClick(pauseWallpaperItem, "pause_dynamic_wallpaper");
            TrackTrayMenuItemClick(disableWallpaperItem, "disable_wallpaper");
            TrackTrayMenuItemClick(enableWallpaperItem, "enable_wallpaper");
            TrackTrayMenuItemClick(exitItem, "exit_app");

            // Any mouse click on the icon, left or right, opens the home window.
            notifyIcon.MouseClick += (o, eventArgs) =>
            {
                GeneralHelper.ReportButtonClickEvent("托盘图标", "双击打开设置");
                ShowHomeView();
            };
            notifyIcon.ContextMenuStrip.Opening += (_, _) =>
            {
                // Arrange items are shown only for a non-raw skin, with One-click and Stop while
                // the arrange window is visible and Enable while it is not.
                var isRegular = Config.ArrangeSkin != ArrangeSkin.RawDesktop;
                oneClickArrangeItem.Visible = stopArrangeItem.Visible = isRegular && IsMainShowing;
                enableArrangeItem.Visible = isRegular && !IsMainShowing;
                arrangeSeparator.Visible = isRegular;
                var hasWallpaper = Config.Wallpaper?.GUID != null;
                // Play appears when any dynamic wallpaper window is paused and Pause when any is
                // playing, so both can appear at once.
                playWallpaperItem.Visible = hasWallpaper && IsLiveDesktopShowing && Config.Wallpaper.Type == WallpaperType.Dynamic && _vlcWallPaperViews.Values.Any(x => !x.IsPlaying);
                pauseWallpaperItem.Visible = hasWallpaper && IsLiveDesktopShowing && Config.Wallpaper.Type == WallpaperType.Dynamic && _vlcWallPaperViews.Values.Any(x => x.IsPlaying);
                disableWallpaperItem.Visible = hasWallpaper && IsLiveDesktopShowing;
                enableWallpaperItem.Visible = hasWallpaper && !IsLiveDesktopShowing;
                wallpaperSeparator.Visible = hasWallpaper;
            };
            openSettingsItem.Click += (_, _) => ShowSettingsView();
            oneClickArrangeItem.Click += (_, _) => DesktopShellViewModel.OneKeyArrange(false);
            stopArrangeItem.Click += (_, _) =>
            {
                StopDesktopArrange();
                RequestSaveConfig();
            };
            enableArrangeItem.Click += async (_, _) =>
            {
                // For the default partition skin, the trial state is refreshed before ShowMainView
                // checks it.
                if (ArrangeViewModel.IsDefaultPartition(Config.ArrangeSkin))
                {
                    await VIPManagHelper.InitializeDefaultDesktopTidyTrialAsync(CancellationToken.None);
                }
                ShowMainView();
            };
            playWallpaperItem.Click += (_, _) => _vlcWallPaperViews.Values.ToList().ForEach(x => x.Play());
            pauseWallpaperItem.Click += (_, _) => _vlcWallPaperViews.Values.ToList().ForEach(x => x.Pause(true));
            // Disabling the wallpaper turns off autostart in both Config and ConfigBackup so the
            // next start does not re-apply it.
            disableWallpaperItem.Click += (_, _) =>
            {
                HideLiveDesktopView();
                Config.AutoSetWallpaperOnStart = false;
                ConfigBackup.Instance.WhethErenableWallpaper = Config.AutoSetWallpaperOnStart;
                _vlcWallPaperViews.Clear();
            };
            enableWallpaperItem.Click += (_, _) => ShowLiveDesktopView();
            exitItem.Click += async (_, _) =>
            {
                // Ignored while an exit is already running; the survey helper receives a callback
                // that starts the exit and returns its task.
                if (isExiting || (exitApplicationTask is { IsCompleted: false })) return;
                await SurveyExitHelper.HandleTrayExitAsync(homeView, () => { ExitApplication(); return exitApplicationTask ?? Task.CompletedTask; });
            };
        }

        /// <summary>
        /// Adds a second click handler per item that reports the click with the item text and a
        /// fixed key.
        /// </summary>
        private static void TrackTrayMenuItemClick(MenuItem item, string menuKey)
        {
            item.Click += (_, _) =>
            {
                GeneralHelper.ReportButtonClickEvent("托盘图标", item.Text);
                SDTrackHelper.ReportTrayMenuClick(menuKey, item.Text, "tray_context_menu");
            };
        }

        /// <summary>
        /// Showing with autostart requested is refused for a non-VIP on the default partition skin
        /// without an active trial; the expired-trial message is shown instead.
        /// </summary>
        public void ShowMainView(bool enableAutoUseArrangeOnStart = true, bool deferInitialLoad = false)
        {
            if (enableAutoUseArrangeOnStart && ArrangeViewModel.IsDefaultPartition(Config.ArrangeSkin)
                && AppManager.Current.Account.User?.IsVip != true && !VIPManagHelper.IsDefaultDesktopTidyTrialActive())
            {
                VIPManagHelper.ShowDefaultDesktopTidyTrialExpired();
                return;
            }

            EnsureArrangeInfosInitialized();

            // A new window is built when the field is null or its window has closed; a window
            // created but not yet shown is shown as it is.
            if (mainView is null || !Application.Current.Windows.OfType<MainView>().Contains(mainView))
            {
                MainWindow = mainView = new MainView { DeferInitialDesktopItemsLoad = deferInitialLoad };
            }

            mainView.Show();
            windowEmbed = true;
            GeneralHelper.ReportPageLoadEvent("桌面整理窗口");
            MainViewModel.Instance.ShowIcons();
            // Showing with autostart also marks the arrange prompt as accepted so it is not
            // offered again.
            Config.AutoUseArrangeOnStart = enableAutoUseArrangeOnStart;
            if (enableAutoUseArrangeOnStart) Config.AiDesktopArrangePromptAccepted = true;
            MainViewModel.Instance.Arrange.SyncSkinSelectionWithConfig();

            RefreshMainViewDesktopCoordinateLayout();
        }

        /// <summary>
        /// Hides the arrange window, turns off arrange at startup and clears the selected skin; the
        /// caller saves.
        /// </summary>
        public void StopDesktopArrange()
        {
            HideMainView();
            Config.AutoUseArrangeOnStart = false;
            MainViewModel.Instance.Arrange.ClearSkinSelection();

        }

        public void HideMainView()
        {
            mainView?.Hide();
        }

        /// <summary>
        /// Fire-and-forget wrapper for UI handlers; the result of the async version is discarded.
        /// </summary>
        public async void ShowLiveDesktopView(bool showError = true)
        {
            await ShowLiveDesktopViewAsync(showError);
        }

        /// <summary>
        /// Applies the current wallpaper to every monitor and returns true only if all succeeded.
        /// The version taken before waiting lets a later request or a stop cancel this one at each
        /// checkpoint.
        /// </summary>
        public async Task<bool> ShowLiveDesktopViewAsync(bool showError = true,
            bool disableAutoStartOnError = true, bool restartExistingWallpaper = true,
            bool updateAutoStart = true)
        {
            var showVersion = Interlocked.Increment(ref liveDesktopViewVersion);
            await liveDesktopViewSemaphore.WaitAsync();
            try
            {
                // A newer show or a stop arrived while this call was waiting for the semaphore.
                if (showVersion != Volatile.Read(ref liveDesktopViewVersion)) return false;
                if (Config?.Wallpaper is null) return false;

                try
                {
                    // Fetches the wallpaper file if it is not already local; a failure here never
                    // turns off autostart.
                    await Config.Wallpaper.DownloadAsync(false);
                }
                catch (Exception e)
                {
                    HandleLiveDesktopViewException(e, showError, false);
                    return false;
                }

                if (showVersion != Volatile.Read(ref liveDesktopViewVersion)) return false;
                // Dynamic wallpapers need LibVLC; if it cannot start, the error goes through the
                // normal handler and may disable autostart.
                if (Config.Wallpaper.Type == WallpaperType.Dynamic
                    && !LibVlcHelper.TryInitialize(out var playbackErrorMessage))
                {
                    HandleLiveDesktopViewException(
                        new InvalidOperationException(playbackErrorMessage),
                        showError,
                        disableAutoStartOnError);
                    return false;
                }

                var screens = Forms.Screen.AllScreens.ToList();
                var currentScreenKeys = new HashSet<string>(
                    screens
                        .Select(GetWallpaperScreenKey)
                        .Where(key => !string.IsNullOrWhiteSpace(key)),
                    StringComparer.OrdinalIgnoreCase);
                RemoveWallpaperViewsForMissingScreens(currentScreenKeys);
                // With no monitors reported, the result stays false even though the loop does
                // nothing.
                var allScreensApplied = screens.Count > 0;

                foreach (var screen in screens)
                {
                    try
                    {
                        var screenKey = GetWallpaperScreenKey(screen);
                        if (string.IsNullOrWhiteSpace(screenKey))
                        {
                            allScreensApplied = false;
                            continue;
                        }
                        if (_vlcWallPaperViews.TryGetValue(screenKey, out VlcWallPaperView wallpaperView))
                        {
                            // An entry whose window was closed is replaced with a new window for
                            // the same screen.
                            if (!WindowHelper.IsWindowExists(wallpaperView))
                            {
                                wallpaperView = new VlcWallPaperView() { Screen = screen };
                                _vlcWallPaperViews[screenKey] = wallpaperView;
                            }
                        }
                        else
                        {
                            wallpaperView = new VlcWallPaperView() { Screen = screen };
                            _vlcWallPaperViews.Add(screenKey, wallpaperView);
                        }

                        // The media is reloaded if asked to, if the window is hidden, or if it
                        // shows a different file; otherwise only its layout is refreshed.
                        var shouldRestartWallpaper = restartExistingWallpaper
                            || !wallpaperView.IsVisible
                            || !wallpaperView.IsShowingWallpaperPath(Config.Wallpaper?.LocalPath);
                        // The window is attached to the desktop layer for this screen first; if
                        // that fails, this screen is skipped and counted as not applied.
                        var layerReady = wallpaperView.RefreshScreen(screen, true);
                        if (!layerReady)
                        {
                            NetpowerDev.Logger.Debug("Wallpaper desktop layer initialization failed.", "Wallpaper");
                            allScreensApplied = false;
                            continue;
                        }

                        if (shouldRestartWallpaper)
                        {
                            if (!wallpaperView.ShowWallpaper())
                            {
                                NetpowerDev.Logger.Debug("Wallpaper window failed to apply media.", "Wallpaper");
                                allScreensApplied = false;
                            }
                        }
                        else wallpaperView.RefreshVideoLayout();
                    }
                    catch (Exception e)
                    {
                        // An exception stops the loop, so later monitors are not attempted in this
                        // call.
                        HandleLiveDesktopViewException(e, showError, disableAutoStartOnError);
                        allScreensApplied = false;
                        break;
                    }
                }

                windowEmbed = true;
                // Full success turns autostart on when allowed; partial failure turns it off in
                // both Config and the backup only when the caller permits disabling.
                if (allScreensApplied && updateAutoStart)
                {
                    Config.AutoSetWallpaperOnStart = true;
                }
                else if (!allScreensApplied && disableAutoStartOnError)
                {
                    Config.AutoSetWallpaperOnStart = false;
                    ConfigBackup.Instance.WhethErenableWallpaper = false;
                }
                // Starts or stops auto-pause to match the result, even after a partial failure.
                ApplyDynamicWallpaperAutoPauseSetting();
                return allScreensApplied;
            }
            finally
            {
                liveDesktopViewSemaphore.Release();
            }
        }

        /// <summary>
        /// Stops pending arrange-wallpaper work before closing, so nothing re-applies a wallpaper
        /// afterwards, then records that the wallpaper stopped.
        /// </summary>
        public void HideLiveDesktopView()
        {
            ArrangeWallpaperHelper.InvalidatePendingOperations();
            StopLiveDesktopView(true);
            ArrangeWallpaperHelper.MarkWallpaperStopped();
        }

        /// <summary>
        /// Closes wallpaper windows and turns off autostart without telling the arrange helper, for
        /// callers that restore a wallpaper themselves.
        /// </summary>
        internal void StopLiveDesktopViewForRestore()
        {
            StopLiveDesktopView(true);
        }

        /// <summary>
        /// Starts at most one exit at a time; a finished task may be replaced by a new one.
        /// </summary>
        public void ExitApplication()
        {
            if (exitApplicationTask is null || exitApplicationTask.IsCompleted)
                exitApplicationTask = ExitApplicationAsync();
        }

        /// <summary>
        /// Waits for pending desktop item renames and watcher actions before shutting down so
        /// renames are not lost. If anything throws, the app keeps running and the error is logged.
        /// </summary>
        private async Task ExitApplicationAsync()
        {
            try
            {
                await Task.WhenAll(MainViewModel.Instance.ShellViews
                    .SelectMany(x => x.ShellItems)
                    .Select(x => x.RenameTask));
                DesktopShellViewModel.DrainWatcherActions();
                ArrangeWallpaperHelper.InvalidatePendingOperations();

                StopLiveDesktopView(false);
                Shutdown();
            }
            catch (Exception ex)
            {
                NetpowerDev.Logger.Debug($"Exit after desktop rename failed: {ex}", "DesktopArrange");
            }
        }
        /// <summary>
        /// Bumping the version cancels any ShowLiveDesktopViewAsync in progress, and cancelling the
        /// token stops a pending display refresh before the windows close and the original
        /// wallpapers come back.
        /// </summary>
        private void StopLiveDesktopView(bool disableAutoStart)
        {
            Interlocked.Increment(ref liveDesktopViewVersion);
            wallpaperDisplaySettingsRefreshCancellationTokenSource?.Cancel();
            if (disableAutoStart) Config.AutoSetWallpaperOnStart = false;
            CloseLiveDesktopViews(true);
            WallpaperRestoreHelper.RestoreOriginalWallpapers();
        }

        public void ApplyDynamicWallpaperAutoSleepSetting()
        {
            // 保留旧设置回调入口：自动息屏已被自动暂停替代，
            // 但外部调用方仍可安全触发一次播放器重建。
            ApplyDynamicWallpaperPlaybackSetting();
        }

        /// <summary>
        /// Rebuilds the dynamic wallpaper players; whether they were playing is read before closing
        /// so a paused wallpaper is paused again afterwards.
        /// </summary>
        public async void ApplyDynamicWallpaperPlaybackSetting()
        {
            if (!IsLiveDesktopShowing || Config?.Wallpaper?.Type != WallpaperType.Dynamic) return;

            var shouldPlay = _vlcWallPaperViews.Values.Any(x => x.IsPlaying);
            var manualPause = Config.ManualPauseDynamicWallpaper;
            CloseLiveDesktopViews(false);
            await ShowLiveDesktopViewAsync(false);
            if (!shouldPlay)
            {
                _vlcWallPaperViews.Values.ToList().ForEach(x => x.Pause(manualPause));
            }
        }


        /// <summary>
        /// Auto-pause runs only for a dynamic wallpaper with open windows. The system monitor
        /// always runs then; the 1.5 s window poll and the full-screen event are added only when a
        /// full-screen or maximized option is enabled.
        /// </summary>
        public void ApplyDynamicWallpaperAutoPauseSetting()
        {
            if (Config?.Wallpaper?.Type != WallpaperType.Dynamic || _vlcWallPaperViews.Count == 0)
            {
                StopDynamicWallpaperAutoPauseMonitoring(false);
                return;
            }

            if (dynamicWallpaperSystemStateMonitor is null)
            {
                dynamicWallpaperSystemStateMonitor = new DynamicWallpaperSystemStateMonitor(Dispatcher);
                dynamicWallpaperSystemStateMonitor.StateChanged += DynamicWallpaperSystemStateMonitor_StateChanged;
            }
            dynamicWallpaperSystemStateMonitor.Start();
            NetpowerDev.Logger.Debug(
                $"Apply auto-pause setting: fullScreen={Config.AutoPauseWhenFullScreen}, maximized={Config.AutoPauseWhenMaximized}, manualPause={Config.ManualPauseDynamicWallpaper}, views={_vlcWallPaperViews.Count}, system={dynamicWallpaperSystemStateMonitor.Describe()}",
                "DynamicWallpaper");

            if (Config.AutoPauseWhenFullScreen || Config.AutoPauseWhenMaximized)
            {
                if (dynamicWallpaperAutoPauseTimer is null)
                {
                    dynamicWallpaperAutoPauseTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1500) };
                    dynamicWallpaperAutoPauseTimer.Tick += DynamicWallpaperAutoPauseTimer_Tick;
                }

                // The flag keeps the static event from getting a second handler when this method
                // runs again.
                if (!dynamicWallpaperAutoPauseSubscribed)
                {
                    ExplorerHelper.WindowFullScreenToggled += ExplorerHelper_WindowFullScreenToggled;
                    dynamicWallpaperAutoPauseSubscribed = true;
                }

                dynamicWallpaperAutoPauseTimer.Start();
            }
            else
            {
                StopWindowStateAutoPausePolling();
            }

            // Evaluates at once instead of waiting for the first tick.
            UpdateDynamicWallpaperAutoPause();
        }

        private void DynamicWallpaperAutoPauseTimer_Tick(object sender, EventArgs e)
        {
            UpdateDynamicWallpaperAutoPause();
        }

        private void DynamicWallpaperSystemStateMonitor_StateChanged(object sender, EventArgs e)
        {
            NetpowerDev.Logger.Debug(
                $"Dynamic wallpaper system state changed: {dynamicWallpaperSystemStateMonitor?.Describe()}",
                "DynamicWallpaper");
            UpdateDynamicWallpaperAutoPause();
        }

        private void ExplorerHelper_WindowFullScreenToggled(object sender, bool isFullScreen)
        {
            UpdateDynamicWallpaperAutoPause();
        }

        /// <summary>
        /// Pauses playing windows on monitors covered by a full-screen or maximized window, or all
        /// of them when the system state asks for it, and resumes only those it paused itself. A
        /// manual pause disables the whole mechanism.
        /// </summary>
        private void UpdateDynamicWallpaperAutoPause()
        {
            if (Config?.Wallpaper?.Type != WallpaperType.Dynamic || _vlcWallPaperViews.Count == 0) return;

            var views = _vlcWallPaperViews.Values.ToList();
            // Views that were closed or replaced are dropped so they are never resumed later.
            dynamicWallpaperAutoPausedViews.RemoveWhere(view => !views.Contains(view));

            // 遮挡检测由 1.5 秒定时器整体驱动；手动暂停优先级最高，
            // 此时直接跳过自动暂停判断，避免遮挡状态改变时覆盖手动状态。
            if (Config.ManualPauseDynamicWallpaper)
            {
                dynamicWallpaperAutoPausedViews.Clear();
                LogAutoPauseDecisionIfChanged("manualPause=true (auto-pause skipped)");
                return;
            }

            var systemShouldPause = dynamicWallpaperSystemStateMonitor?.ShouldPause == true;
            // When the system pause applies, the occupied-screen scan is skipped because every
            // screen pauses anyway.
            var occupiedScreens = systemShouldPause
                ? new Dictionary<string, string>()
                : WindowHelper.GetOccupiedScreens(
                    Config.AutoPauseWhenFullScreen,
                    Config.AutoPauseWhenMaximized);
            LogAutoPauseDecisionIfChanged(systemShouldPause
                ? $"pause all screens, reason=system({dynamicWallpaperSystemStateMonitor.Describe()})"
                : occupiedScreens.Count == 0
                    ? "no screen occupied"
                    : $"occupied screens: {string.Join("; ", occupiedScreens.Select(x => $"{x.Key} <- {x.Value}"))}");

            foreach (var view in views)
            {
                var screenName = view.Screen?.DeviceName;
                var shouldAutoPause = systemShouldPause
                    || (screenName != null && occupiedScreens.ContainsKey(screenName));
                if (shouldAutoPause)
                {
                    // 预览模式/其他关系会导致壁纸本来就是暂停状态；
                    // 这种情况下不能把它记为自动暂停，否则移开遮挡后会错误恢复播放。
                    if (!view.IsPlaying)
                    {
                        continue;
                    }

                    view.PauseAutomatically();
                    dynamicWallpaperAutoPausedViews.Add(view);
                    NetpowerDev.Logger.Debug(
                        $"Dynamic wallpaper paused automatically: screen={screenName}, systemPause={systemShouldPause}.",
                        "DynamicWallpaper");
                }
                else if (dynamicWallpaperAutoPausedViews.Remove(view))
                {
                    view.Play();
                    NetpowerDev.Logger.Debug($"Dynamic wallpaper resumed automatically: screen={screenName}.",
                        "DynamicWallpaper");
                }
            }
        }

        /// <summary>
        /// Logs a decision only when its text differs from the last one, so the 1.5 s poll does not
        /// repeat the same line.
        /// </summary>
        private void LogAutoPauseDecisionIfChanged(string decision)
        {
            if (string.Equals(decision, lastDynamicWallpaperAutoPauseDecision, StringComparison.Ordinal)) return;
            lastDynamicWallpaperAutoPauseDecision = decision;
            NetpowerDev.Logger.Debug($"Auto-pause decision: {decision}", "DynamicWallpaper");
        }

        /// <summary>
        /// Stops the poll and unsubscribes from the static event so the closed app is not kept
        /// alive by it.
        /// </summary>
        private void StopWindowStateAutoPausePolling()
        {
            dynamicWallpaperAutoPauseTimer?.Stop();
            if (dynamicWallpaperAutoPauseSubscribed)
            {
                ExplorerHelper.WindowFullScreenToggled -= ExplorerHelper_WindowFullScreenToggled;
                dynamicWallpaperAutoPauseSubscribed = false;
            }
        }

        /// <summary>
        /// Stops both monitors and forgets which views it paused; with resumeAutomatically it first
        /// restarts them, unless the user paused manually.
        /// </summary>
        private void StopDynamicWallpaperAutoPauseMonitoring(bool resumeAutomatically)
        {
            StopWindowStateAutoPausePolling();
            dynamicWallpaperSystemStateMonitor?.Stop();

            // 关闭遮挡暂停或关闭动态壁纸时统一解除自动暂停。
            // 仅在不是用户手动暂停的状态下自动恢复，避免违背“手动暂停”语义。
            if (resumeAutomatically && !(Config?.ManualPauseDynamicWallpaper ?? false))
                dynamicWallpaperAutoPausedViews.ToList().ForEach(x => x.Play());
            dynamicWallpaperAutoPausedViews.Clear();
        }

        /// <summary>
        /// Auto-pause is stopped first without resuming, so no closing player is told to play.
        /// </summary>
        private void CloseLiveDesktopViews(bool refreshDesktop)
        {
            StopDynamicWallpaperAutoPauseMonitoring(false);

            foreach (var keyValuePair in _vlcWallPaperViews.ToList())
            {
                keyValuePair.Value?.CloseWallpaper(refreshDesktop);
            }

            _vlcWallPaperViews.Clear();
        }

        /// <summary>
        /// Uses the device name, or the bounds as text such as "0,0,1920,1080" when the name is
        /// blank; null only for a null screen.
        /// </summary>
        private static string GetWallpaperScreenKey(Forms.Screen screen)
        {
            if (screen is null) return null;
            if (!string.IsNullOrWhiteSpace(screen.DeviceName)) return screen.DeviceName;
            var bounds = screen.Bounds;
            return $"{bounds.Left},{bounds.Top},{bounds.Width},{bounds.Height}";
        }

        /// <summary>
        /// Closes windows of monitors that disappeared and also removes entries whose window is
        /// already gone.
        /// </summary>
        private void RemoveWallpaperViewsForMissingScreens(HashSet<string> currentScreenKeys)
        {
            foreach (var keyValuePair in _vlcWallPaperViews.ToList())
            {
                var windowExists = WindowHelper.IsWindowExists(keyValuePair.Value);
                if (currentScreenKeys.Contains(keyValuePair.Key) && windowExists) continue;
                if (windowExists) keyValuePair.Value.CloseWallpaper(false);
                _vlcWallPaperViews.Remove(keyValuePair.Key);
            }
        }


        /// <summary>
        /// Toasts are anchored to the home window, so nothing appears before it has been created.
        /// </summary>
        public void ShowToastWindow(string message, double showTimer = 3)
        {
            if (homeView != null)
            {
                ToastWindow.ShowToast(message, homeView, showTimer);
            }
        }

        /// <summary>
        /// The 20 ms delay lets the home window finish showing before the settings page (index 3)
        /// is selected.
        /// </summary>
        public async void ShowSettingsView()
        {
            ShowHomeView();
            await Task.Delay(20);
            if (homeView?.DataContext is HomeViewModel vm)
            {
                vm.SelectedPageIndex = 3;
            }
        }

        /// <summary>
        /// The window is created once and reused; its visibility and state handlers are attached
        /// only when it is created.
        /// </summary>
        public async void ShowHomeView()
        {
            if (homeView == null)
            {
                homeView = new HomeView();
                homeView.IsVisibleChanged += (_, _) => UpdateDialogGridVisibility();
                homeView.StateChanged += (_, _) => UpdateDialogGridVisibility();
            }

            homeView.WindowState = WindowState.Normal;
            homeView.Activate();
            homeView.Show();
            // The home window's monitor is cached so arrange targets the screen the user is
            // looking at.
            TryCacheArrangeTargetWorkingAreaFromHomeView();
            RefreshMainViewDesktopCoordinateLayout();
            await Task.Delay(20);
        }

        /// <summary>
        /// The arrange window's dialog area is visible only while the home window is hidden or
        /// minimized.
        /// </summary>
        private void UpdateDialogGridVisibility()
        {
            if (mainView != null)
            {
                var isHomeHidden = !homeView.IsVisible || homeView.WindowState == WindowState.Minimized;
                mainView.dialogGrid.Visibility = isHomeHidden
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The monitor is cached before hiding because a hidden window can no longer be located;
        /// the tray notice appears until the user ticks "do not prompt again".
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
            if (!Config.NotPromptNotifyIconAgain)
            {
                var msg = new MsgBoxDialog { ShowNotPromptAgain = true, ShowCancel = false };
                msg.ShowDialog(LanguageHelper.GetResourceValue("L_ShowWindow_1"), null);
                Config.NotPromptNotifyIconAgain = msg.NotPromptAgain;
            }
        }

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
        /// Recreates the widget host only if the previous one was closed.
        /// </summary>
        public void ShowWidgetRootView()
        {
            if (!WindowHelper.IsWindowExists(widgetRootView))
                widgetRootView = new WidgetRootView();

            widgetRootView.Show();
        }

        public void HideWidgetRootView()
        {
            widgetRootView?.Hide();
        }

        public void ShowAIFloatingWindow(bool activate = false, bool saveConfig = false)
        {
            Config.AiAssistantVisible = true;
            if (saveConfig) publicSaveConfig();
            if (!WindowHelper.IsWindowExists(aiFloatingWindow))
                aiFloatingWindow = new AIFloatingWindow();

            aiFloatingWindow.Show();
            if (activate) aiFloatingWindow.Activate();
        }

        /// <summary>
        /// Returns false only when the assistant is turned off in Config; otherwise it returns true
        /// whether or not a floating window exists.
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
            // Non-VIP users cannot hide the assistant; the call goes to ShowAIFloatingWindow
            // instead.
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
        /// Marks the fish widget visible, registers its hotkeys and reuses an open FishWindow from
        /// anywhere in the app before creating a new one; either way Closed is hooked so a user
        /// close is noticed.
        /// </summary>
        public void ShowFishWindow(bool activate = false)
        {
            Config.FishWidget = Config.FishWidget ?? new FishWidgetConfig();
            Config.FishWidget.Normalize();
            Config.FishVisible = true;
            RegisterFishHotKeys();
            if (!WindowHelper.IsWindowExists(fishWindow))
            {
                fishWindow = Application.Current.Windows.OfType<FishWindow>().FirstOrDefault();
                if (fishWindow != null) fishWindow.Closed += FishWindow_Closed;
            }
            if (!WindowHelper.IsWindowExists(fishWindow))
            {
                fishWindow = new FishWindow();
                fishWindow.Closed += FishWindow_Closed;
            }

            if (fishWindow.WindowState == WindowState.Minimized)
                fishWindow.WindowState = WindowState.Normal;

            fishWindow.Show();
            if (activate) fishWindow.Activate();
        }

        /// <summary>
        /// The field is cleared and the Closed handler removed before closing, and
        /// closingFishWindowFromApp is set in case the handler still runs, so the user-close path
        /// does not save again. updateConfig decides whether visibility is turned off and saved.
        /// </summary>
        public void CloseFishWindow(bool updateConfig = true)
        {
            Config.FishWidget = Config.FishWidget ?? new FishWidgetConfig();
            Config.FishWidget.Normalize();

            if (updateConfig) Config.FishVisible = false;
            UnregisterFishHotKeys();
            var currentFishWindow = fishWindow;
            fishWindow = null;

            if (WindowHelper.IsWindowExists(currentFishWindow))
            {
                closingFishWindowFromApp = true;
                try
                {
                    currentFishWindow.Closed -= FishWindow_Closed;
                    currentFishWindow.Close();
                }
                finally
                {
                    closingFishWindowFromApp = false;
                }
            }

            if (updateConfig)
            {
                publicSaveConfig();
            }
        }

        /// <summary>
        /// Applies new fish settings to the open window and re-registers its hotkeys with the new
        /// keys.
        /// </summary>
        public void RefreshFishWidgetSettings()
        {
            Config.FishWidget = Config.FishWidget ?? new FishWidgetConfig();
            Config.FishWidget.Normalize();
            fishWindow?.ApplyConfigChanges(true);
            RefreshFishHotKeys();
        }

        /// <summary>
        /// Handles only hotkeys whose registration succeeded and only while the fish widget is
        /// visible; returns false so other handlers can process the key.
        /// </summary>
        public bool TryHandleFishHotKey(HotKey hotKey)
        {
            if (hotKey is null || !Config.FishVisible) return false;

            var fishConfig = Config.FishWidget ?? new FishWidgetConfig();
            fishConfig.Normalize();

            if (fishDisguiseHotKey is not null && MatchesFishHotKey(hotKey, fishConfig.BossDisguiseHotKey))
            {
                fishWindow?.ToggleDisguiseMode();
                return true;
            }

            if (fishCloseHotKey is not null && MatchesFishHotKey(hotKey, fishConfig.BossCloseHotKey))
            {
                CloseFishWindow();
                return true;
            }

            return false;
        }

        /// <summary>
        /// A user close turns the widget off, releases its hotkeys and saves; an app close returns
        /// after clearing the field.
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
        /// Only keys not already registered are registered, so repeated calls do not
        /// double-register.
        /// </summary>
        private void RegisterFishHotKeys()
        {
            if (!Config.FishVisible) return;

            Config.FishWidget = Config.FishWidget ?? new FishWidgetConfig();
            Config.FishWidget.Normalize();

            if (fishDisguiseHotKey is null)
                fishDisguiseHotKey = TryRegisterFishHotKey(Config.FishWidget.BossDisguiseHotKey);

            if (fishCloseHotKey is null)
                fishCloseHotKey = TryRegisterFishHotKey(Config.FishWidget.BossCloseHotKey);
        }

        /// <summary>
        /// Returns null for an invalid config or when registration throws, with a toast saying the
        /// fish hotkey is taken.
        /// </summary>
        private HotKey TryRegisterFishHotKey(FishHotKeyConfig hotKeyConfig)
        {
            if (hotKeyConfig is null || !hotKeyConfig.IsValid()) return null;

            try
            {
                return HotKeyHelper.RegisterHotKey(hotKeyConfig.Key, hotKeyConfig.Modifiers);
            }
            catch (Exception ex)
            {
                GeneralHelper.ReportException(ex);
                ShowToastWindow("摸鱼组件热键被占用");
                return null;
            }
        }

        private void UnregisterFishHotKeys()
        {
            UnregisterFishHotKey(ref fishDisguiseHotKey);
            UnregisterFishHotKey(ref fishCloseHotKey);
        }

        /// <summary>
        /// Passed by reference so the field is cleared even when unregistering throws.
        /// </summary>
        private void UnregisterFishHotKey(ref HotKey hotKey)
        {
            if (hotKey is null) return;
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

        private static bool MatchesFishHotKey(HotKey hotKey, FishHotKeyConfig config)
        {
            return config is not null && hotKey.Key == config.Key && hotKey.Modifiers == config.Modifiers;
        }

        /// <summary>
        /// Starts the taskbar search helper, waits for it on the "TaskbarSearch" pipe, then reads
        /// its messages forever on a worker thread. Each non-empty line gets a reply on the UI
        /// thread telling whether the user is VIP; non-VIP users are also shown the home window and
        /// the VIP page.
        /// </summary>
        public async void OpenSearchBox()
        {
            if (AppManager.Current.AppInfo?.Platform == PublishPlatform.Formal) return;

            if (taskbarpipeServer == null)
            {
                try
                {
                    // Any old helper instance is killed first so the new process connects to this
                    // pipe server.
                    CloseProcessByFileName(Path.GetFileNameWithoutExtension(taskbarfileSearchPath));
                    RunProgramSilently(taskbarfileSearchPath);
                    taskbarpipeServer = new NamedPipeServerStream("TaskbarSearch");
                }
                catch (Exception ex)
                {
                    NetpowerDev.Logger.Debug(ex.Message);
                }
            }

            if (taskbarpipeServer == null) return;

            if (!taskbarpipeServer.IsConnected)
            {
                await taskbarpipeServer.WaitForConnectionAsync();
                taskbarPipeWriter = new StreamWriter(taskbarpipeServer);
            }

            await Task.Run(() =>
            {
                using (var reader = new StreamReader(taskbarpipeServer))
                {
                    while (true)
                    {
                        try
                        {
                            var message = reader.ReadLine();
                            if (message == null) break;
                            if (!string.IsNullOrEmpty(message))
                            {
                                Dispatcher.Invoke(() =>
                                {
                                    try
                                    {
                                        if (AppManager.Current.Account.User.IsVip)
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
                taskbarpipeServer = null;
            });
        }

        /// <summary>
        /// Shows or hides the file search helper through the "FileSearchPipe" pipe. Showing starts
        /// the helper if it is not running, waits for it to connect, sends IsShow true and records
        /// the search as visible; hiding sends IsShow false if a writer exists.
        /// </summary>
        public async void SearchViewVisibility(bool isShow)
        {
            if (AppManager.Current.AppInfo?.Platform == PublishPlatform.Formal) return;

            if (isShow)
            {
                var processName = Path.GetFileNameWithoutExtension(fileSearchPath);
                // When the helper is not running, it is started and a new pipe server is created
                // for it to connect to.
                if (!IsProgramRunning(processName))
                {
                    RunProgramSilently(fileSearchPath);
                    pipeServer?.Dispose();
                    PipeWriter = null;
                    pipeServer = new NamedPipeServerStream("FileSearchPipe");
                }

                if (pipeServer == null)
                {
                    try
                    {
                        CloseProcessByFileName(processName);
                        RunProgramSilently(fileSearchPath);
                        pipeServer = new NamedPipeServerStream("FileSearchPipe");
                    }
                    catch (Exception ex)
                    {
                        NetpowerDev.Logger.Debug(ex.Message);
                    }
                }

                if (pipeServer == null) return;

                if (!pipeServer.IsConnected)
                {
                    await pipeServer.WaitForConnectionAsync();
                    PipeWriter = new StreamWriter(pipeServer);
                }

                var showParameter = JsonConvert.SerializeObject(new FileSearchParameter
                {
                    IsShow = true,
                    SearchAutoHide = Config.SearchAutoHide
                });
                PipeWriter.WriteLine(showParameter);
                PipeWriter.Flush();
                Config.SearchVisible = true;
            }
            else
            {
                var hideParameter = JsonConvert.SerializeObject(new FileSearchParameter
                {
                    IsShow = false,
                    SearchAutoHide = Config.SearchAutoHide
                });
                PipeWriter?.WriteLine(hideParameter);
                PipeWriter?.Flush();
            }
        }

        /// <summary>
        /// Install run: stops the installer, copies the architecture's shell extension files,
        /// registers the context menu for this Windows version, then ends the process.
        /// </summary>
        void Install()
        {
            isInstall = true;

            KillInstaller();

            CopyShellExtensionFilesForBitness();

            if (!IsWindows11())
            {
                ShellContextMenu.RegisterSystemContextMenu();
                ShellContextMenu.UninstallRemainingOldVersion();
            }
            else
            {
                RegisterWin11RightKey();
            }

            Environment.Exit(0);
        }

        /// <summary>
        /// Logs the failure and, unless told not to, turns wallpaper autostart off in both Config
        /// and the backup; showError is not used by the shown body.
        /// </summary>
        private void HandleLiveDesktopViewException(Exception ex, bool showError, bool disableAutoStart = true)
        {
            NetpowerDev.Logger.Debug($"Wallpaper application failed: {ex}", "Wallpaper");
            if (disableAutoStart)
            {
                Config.AutoSetWallpaperOnStart = false;
                ConfigBackup.Instance.WhethErenableWallpaper = false;
            }
        }

        public static bool IsWindows11()
        {
            // Windows 11 is identified by build number: version 10.0.22000 and later counts as
            // Windows 11.
            var win11MinVersion = new Version(10, 0, 22000);

            Version currentVersion = Environment.OSVersion.Version;

            return currentVersion.CompareTo(win11MinVersion) >= 0;
        }

        /// <summary>
        /// Async void, so RunApp continues while auto-start is removed; the context-menu entries
        /// and, on Windows 11, the shell DLL are removed before the process exits.
        /// </summary>
        private async void Uninstall()
        {
            isUninstall = true;
            await AutoStartHelper.SetAutoStartAsync(false);
            ShellContextMenu.UnregisterSystemContextMenu();
            ShellContextMenu.UninstallRemainingOldVersion();
            if (IsWindows11())
            {
                UnRegisterDll();
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// For installer-based platforms, kills installer processes named after this version and
        /// platform, retrying 15 times two seconds apart (about 30 seconds). Async void, so callers
        /// do not wait for it.
        /// </summary>
        private async void KillInstaller()
        {
            switch (Config.DataServicesPlatform)
            {
                //全版本安装器
                case PublishPlatform.Store:
                case PublishPlatform.Global:
                case PublishPlatform.UnionPaySdk:
                    for (int i = 0; i < 15; i++)
                    {
                        string fileName = $"SuperDesktop_v{Forms.Application.ProductVersion}_{Config.DataServicesPlatform}";
                        foreach (var process in Process.GetProcessesByName(fileName))
                        {
                            try
                            {
                                SuperDesktop.Interop.User32.CloseWindow(process.MainWindowHandle);
                                process.Kill();
                            }
                            catch
                            {
                                // ignored
                            }
                        }

                        await Task.Delay(2000);
                    }

                    break;
            }
        }

        /// <summary>
        /// A hidden cmd waits one second, then starts this executable with the argument, while the
        /// current process exits immediately.
        /// </summary>
        void Restart(string argument)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo()
            {
                FileName = "cmd.exe",
                Arguments = $"/c timeout /t 1 && \"{Forms.Application.ExecutablePath}\" \"{argument}\"",
                WindowStyle = ProcessWindowStyle.Hidden
            };
            ExplorerHelper.Execute(startInfo);
            Environment.Exit(0);
        }

        /// <summary>
        /// A pointer size of 8 means a 64-bit process, which gets the x64 shell extension files;
        /// otherwise the x86 ones.
        /// </summary>
        void CopyShellExtensionFilesForBitness()
        {
            if (IntPtr.Size == 8)
            {
                var sourceFolder = Path.Combine(Environment.CurrentDirectory, "NppShell", "x64");
                CopyFolder(sourceFolder, Environment.CurrentDirectory);
            }
            else
            {
                var sourceFolder = Path.Combine(Environment.CurrentDirectory, "NppShell", "x86");
                CopyFolder(sourceFolder, Environment.CurrentDirectory);
            }
        }

        /// <summary>
        /// Recursively copies the folder, overwriting existing files; subfolder paths are built by
        /// replacing the source prefix with the destination.
        /// </summary>
        public static void CopyFolder(string sourceFolder, string destinationFolder)
        {
            if (!Directory.Exists(destinationFolder))
            {
                Directory.CreateDirectory(destinationFolder);
            }


            foreach (string file in Directory.GetFiles(sourceFolder))
            {
                string fileName = Path.GetFileName(file);
                string destinationFile = Path.Combine(destinationFolder, fileName);

                File.Copy(file, destinationFile, true);
            }


            foreach (string subFolder in Directory.GetDirectories(sourceFolder))
            {
                string subFolderName = subFolder.Replace(sourceFolder, destinationFolder);
                CopyFolder(subFolder, subFolderName);
            }
        }

        /// <summary>
        /// Registers the shell extension DLL for this process's bitness with regsvr32 silently and
        /// waits for it; the finally block ends the process whatever the outcome.
        /// </summary>
        public static void RegisterWin11RightKey()
        {
            try
            {
                var currentDirectory = Environment.CurrentDirectory;
                string dllPath = string.Empty;
                if (IntPtr.Size == 8)
                {
                    dllPath = Path.Combine(currentDirectory, "NppShell.x64.dll");
                }
                else
                {
                    dllPath = Path.Combine(currentDirectory, "NppShell.x86.dll");
                }


                string regSvr32Path;
                if (Environment.Is64BitOperatingSystem)
                {
                    regSvr32Path = Environment.ExpandEnvironmentVariables(@"%windir%\System32\regsvr32.exe");
                }
                else
                {
                    regSvr32Path = Environment.ExpandEnvironmentVariables(@"%windir%\SysWOW64\regsvr32.exe");
                }


                Process proc = new Process();
                proc.StartInfo.FileName = regSvr32Path;
                proc.StartInfo.Arguments = $"/s \"{dllPath}\"";
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.CreateNoWindow = true;
                proc.Start();
                proc.WaitForExit();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Silent regsvr32 unregistration (/u) of the shell DLL, only if the file exists; the exit
        /// code is written to the console.
        /// </summary>
        private static void UnRegisterDll()
        {
            string currentDirectory = Environment.CurrentDirectory;
            string dllPath = string.Empty;
            if (IntPtr.Size == 8)
            {
                dllPath = Path.Combine(currentDirectory, "NppShell.x64.dll");
            }
            else
            {
                dllPath = Path.Combine(currentDirectory, "NppShell.x86.dll");
            }

            if (File.Exists(dllPath))
            {

                string regSvr32Path;
                if (Environment.Is64BitOperatingSystem)
                {
                    regSvr32Path = Environment.ExpandEnvironmentVariables(@"%windir%\System32\regsvr32.exe");
                }
                else
                {
                    regSvr32Path = Environment.ExpandEnvironmentVariables(@"%windir%\SysWOW64\regsvr32.exe");
                }


                Process proc = new Process();
                proc.StartInfo.FileName = regSvr32Path;
                proc.StartInfo.Arguments = $"/s /u \"{dllPath}\"";
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.CreateNoWindow = true;
                proc.Start();
                proc.WaitForExit();
                int exitCode = proc.ExitCode;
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

        /// <summary>
        /// Stops any remaining installer and re-enables auto-start after an install restart; the
        /// kill loop runs in the background.
        /// </summary>
        private async void RestartAfterInstall()
        {
            KillInstaller();

            await AutoStartHelper.SetAutoStartAsync(true);
        }

        /// <summary>
        /// Loads appsettings.json from the entry assembly's folder (build errors are only logged),
        /// then config.json through configWriter. It layers backup settings, platform checks,
        /// language, dates and defaults on top and sets configurationLoadCompleted last.
        /// </summary>
        private async Task LoadConfig()
        {
            string localPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            var builder = new ConfigurationBuilder()
          .SetBasePath(localPath)
          .AddJsonFile("appsettings.json", optional: false, reloadOnChange: false);

            try
            {
                Configuration = builder.Build();
            }
            catch (Exception ex)
            {
                NetpowerDev.Logger.Debug(ex.Message);
            }

            var loadedConfig = configWriter.Load(ConfigInfo.DeserializeConfiguration, out var isNewConfiguration);
            Config = loadedConfig ?? new ConfigInfo();
            Config.IsNewUser = isNewConfiguration;
            Config.IsUwp = PackageHelper.IsRunningAsUwp();
            if (loadedConfig != null)
            {
                var hasUsableBackup = ConfigBackup.HasUsableConfiguration;
                componentConfigurationInitialized = true;
                // Backup settings are applied to the loaded configuration only when a usable
                // backup exists.
                if (hasUsableBackup) loadedConfig.ApplyDeserializedBackupSettings(ConfigBackup.Instance);
            }

            var channel = Config.IsUwp ? PublishPlatform.Formal : GeneralHelper.Platform;

            // A configuration saved for a different publish channel is discarded and replaced with
            // defaults.
            if (Config.DataServicesPlatform != channel)
                Config = new ConfigInfo();

            Config.IsNewUser = isNewConfiguration;
            Config.IsUwp = PackageHelper.IsRunningAsUwp();
            Config.ABGroups = Config.ABGroups ?? new Dictionary<string, string>();
            Config.FirstStartTimes = Config.FirstStartTimes ?? new Dictionary<PublishPlatform, DateTime>();

            var di = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);

            // The install folder's last write time is recorded as the last update time.
            Config.LastUpdateTime = di.LastWriteTime;

            // A UWP package always reports the Formal channel.
            if (Config.IsUwp) channel = PublishPlatform.Formal;


            Config.DataServicesPlatform = channel;

            LoadLanguage();

            // The first start time is kept per channel; a new channel uses the install folder's
            // creation time.
            if (!Config.FirstStartTimes.TryGetValue(channel, out DateTime firstStartTime))
            {
                firstStartTime = di.CreationTime;
                Config.FirstStartTimes.Add(channel, firstStartTime);
            }

            Config.FirstStartTime = firstStartTime;

            Config.OsType = GetWindowsType();

            Config.IsInChina = "CN".Equals(RegionInfo.CurrentRegion.TwoLetterISORegionName);

            Config.ProductName = LanguageHelper.GetResourceValue("Title");
            // Backup values are applied before the preview rollback and first-use defaults, so
            // these later steps have the final say.
            RestoreWidgetConfigFromBackup();
            ArrangeWallpaperHelper.RestoreUnconfirmedPreviewConfiguration();
            InitializeFirstUseSettings(isNewConfiguration);

            if (Config.Schedule == null)
            {
                Config.Schedule = new PopupSchedule();
            }

            Config.EyeCare = Config.EyeCare ?? new EyeCareConfig();
            Config.EyeCare.Normalize();

            try
            {
                Config.IsStartup = await AutoStartHelper.IsAutoStartAsync();
            }
            catch (Exception ex)
            {
                NetpowerDev.Logger.Debug($"Read startup setting failed: {ex}", "Configuration");
            }

            // Set only after every step above succeeded; an exception leaves it false and
            // OnStartup shuts down.
            configurationLoadCompleted = true;
        }

        /// <summary>
        /// A brand-new configuration starts with arrange and wallpaper off until the user enables
        /// them.
        /// </summary>
        private static void InitializeFirstUseSettings(bool isNewConfiguration)
        {
            if (!isNewConfiguration) return;

            Config.AutoUseArrangeOnStart = false;
            Config.AutoSetWallpaperOnStart = false;
        }

        /// <summary>
        /// Overwrites widget visibility, widget models and the wallpaper autostart flag from
        /// ConfigBackup; search visibility is forced off in both. With no usable backup only search
        /// is changed.
        /// </summary>
        private void RestoreWidgetConfigFromBackup()
        {
            var hasUsableBackup = ConfigBackup.HasUsableConfiguration;
            componentConfigurationInitialized = true;
            Config.SearchVisible = false;
            if (!hasUsableBackup)
            {
                NetpowerDev.Logger.Debug("Component configuration and backup unavailable; main configuration retained.",
                    "Configuration");
                return;
            }

            Config.AutoSetWallpaperOnStart = ConfigBackup.Instance.WhethErenableWallpaper;
            Config.TodoVisible = ConfigBackup.Instance.TodoVisibleBackup;
            Config.NoteVisible = ConfigBackup.Instance.NoteVisibleBackup;
            Config.ClockVisible = ConfigBackup.Instance.ClockVisibleBackup;
            // 搜索窗口是应用顶层搜索，不再提供桌面挂靠配置；保留旧备份字段
            // 以便回退版本读取，但当前版本启动和退出备份时都强制保持关闭。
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

            // 手动换肤/换壁纸不会覆盖旧版换肤/换壁纸备份字段。
            // 若旧版备份已为空而主配置仍保留壁纸 GUID，则将主配置作为一次性迁移来源。
            if (Config.Wallpaper != null)
            {
                // If the backup has no wallpaper GUID but the main config does, the main one is
                // copied into the backup first, so the next line does not wipe it.
                if (ConfigBackup.Instance.GUID is null && Config.Wallpaper.GUID is not null)
                    ConfigBackup.Instance.GUID = Config.Wallpaper.GUID;
                Config.Wallpaper.GUID = ConfigBackup.Instance.GUID;
            }
        }

        /// <summary>
        /// Windows 7 is version 6.1; every other version is treated as Windows 10 or later.
        /// </summary>
        OsType GetWindowsType()
        {
            OsType osType = OsType.Win10OrLater;
            OperatingSystem verOs = Environment.OSVersion;
            if (6 == verOs.Version.Major && 1 == verOs.Version.Minor) osType = OsType.Win7;
            return osType;
        }

        /// <summary>
        /// Fills default fonts and empty collections, and maps the saved skin to one of the shared
        /// ArrangeSkin instances so later comparisons against them match. A skin whose name matches
        /// none of them is kept as loaded.
        /// </summary>
        void LoadUIConfig()
        {
            if (Config.IconFontSize < 1) Config.IconFontSize = System.Windows.SystemFonts.IconFontSize;
            if (string.IsNullOrWhiteSpace(Config.IconFont)) Config.IconFont = System.Windows.SystemFonts.IconFontFamily.Source;

            Config.Wallpaper = Config.Wallpaper ?? new WallpaperInfo();
            Config.CustomWallpapers = Config.CustomWallpapers ?? new ObservableCollection<WallpaperInfo>();

            if (Config.ArrangeSkin == null)
            {
                // With no saved skin object, the older numeric ArrangeMode selects the skin;
                // values at or below the raw-desktop mode fall back to the raw desktop, and
                // unknown higher values to SquareSpace.
                if (Config.ArrangeMode == (int)ArrangeMode.默认皮肤) Config.ArrangeSkin = ArrangeSkin.DefaultPartition;
                else if (Config.ArrangeMode == (int)ArrangeMode.高效办公皮肤) Config.ArrangeSkin = ArrangeSkin.EfficientOffice;
                else if (Config.ArrangeMode == (int)ArrangeMode.快捷功能皮肤) Config.ArrangeSkin = ArrangeSkin.EfficientOffice;
                else if (Config.ArrangeMode <= (int)ArrangeMode.原始桌面) Config.ArrangeSkin = ArrangeSkin.RawDesktop;
                else if (Config.ArrangeMode == (int)ArrangeMode.极简主义皮肤) Config.ArrangeSkin = ArrangeSkin.Minimalism;
                else Config.ArrangeSkin = ArrangeSkin.SquareSpace;
            }
            else if (Config.ArrangeSkin.IsRawDesktop) Config.ArrangeSkin = ArrangeSkin.RawDesktop;
            else if (Config.ArrangeSkin.Name == ArrangeSkin.DefaultPartition.Name) Config.ArrangeSkin = ArrangeSkin.DefaultPartition;
            else if (Config.ArrangeSkin.Name == ArrangeSkin.EfficientOffice.Name) Config.ArrangeSkin = ArrangeSkin.EfficientOffice;
            else if (Config.ArrangeSkin.Name == ArrangeSkin.Minimalism.Name) Config.ArrangeSkin = ArrangeSkin.Minimalism;
            else if (Config.ArrangeSkin.Name == ArrangeSkin.SquareSpace.Name) Config.ArrangeSkin = ArrangeSkin.SquareSpace;

            Config.Todo = Config.Todo ?? new TodoListViewModel();
            Config.ScreenshotPreview = Config.ScreenshotPreview ?? new ScreenshotPreviewViewModel();
            Config.FishWidget = Config.FishWidget ?? new FishWidgetConfig();
            Config.FishWidget.Normalize();
            Config.EyeCare = Config.EyeCare ?? new EyeCareConfig();
            Config.EyeCare.Normalize();
            Config.TodoItems = Config.TodoItems ?? new ObservableCollection<TodoItem>();
            Config.Notes = Config.Notes ?? new ObservableCollection<NoteViewModel>();
            // Deleting the last note hides the note widget and records that in the backup.
            Config.Notes.CollectionChanged += (s, e) =>
            {
                if (Config.Notes.Count == 0)
                {
                    Config.NoteVisible = false;
                    ConfigBackup.Instance.NoteVisibleBackup = Config.NoteVisible;
                }
            };
            Config.Clock = Config.Clock ?? new ClockViewModel();
            // The clock's timer starts only when the clock widget is visible.
            if (Config.ClockVisible) Config.Clock.Timer.Start();
        }

        /// <summary>
        /// Initializes arrange data once per process; callers invoke it before creating or showing
        /// the arrange window.
        /// </summary>
        internal void EnsureArrangeInfosInitialized()
        {
            if (arrangeInfosInitialized) return;

            MainViewModel.Instance.InitArrangeInfos();
            arrangeInfosInitialized = true;
        }

        /// <summary>
        /// Runs the trial check postponed by OnStartup once: a VIP gets the default partition
        /// restored, while a non-VIP has auto-arrange turned off, saved, and the expired-trial
        /// notice shown.
        /// </summary>
        public void CompleteDefaultDesktopTidyTrialCheckAfterLogin()
        {
            if (!defaultDesktopTidyTrialCheckPending) return;
            defaultDesktopTidyTrialCheckPending = false;

            if (!IsDefaultDesktopTidyEnabledOnStart()) return;

            if (AppManager.Current.Account.User?.IsVip == true)
            {
                RestoreDefaultDesktopTidyAfterLogin();
                return;
            }

            Config.AutoUseArrangeOnStart = false;
            publicSaveConfig();
            VIPManagHelper.ShowDefaultDesktopTidyTrialExpired();
        }

        /// <summary>
        /// Without groups the default partition is built by a background skin switch; otherwise the
        /// saved layout is shown.
        /// </summary>
        private void RestoreDefaultDesktopTidyAfterLogin()
        {
            EnsureArrangeInfosInitialized();

            if (!WindowHelper.IsWindowExists(mainView))
                MainWindow = mainView = new MainView();

            if (!MainViewModel.Instance.Groups.Any())
            {
                mainView.DeferInitialDesktopItemsLoad = true;
                Dispatcher.BeginInvoke(new Action(() =>
                    MainViewModel.Instance.Arrange.SwitchSkinTest(ArrangeSkin.DefaultPartition)),
                    DispatcherPriority.Background);
                return;
            }

            ShowMainView(deferInitialLoad: false);
        }

        private static bool IsDefaultDesktopTidyEnabledOnStart()
        {
            return Config.AutoUseArrangeOnStart
                && ArrangeViewModel.IsDefaultPartition(Config.ArrangeSkin);
        }

        /// <summary>
        /// Arrange loads on start only if enabled with a non-raw skin, and then for a VIP, for the
        /// default partition while its trial is active, or for other skins once the prompt has been
        /// accepted.
        /// </summary>
        private static bool ShouldLoadDesktopArrangeOnStart()
        {
            if (!Config.AutoUseArrangeOnStart || Config.ArrangeSkin is null
                || Config.ArrangeSkin == ArrangeSkin.RawDesktop)
            {
                return false;
            }

            if (AppManager.Current.Account.User?.IsVip == true) return true;
            return ArrangeViewModel.IsDefaultPartition(Config.ArrangeSkin)
                ? VIPManagHelper.IsDefaultDesktopTidyTrialActive()
                : Config.AiDesktopArrangePromptAccepted;
        }


        /// <summary>
        /// The name is a process name without the .exe extension, as GetProcessesByName expects.
        /// </summary>
        public bool IsProgramRunning(string programName)
        {
            // 获取当前系统中所有运行的进程
            Process[] runningProcesses = Process.GetProcessesByName(programName);

            // 检查特定程序是否在运行
            return runningProcesses.Length > 0;
        }

        /// <summary>
        /// Kills every process with that name; a process that cannot be killed throws to the
        /// caller.
        /// </summary>
        public void CloseProcessByFileName(string fileName)
        {
            // 获取当前系统中所有名为指定文件名的进程
            Process[] targetProcesses = Process.GetProcessesByName(fileName);

            // 关闭所有匹配的进程
            foreach (Process process in targetProcesses)
            {
                process.Kill();
            }
        }

        /// <summary>
        /// The runas verb with ShellExecute asks Windows to start the program elevated; Start
        /// returns at once and failures, including a declined elevation prompt, are only logged.
        /// </summary>
        public void RunProgramSilently(string programPath)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = programPath,
                Verb = "runas",
                UseShellExecute = true,
                WorkingDirectory = Path.GetDirectoryName(programPath)
            };

            try
            {
                // 这将立即返回并继续执行后续的代码
                var process = Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                // 处理任何可能发生的异常
                NetpowerDev.Logger.Debug("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Serializes Config on the UI thread, using Invoke from other threads. It skips saving
        /// while loading is incomplete, while a skin switch or wallpaper apply is running, or while
        /// the desktop is loading, and retries later only if a save was requested.
        /// </summary>
        private void SaveConfig()
        {
            if (!Dispatcher.CheckAccess())
            {
                if (!Dispatcher.HasShutdownFinished) Dispatcher.Invoke(new Action(SaveConfig));
                return;
            }

            requestedConfigSaveTimer?.Stop();
            // Clearing the request flag here stops deferred retries when saving is not possible at
            // all.
            if (!configurationLoadCompleted || !configWriter.CanSave)
            {
                configSaveRequested = false;
                return;
            }
            if (MainViewModel.Instance.Arrange.IsSwitchingSkin || ArrangeWallpaperHelper.IsApplying)
            {
                // 布局和壁纸写入是异步的，保存后备配置时仍可能是旧快照。
                // 延后快照可等待换肤/预览完成，同时保留已使用数据。
                if (configSaveRequested) RequestSaveConfig();
                return;
            }

            DesktopShellViewModel.DrainWatcherActions();
            if (arrangeInfosInitialized
                && (MainViewModel.Instance.IsArranging
                || ShellViewModel.IsDesktopFileOperationInProgress
                || MainViewModel.Instance.ShellViews.Any(x => x.IsLoadingItems)
                || MainViewModel.Instance.DesktopShellViews.Any(x => !x.HasLoadedItems)))
            {
                // While the desktop is still loading or a file operation is in progress,
                // keep the previously persisted snapshot instead of saving a transient state.
                DesktopShellViewModel.WriteArrangeDebugLog("SaveConfig skipped incomplete desktop load; persisted snapshot retained");
                if (configSaveRequested) RequestSaveConfig();
                return;
            }

            try
            {
                if (arrangeInfosInitialized)
                {
                    // Desktop items are refreshed into their models before the layout is
                    // normalized and copied into Config.
                    foreach (var model in MainViewModel.Instance.DesktopShellViews) model.UpdateDesktopItems();
                    NormalizeArrangeLayoutState();

                    Config.MainBox = MainViewModel.Instance.MainBox;
                    Config.Groups = MainViewModel.Instance.Groups;

                    // Empty groups are saved as the raw desktop mode, whatever skin object is set.
                    if (Config.ArrangeSkin == ArrangeSkin.RawDesktop || !Config.Groups.Any()) Config.ArrangeMode = (int)ArrangeMode.原始桌面;
                    else if (ArrangeViewModel.IsDefaultPartition(Config.ArrangeSkin)) Config.ArrangeMode = (int)ArrangeMode.默认皮肤;
                    else if (Config.ArrangeSkin == ArrangeSkin.EfficientOffice) Config.ArrangeMode = (int)ArrangeMode.高效办公皮肤;
                    else if (Config.ArrangeSkin == ArrangeSkin.Minimalism) Config.ArrangeMode = (int)ArrangeMode.极简主义皮肤;
                    else Config.ArrangeMode = (int)ArrangeMode.原始布局皮肤;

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

                // Null properties are left out of the JSON, so missing values fall back to the
                // ConfigInfo defaults when loaded.
                var json = JsonConvert.SerializeObject(
                    Config,
                    new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                configWriter.SaveAsync(json);
                configSaveRequested = false;
                requestedConfigSaveTimer?.Stop();
            }
            catch (Exception ex)
            {
                NetpowerDev.Logger.Debug($"Save desktop configuration failed: {ex}", "DesktopArrange");
            }
        }

        /// <summary>
        /// Public entry for other classes; saves immediately, unlike RequestSaveConfig.
        /// </summary>
        public void publicSaveConfig() => SaveConfig();

        /// <summary>
        /// Debounces saves: every call restarts a 250 ms timer, so calls at 0, 100 and 200 ms
        /// produce one save at about 450 ms. Ignored during exit or before loading completes, and
        /// moved onto the UI thread when needed.
        /// </summary>
        public void RequestSaveConfig()
        {
            if (isExiting || Dispatcher.HasShutdownStarted || Dispatcher.HasShutdownFinished) return;
            if (!configurationLoadCompleted || !configWriter.CanSave) return;
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(RequestSaveConfig));
                return;
            }

            configSaveRequested = true;
            if (requestedConfigSaveTimer is null)
            {
                requestedConfigSaveTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(250)
                };
                requestedConfigSaveTimer.Tick += (_, _) => SaveConfig();
            }
            requestedConfigSaveTimer.Stop();
            requestedConfigSaveTimer.Start();
        }

        /// <summary>
        /// Normalizes each desktop area's layout before saving; a failure is logged and the save
        /// goes on.
        /// </summary>
        private void NormalizeArrangeLayoutState()
        {
            try
            {
                foreach (var model in MainViewModel.Instance.DesktopShellViews)
                {
                    model.NormalizeLayoutState();
                }
            }
            catch (Exception ex)
            {
                NetpowerDev.Logger.Debug($"Normalize arrange layout failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Saves every 30 seconds for as long as the timer runs; OnExit stops it before the final
        /// save.
        /// </summary>
        private void BeginAutoSaveConfig()
        {
            configTimer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromSeconds(30),
            };
            configTimer.Tick += (sender, args) =>
            {
                SaveConfig();
            };
            configTimer.Start();
        }

        /// <summary>
        /// Checks the desktop arrange prompt every 30 minutes, with one extra check one minute
        /// after starting that stops its own timer.
        /// </summary>
        private void BeginAIProactiveDesktopArrangePromptCheck()
        {
            aiDesktopArrangePromptTimer?.Stop();
            aiDesktopArrangePromptTimer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromMinutes(AiDesktopArrangePromptCheckIntervalMinutes),
            };
            aiDesktopArrangePromptTimer.Tick += (sender, args) => TryShowAIProactiveDesktopArrangePrompt();
            aiDesktopArrangePromptTimer.Start();

            var firstCheckTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMinutes(AiDesktopArrangePromptFirstCheckDelayMinutes),
            };
            firstCheckTimer.Tick += (sender, args) =>
            {
                firstCheckTimer.Stop();
                TryShowAIProactiveDesktopArrangePrompt();
            };
            firstCheckTimer.Start();
        }

        /// <summary>
        /// The first wallpaper/widget prompt check comes after five minutes;
        /// ScheduleNextAIProactiveWallpaperWidgetPromptCheck then sets the next interval.
        /// </summary>
        private void BeginAIProactiveWallpaperWidgetPromptCheck()
        {
            aiWallpaperWidgetPromptTimer?.Stop();
            aiWallpaperWidgetPromptTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMinutes(AiWallpaperWidgetPromptFirstCheckDelayMinutes),
            };
            aiWallpaperWidgetPromptTimer.Tick += (sender, args) =>
            {
                var isShown = TryShowAIProactiveWallpaperWidgetPrompt();
                ScheduleNextAIProactiveWallpaperWidgetPromptCheck(isShown);
            };
            aiWallpaperWidgetPromptTimer.Start();

        }

        /// <summary>
        /// Shows the assistant greeting five seconds after startup, once per configuration.
        /// </summary>
        private void ScheduleAIAssistantFirstOpenGreeting()
        {
            if (Config.AiAssistantFirstOpenGreetingShown) return;

            var firstOpenGreetingTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(AiAssistantFirstOpenGreetingDelaySeconds),
            };
            firstOpenGreetingTimer.Tick += (sender, args) =>
            {
                firstOpenGreetingTimer.Stop();
                TryShowAIAssistantFirstOpenGreeting();
            };
            firstOpenGreetingTimer.Start();
        }

        private void TryShowAIAssistantFirstOpenGreeting()
        {
            try
            {
                if (Config.AiAssistantFirstOpenGreetingShown) return;

                ShowAIProactivePrompt(AiProactivePromptType.FirstOpenGreeting);
                // The flag is saved right after showing so the greeting is not shown again on
                // later starts.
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
        /// After a prompt is shown the next check is three days away; otherwise it retries in five
        /// minutes.
        /// </summary>
        private void ScheduleNextAIProactiveWallpaperWidgetPromptCheck(bool isShown)
        {
            if (aiWallpaperWidgetPromptTimer is null) return;

            aiWallpaperWidgetPromptTimer.Stop();
            aiWallpaperWidgetPromptTimer.Interval = isShown
                ? TimeSpan.FromDays(AiWallpaperWidgetPromptCheckIntervalDays)
                : TimeSpan.FromMinutes(AiWallpaperWidgetPromptRetryIntervalMinutes);
            aiWallpaperWidgetPromptTimer.Start();
        }

        public void CheckAIProactiveWallpaperWidgetPromptNow()
        {
            _ = TryShowAIProactiveWallpaperWidgetPrompt(ignoreInterval: true);
        }

        /// <summary>
        /// Non-VIP users get at most one wallpaper/widget prompt every three days unless
        /// ignoreInterval is set; the time and type are saved only after the prompt is actually
        /// shown.
        /// </summary>
        private bool TryShowAIProactiveWallpaperWidgetPrompt(bool ignoreInterval = false)
        {
            try
            {
                if (IsCurrentUserVip()) return false;

                var now = DateTime.Now;
                if (!ignoreInterval
                    && Config.AiWallpaperWidgetPromptLastShownTime != DateTime.MinValue
                    && now - Config.AiWallpaperWidgetPromptLastShownTime < TimeSpan.FromDays(
                        AiWallpaperWidgetPromptCheckIntervalDays))
                {
                    return false;
                }

                var promptType = GetNextWallpaperWidgetPromptType();
                if (!ShowAIProactivePrompt(promptType)) return false;

                Config.AiWallpaperWidgetPromptLastShownTime = now;
                Config.AiWallpaperWidgetPromptLastShownType = promptType.ToString();
                publicSaveConfig();
                GeneralHelper.ReportButtonClickEvent("AI助手",
                    promptType == AiProactivePromptType.Wallpaper ? "壁纸提示自动弹出" : "组件提示自动弹出");
                return true;
            }
            catch (Exception ex)
            {
                GeneralHelper.ReportException(ex);
                return false;
            }
        }

        /// <summary>
        /// Alternates prompts: after a Wallpaper prompt comes Widget, and after anything else,
        /// including nothing, comes Wallpaper.
        /// </summary>
        private static AiProactivePromptType GetNextWallpaperWidgetPromptType()
        {
            var lastShownType = Config.AiWallpaperWidgetPromptLastShownType;
            return string.Equals(lastShownType, AiProactivePromptType.Wallpaper.ToString(), StringComparison.Ordinal)
                ? AiProactivePromptType.Widget
                : AiProactivePromptType.Wallpaper;
        }

        public void CheckAIProactiveDesktopArrangePromptNow()
        {
            TryShowAIProactiveDesktopArrangePrompt(showResultToast: true);
        }

        /// <summary>
        /// Resets the saved and per-session prompt state so the desktop arrange prompt can appear
        /// again.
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
        /// Shows the "organize now" prompt at most once per session for a non-VIP who has not
        /// accepted; accepting saves that and switches to the default partition skin. With
        /// showResultToast, a toast reports why nothing was shown.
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

                var promptMetrics = showResultToast
                    ? AIProactivePromptTriggerHelper.GetDesktopArrangePromptMetrics()
                    : null;

                if (IsCurrentUserVip())
                {
                    if (showResultToast)
                    {
                        ShowToastWindow(string.Format(LanguageHelper.GetResourceValue("L_Ui_VipSkipsArrangePrompt"), FormatDesktopArrangePromptMetrics(promptMetrics)));
                    }
                    return;
                }

                // Suppressed and the timer stopped before the dialog opens, so declining also ends
                // prompts for this session.
                suppressDesktopArrangePromptForSession = true;
                aiDesktopArrangePromptTimer?.Stop();
                GeneralHelper.ReportButtonClickEvent("桌面整理提示", "自动弹出");

                var msg = new MsgBoxDialog
                {
                    OKText = LanguageHelper.GetResourceValue("L_Ui_OrganizeNow"),
                    CancelText = LanguageHelper.GetResourceValue("L_ShowWindow_20")
                };
                var res = msg.ShowDialog(LanguageHelper.GetResourceValue("TabSettleHeader"), LanguageHelper.GetResourceValue("L_Ui_YourDesktopLooksClutteredOrganizeItNow"));
                if (!res) return;

                Config.AiDesktopArrangePromptAccepted = true;
                publicSaveConfig();
                GeneralHelper.ReportButtonClickEvent("桌面整理提示", "立即整理");
                MainViewModel.Instance.Arrange.SwitchSkin(ArrangeSkin.DefaultPartition, true, false, true);
            }
            catch (Exception ex)
            {
                GeneralHelper.ReportException(ex);
            }
        }

        /// <summary>
        /// Formats icon and file counts for the toast; returns an empty string when there are no
        /// metrics.
        /// </summary>
        private static string FormatDesktopArrangePromptMetrics(DesktopArrangePromptMetrics metrics)
        {
            if (metrics is null) return string.Empty;
            return string.Format(LanguageHelper.GetResourceValue("L_Ui_DesktopItemCounts"),
                metrics.IconCount, metrics.FileCount);
        }

        /// <summary>
        /// Schedules the eye-care prompt once, 60 seconds after startup, unless it has already been
        /// shown.
        /// </summary>
        private void BeginAIProactiveEyeCarePromptCheck()
        {
            if (Config.AiEyeCarePromptShown) return;

            aiEyeCarePromptTimer?.Stop();
            aiEyeCarePromptTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(AiEyeCarePromptDelaySeconds),
            };
            aiEyeCarePromptTimer.Tick += AIEyeCarePromptTimer_Tick;
            aiEyeCarePromptTimer.Start();
        }

        private void AIEyeCarePromptTimer_Tick(object sender, EventArgs e)
        {
            aiEyeCarePromptTimer?.Stop();
            // The timer is stopped first, so a failed attempt is not retried in this session.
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
        /// Any exception while reading the account is treated as not VIP.
        /// </summary>
        public static bool IsCurrentUserVip()
        {
            try
            {
                return AppManager.Current.Account.User != null && AppManager.Current.Account.User.IsVip;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Shows a network error dialog on the UI thread; when offline a simple message replaces
        /// the specific one. Confirming the detailed dialog opens the contact view.
        /// </summary>
        public void ShowNetworkErrorMsg(NetworkError error)
        {
            Dispatcher.Invoke(() =>
            {
                if (!InternetHelper.IsConnected())
                {
                    var offlineMsg = new MsgBoxDialog { ShowCancel = false };
                    offlineMsg.ShowDialog(LanguageHelper.GetResourceValue("L_ShowWindow_2"), LanguageHelper.GetResourceValue("L_ShowWindow_3"));
                    return;
                }
                string title;
                string content;
                switch (error)
                {
                    case NetworkError.EvritraAuth:
                        title = LanguageHelper.GetResourceValue("L_ShowWindow_4");
                        content = LanguageHelper.GetResourceValue("L_ShowWindow_5");
                        GeneralHelper.ReportException(new Exception($"{LanguageHelper.GetResourceValue("L_ShowWindow_4")}，{LanguageHelper.GetResourceValue("L_ShowWindow_6")}：{DateTime.Now:MM-dd HH:mm:ss}"));
                        break;
                    case NetworkError.AliOssOverTime:
                        title = LanguageHelper.GetResourceValue("L_ShowWindow_7");
                        content = LanguageHelper.GetResourceValue("L_ShowWindow_8");
                        break;
                    default:
                        title = LanguageHelper.GetResourceValue("L_ShowWindow_2");
                        content = LanguageHelper.GetResourceValue("L_ShowWindow_9");
                        break;
                }

                var msg = new MsgBoxDialog { OKText = LanguageHelper.GetResourceValue("L_ShowWindow_10") };
                var result = msg.ShowDialog(title, content);
                if (result)
                {
                    HandyControl.Controls.Dialog.Show<ContactView>("Home")
                        .Initialize<ContactViewModel>(t => { })
                        .GetResultAsync<bool>();
                }
            });
        }

        /// <summary>
        /// Installs process-wide handlers: UI thread exceptions are reported and marked handled so
        /// the app keeps running, unobserved task exceptions are marked observed, and a terminating
        /// non-UI exception restarts the app with -RestartAfterCollapse.
        /// </summary>
        void CatchException()
        {
            //UI线程未捕获异常处理事件（UI主线程）
            Current.DispatcherUnhandledException += (_, e) =>
            {
                NetpowerDev.Logger.Debug("捕获UI线程内未处理异常");
                GeneralHelper.ReportException(WrapException(e.Exception, "DispatcherUnhandledException"));
                e.Handled = true;
            };
            //Task线程内未捕获异常处理事件
            TaskScheduler.UnobservedTaskException += (_, e) =>
            {
                NetpowerDev.Logger.Debug("捕获Task线程内未处理异常");
                GeneralHelper.ReportException(WrapException(e.Exception, "UnobservedTaskException"));
                e.SetObserved();
            };
            //非UI线程未捕获异常处理事件(例如自己创建的一个子线程)
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                NetpowerDev.Logger.Debug("捕获非UI线程未处理异常");
                if (e.IsTerminating)
                    NetpowerDev.Logger.Debug("程序发生致命错误，将终止");
                var exceptionObject = e.ExceptionObject as Exception ?? new Exception(e.ExceptionObject?.ToString());
                GeneralHelper.ReportException(WrapException(exceptionObject, "AppDomainUnhandledException", e.IsTerminating));

                if (e.IsTerminating)
                    Restart("-RestartAfterCollapse");
            };
        }

        /// <summary>
        /// Wraps the exception with its source, whether it is terminating, and the thread id,
        /// keeping the original as the inner exception.
        /// </summary>
        private static Exception WrapException(Exception exception, string source, bool isTerminating = false)
        {
            return new Exception(
                $"ExceptionSource:{source}; IsTerminating:{isTerminating}; ThreadId:{Environment.CurrentManagedThreadId}",
                exception);
        }

    }
}
