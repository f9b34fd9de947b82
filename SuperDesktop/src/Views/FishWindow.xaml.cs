/*
 * A small floating window that shows one of three things: a choice panel, an embedded web page, or
 * a plain-text novel. A cover overlay can hide that content behind a random image. All lasting
 * state lives in the shared FishWidgetConfig returned by GetConfig: window bounds, novel font
 * size, last novel path and scroll offset. Handlers change that object in memory and call
 * publicSaveConfig only at chosen points. ShowChoiceMode, ShowWebMode and ShowNovelMode set
 * currentMode, which other methods read to decide what to save or hide. The web view is created
 * lazily on first navigation, and window bounds are restored from config and then clamped into the
 * screens' working areas.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using SuperDesktop.Helpers;
using HandyControl.Controls;
using SuperDesktop.Models;
using MessageBox = System.Windows.MessageBox;
using Window = System.Windows.Window;
using Button = System.Windows.Controls.Button;
using Border = System.Windows.Controls.Border;
using Grid = System.Windows.Controls.Grid;

namespace SuperDesktop.Views
{
    public sealed partial class FishWindow : Window
    {
        /// <summary>
        /// Which content panel is showing; scroll saving, cover handling and the novel offset
        /// capture all branch on it.
        /// </summary>
        private enum FishContentMode
        {
            Choice,
            Web,
            Novel
        }

        /// <summary>
        /// Subfolder under Images in the application base directory that is scanned for cover
        /// images.
        /// </summary>
        private const string BuiltInAdFolderName = "Fish999";
        /// <summary>
        /// Static and shared by every window instance, so GetRandomBuiltInAdPath locks it before
        /// use.
        /// </summary>
        private static readonly Random AdRandom = new Random();
        /// <summary>
        /// Compared case-insensitively, so ".PNG" and ".png" both qualify.
        /// </summary>
        private static readonly string[] BuiltInAdExtensions = new[] { ".png", ".jpg", ".jpeg", ".bmp", ".webp" };
        /// <summary>
        /// Set once InitWebCoreAsync completes; after that EnsureWebAsync returns true at once.
        /// </summary>
        private bool webInitialized;
        /// <summary>
        /// The in-flight or finished web setup; reset to null on failure so a later navigation
        /// tries again.
        /// </summary>
        private System.Threading.Tasks.Task<bool>? webInitTask;
        /// <summary>
        /// True while ApplyConfigChanges runs, so SaveWindowBounds ignores the size and location
        /// changes it makes itself.
        /// </summary>
        private bool isApplyingConfig;
        /// <summary>
        /// True from swapping in new novel text until the deferred scroll restore, so ScrollChanged
        /// events raised by the swap do not overwrite the saved offset.
        /// </summary>
        private bool suppressNovelScrollSave;
        private FishContentMode currentMode = FishContentMode.Choice;

        public FishWindow()
        {
            this.InitializeComponent();
            // Moves are recorded in memory only; they are written to disk on close or with the
            // next config save.
            this.LocationChanged += (_, _) => SaveWindowBounds(false);

            // Runs before the window has a presentation source, so the clamping inside it returns
            // early; the SourceInitialized handler repeats the bounds step once clamping can work.
            ApplyConfigChanges(false);

            this.SourceInitialized += (_, _) =>
            {
                ApplyInitialBounds();
            };

            this.Loaded += (_, _) =>
            {
                // After load the window is clamped again and the corrected bounds are stored in
                // memory.
                RecoverVisibleBounds();
                ShowChoiceMode();
            };
        }

        /// <summary>
        /// With keepPosition true, the current rendered size is kept and the window is only
        /// clamped. With false, LastWidth/LastHeight are used if valid, otherwise the defaults. For
        /// example, LastWidth 250 fails IsValidSize, so DefaultWidth is used. Either value is
        /// raised to MinWidth if smaller.
        /// </summary>
        public void ApplyConfigChanges(bool keepPosition = true)
        {
            var config = GetConfig();
            // Values are read only after Normalize has run on the config.
            config.Normalize();

            isApplyingConfig = true;
            try
            {
                var width = keepPosition
                    ? WindowHelper.GetRenderWidth(this)
                    : (IsValidSize(config.LastWidth) ? config.LastWidth!.Value : config.DefaultWidth);
                var height = keepPosition
                    ? WindowHelper.GetRenderHeight(this)
                    : (IsValidSize(config.LastHeight) ? config.LastHeight!.Value : config.DefaultHeight);

                this.Width = Math.Max(this.MinWidth, width);
                this.Height = Math.Max(this.MinHeight, height);
                this.Topmost = config.Topmost;
                // Applies the stored font size (clamped to 12–32) without writing to disk.
                SetNovelFontSize(config.NovelFontSize, false);
                UpdateHotKeyTip();

                if (keepPosition)
                {
                    ClampIntoWorkingArea();
                }
                else
                {
                    ApplyInitialBounds();
                }
            }
            finally
            {
                // Reset in finally so an exception cannot leave bounds saving switched off.
                isApplyingConfig = false;
            }
        }

        /// <summary>
        /// Toggles based on the overlay's current visibility, so repeated calls alternate between
        /// cover and content.
        /// </summary>
        public void ToggleDisguiseMode()
        {
            if (disguiseOverlay.Visibility == Visibility.Visible)
                HideDisguiseOverlay();
            else
                ShowDisguiseOverlay();
        }

        /// <summary>
        /// The scroll offset and bounds are captured before the web view is disposed.
        /// SaveWindowBounds writes nothing, and so does not persist, when the window is not loaded
        /// or not in Normal state.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            SaveNovelScrollOffset();
            SaveWindowBounds(true);
            webView.Dispose();
            base.OnClosed(e);
        }

        private void DragBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Presses that start on a button or text box are left alone, so those controls still
            // receive their clicks and focus.
            if (e.ButtonState != MouseButtonState.Pressed || IsFromInteractiveControl(e.OriginalSource as System.Windows.DependencyObject))
                return;

            try
            {
                // DragMove throws InvalidOperationException when the left button is no longer down
                // at call time; that case is ignored.
                DragMove();
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            var window = new FishSettingsWindow
            {
                Owner = this
            };
            // The dialog is modal, so the hotkey tip is refreshed only after it closes, picking up
            // any changed keys.
            window.ShowDialog();
            UpdateHotKeyTip();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing goes through the application object rather than calling Close here.
            Program.CurrentApp.CloseFishWindow(true);
        }

        private void OpenWebButton_Click(object sender, RoutedEventArgs e)
        {
            SuperDesktop.Helpers.GeneralHelper.ReportButtonClickEvent("摸鱼组件", "打开网页");
            Navigate(GetConfig().DefaultUrl);
        }

        private void NovelButton_Click(object sender, RoutedEventArgs e)
        {
            SuperDesktop.Helpers.GeneralHelper.ReportButtonClickEvent("摸鱼组件", "打开小说");
            var config = GetConfig();
            // Resumes the last novel at its saved offset if the file still exists; otherwise asks
            // for a file.
            if (!string.IsNullOrWhiteSpace(config.LastNovelPath) && File.Exists(config.LastNovelPath))
            {
                LoadNovel(config.LastNovelPath, config.LastNovelScrollOffset);
            }
            else
            {
                OpenNovelFromDialog();
            }
        }

        private void OpenNovelButton_Click(object sender, RoutedEventArgs e)
        {
            SuperDesktop.Helpers.GeneralHelper.ReportButtonClickEvent("摸鱼组件", "打开新小说");
            OpenNovelFromDialog();
        }

        private void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            // Must run before ShowChoiceMode, because SaveNovelScrollOffset only reads the offset
            // while currentMode is still Novel.
            SaveNovelScrollOffset();
            ShowChoiceMode();
            Program.CurrentApp.publicSaveConfig();
        }

        private void DecreaseFontButton_Click(object sender, RoutedEventArgs e)
        {
            // Steps by 1; SetNovelFontSize clamps the result to 12–32 and persists it.
            SetNovelFontSize(GetConfig().NovelFontSize - 1, true);
        }

        private void IncreaseFontButton_Click(object sender, RoutedEventArgs e)
        {
            SetNovelFontSize(GetConfig().NovelFontSize + 1, true);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (webView.CoreWebView2?.CanGoBack == true)
                webView.CoreWebView2.GoBack();
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Before the web core exists there is nothing to reload, so the URL box text is
            // navigated instead, which also starts setup.
            if (webView.CoreWebView2 != null)
                webView.CoreWebView2.Reload();
            else
                Navigate(urlTextBox.Text);
        }

        private void UrlTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only Enter submits; the event is marked handled so the key goes no further.
            if (e.Key != System.Windows.Input.Key.Return)
                return;

            Navigate(urlTextBox.Text);
            e.Handled = true;
        }

        private void GoButton_Click(object sender, RoutedEventArgs e)
        {
            Navigate(urlTextBox.Text);
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SaveWindowBounds(false);
        }

        private void NovelScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Offsets are recorded only in Novel mode and outside a load, and only in memory.
            if (suppressNovelScrollSave || currentMode != FishContentMode.Novel)
                return;

            GetConfig().LastNovelScrollOffset = e.VerticalOffset;
        }

        private void Navigate(string rawUrl)
        {
            // Validation runs synchronously so an invalid address is reported at once.
            var normalizedUrl = NormalizeUrl(rawUrl);
            if (string.IsNullOrWhiteSpace(normalizedUrl))
            {
                MessageBox.Show(this, GetText("FishInvalidUrl", "Please enter a valid URL."), GetText("FishPromptTitle", "Notice"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Not awaited; NavigateAsync catches and reports its own exceptions.
            _ = NavigateAsync(normalizedUrl);
        }

        /// <summary>
        /// Switches to web mode before awaiting, so the panel appears at once. If the WebView2
        /// runtime is missing, EnsureWebAsync shows the runtime tip and navigation stops there.
        /// </summary>
        private async System.Threading.Tasks.Task NavigateAsync(string url)
        {
            try
            {
                HideDisguiseOverlay();
                ShowWebMode();
                urlTextBox.Text = url;

                if (!await EnsureWebAsync())
                    return;

                webView.CoreWebView2.Navigate(url);
            }
            catch (Exception ex)
            {
                SuperDesktop.Helpers.GeneralHelper.ReportException(ex);
                MessageBox.Show(this, GetText("FishWebOpenFailed", "Failed to open the page."), GetText("FishPromptTitle", "Notice"), MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Returns true when ready and false when the runtime is missing; setup exceptions
        /// propagate to the caller.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> EnsureWebAsync()
        {
            if (webInitialized)
                return true;

            if (!WebView2Helper.IsRuntimeInstalled())
            {
                runtimeTipPanel.Visibility = Visibility.Visible;
                return false;
            }

            // Navigations started while setup is running wait on the same task.
            webInitTask ??= InitWebCoreAsync();
            try
            {
                return await webInitTask;
            }
            catch
            {
                // Clears the failed task so the next call starts a new setup instead of rethrowing
                // the same exception.
                webInitTask = null;
                throw;
            }
        }

        private async System.Threading.Tasks.Task<bool> InitWebCoreAsync()
        {
            // The helper sets up the web view's environment; the handlers below are attached to
            // the CoreWebView2 it provides.
            await WebView2Helper.EnsureTempDataEnvAsync(webView);
            // The handlers are attached only here; the shared task and webInitialized prevent
            // them from being attached twice.
            webView.CoreWebView2.NewWindowRequested += WebView_NewWindowRequested;
            webView.CoreWebView2.NavigationCompleted += WebView_NavigationCompleted;
            webInitialized = true;
            return true;
        }

        private void WebView_NewWindowRequested(object? sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // Marking the request handled stops a separate popup window. The link opens in this
            // view if it normalizes to http, https or file; otherwise it is dropped.
            e.Handled = true;
            var normalizedUrl = NormalizeUrl(e.Uri);
            if (string.IsNullOrWhiteSpace(normalizedUrl) || webView.CoreWebView2 == null)
                return;

            urlTextBox.Text = normalizedUrl;
            webView.CoreWebView2.Navigate(normalizedUrl);
        }

        private void WebView_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (webView.CoreWebView2 == null)
                return;

            // Keeps the back button and URL box in step with the page actually shown, including
            // after redirects or in-page link clicks.
            backButton.IsEnabled = webView.CoreWebView2.CanGoBack;
            var source = webView.Source?.ToString();
            if (!string.IsNullOrWhiteSpace(source))
                urlTextBox.Text = source;
        }

        private void OpenNovelFromDialog()
        {
            var dialog = new OpenFileDialog
            {
                Filter = GetText("FishTxtFilesFilter", "TXT files") + "|*.txt|" + GetText("FishAllFilesFilter", "All files") + "|*.*",
                CheckFileExists = true
            };

            if (dialog.ShowDialog(this) == true)
                LoadNovel(dialog.FileName, 0);
        }

        private void LoadNovel(string path, double scrollOffset)
        {
            try
            {
                // Reads the whole file as UTF-8; the config path and offset change only after this
                // read succeeds.
                var text = File.ReadAllText(path, Encoding.UTF8);
                var config = GetConfig();
                config.LastNovelPath = path;
                config.LastNovelScrollOffset = Math.Max(0, scrollOffset);

                suppressNovelScrollSave = true;
                novelTextBlock.Text = text;
                novelTitleTextBlock.Text = Path.GetFileName(path);
                ShowNovelMode();
                SetNovelFontSize(config.NovelFontSize, false);
                // The scroll restore is queued at Background priority so it runs after layout has
                // measured the new text. Run directly, the ScrollViewer's extent would still
                // belong to the old text. Saving happens only after suppression is lifted.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    novelScrollViewer.ScrollToVerticalOffset(config.LastNovelScrollOffset);
                    suppressNovelScrollSave = false;
                    Program.CurrentApp.publicSaveConfig();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception ex)
            {
                // Lifts suppression on failure, since the deferred callback that would clear it
                // was never queued.
                suppressNovelScrollSave = false;
                SuperDesktop.Helpers.GeneralHelper.ReportException(ex);
                MessageBox.Show(this, GetText("FishNovelOpenFailed", "Failed to open the TXT file. Please use UTF-8."), GetText("FishPromptTitle", "Notice"), MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void ShowChoiceMode()
        {
            currentMode = FishContentMode.Choice;
            // Leaving for the choice panel always drops the cover and refreshes the hotkey text.
            HideDisguiseOverlay();
            UpdateHotKeyTip();
            urlBar.Visibility = Visibility.Collapsed;
            choicePanel.Visibility = Visibility.Visible;
            webContentPanel.Visibility = Visibility.Collapsed;
            novelContentPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Does not hide the cover itself; NavigateAsync does that before calling it. The runtime
        /// tip is collapsed here so EnsureWebAsync can show it again if needed.
        /// </summary>
        private void ShowWebMode()
        {
            currentMode = FishContentMode.Web;
            urlBar.Visibility = Visibility.Visible;
            choicePanel.Visibility = Visibility.Collapsed;
            webContentPanel.Visibility = Visibility.Visible;
            novelContentPanel.Visibility = Visibility.Collapsed;
            runtimeTipPanel.Visibility = Visibility.Collapsed;
            webView.Visibility = Visibility.Visible;
        }

        private void ShowNovelMode()
        {
            currentMode = FishContentMode.Novel;
            HideDisguiseOverlay();
            urlBar.Visibility = Visibility.Collapsed;
            choicePanel.Visibility = Visibility.Collapsed;
            webContentPanel.Visibility = Visibility.Collapsed;
            novelContentPanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Clamps to 12–32 and sets line height to 1.65 times the size, rounded. For example, 16
        /// gives 26.4, rounded to 26; 40 clamps to 32 and gives 53; NaN becomes 12.
        /// </summary>
        private void SetNovelFontSize(double fontSize, bool save)
        {
            var config = GetConfig();
            var normalized = Clamp(fontSize, 12, 32);
            config.NovelFontSize = normalized;
            novelTextBlock.FontSize = normalized;
            novelTextBlock.LineHeight = Math.Round(normalized * 1.65);

            if (save)
                Program.CurrentApp.publicSaveConfig();
        }

        private void SaveNovelScrollOffset()
        {
            // Only reads in Novel mode and stores a non-negative offset.
            if (currentMode == FishContentMode.Novel && novelScrollViewer != null)
                GetConfig().LastNovelScrollOffset = Math.Max(0, novelScrollViewer.VerticalOffset);
        }

        private void ShowDisguiseOverlay()
        {
            // WebView2 in WPF draws in its own native window, which WPF elements cannot paint
            // over, so it is collapsed while the cover is up.
            if (currentMode == FishContentMode.Web)
                webView.Visibility = Visibility.Collapsed;

            normalChrome.Visibility = Visibility.Collapsed;
            disguiseOverlay.Visibility = Visibility.Visible;
            ResetDisguiseVisuals();
            var adPath = GetRandomBuiltInAdPath();
            ShowImageDisguise(adPath);
        }

        private void HideDisguiseOverlay()
        {
            // When no cover is showing, only the normal chrome is restored, so callers can use
            // this without checking the state first.
            if (disguiseOverlay.Visibility != Visibility.Visible)
            {
                normalChrome.Visibility = Visibility.Visible;
                return;
            }

            disguiseOverlay.Visibility = Visibility.Collapsed;
            ResetDisguiseVisuals();
            normalChrome.Visibility = Visibility.Visible;

            if (currentMode == FishContentMode.Web)
                webView.Visibility = Visibility.Visible;
        }

        private void ResetDisguiseVisuals()
        {
            adFallbackPanel.Visibility = Visibility.Collapsed;
            adImage.Visibility = Visibility.Collapsed;
            adImage.Source = null;
            adFallbackText.Text = GetText("FishAdPlaceholder", "ADVERTISEMENT");
        }

        /// <summary>
        /// On any load failure, the fallback panel and its message replace the image.
        /// </summary>
        private void ShowImageDisguise(string path)
        {
            try
            {
                adImage.Source = LoadBitmapImage(path);
                adImage.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                SuperDesktop.Helpers.GeneralHelper.ReportException(ex);
                adFallbackPanel.Visibility = Visibility.Visible;
                adFallbackText.Text = GetText("FishAdLoadFailed", "Ad image failed to load");
            }
        }

        /// <summary>
        /// Existing local files are loaded by absolute path; anything else, such as a pack URI, is
        /// used as given. OnLoad decodes the image fully during EndInit, so no file stays open.
        /// IgnoreImageCache forces a fresh read, and Freeze makes the bitmap immutable.
        /// </summary>
        private static BitmapImage LoadBitmapImage(string path)
        {
            var localPath = TryGetLocalPath(path);
            var uri = !string.IsNullOrWhiteSpace(localPath) && File.Exists(localPath)
                ? new Uri(localPath, UriKind.Absolute)
                : new Uri(path, UriKind.RelativeOrAbsolute);

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            bitmap.UriSource = uri;
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// Returns a random supported file from the folder. Falls back to the packaged resource
        /// image when the folder is missing, has no supported files, or listing it throws.
        /// </summary>
        private static string GetRandomBuiltInAdPath()
        {
            try
            {
                string folderPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", BuiltInAdFolderName);
                if (!Directory.Exists(folderPath))
                {
                    return "pack://application:,,,/SuperDesktop;component/Resources/Images/999.png";
                }

                var files = Directory.GetFiles(folderPath)
                    .Where(IsSupportedAdFile)
                    .ToArray();
                if (files.Length == 0)
                {
                    return "pack://application:,,,/SuperDesktop;component/Resources/Images/999.png";
                }

                // Random is not thread-safe and this instance is static, hence the lock.
                lock (AdRandom)
                {
                    return files[AdRandom.Next(files.Length)];
                }
            }
            catch (Exception ex)
            {
                SuperDesktop.Helpers.GeneralHelper.ReportException(ex);
                return "pack://application:,,,/SuperDesktop;component/Resources/Images/999.png";
            }
        }

        private static bool IsSupportedAdFile(string path)
        {
            return BuiltInAdExtensions.Contains(System.IO.Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);
        }

        private void ApplyInitialBounds()
        {
            var config = GetConfig();
            // A saved position is clamped onto visible screens; without one, the window goes to
            // the primary screen's bottom-right corner.
            if (TryRestoreWindowBounds(config))
            {
                ClampIntoWorkingArea();
            }
            else
            {
                PositionBottomRight();
            }
        }

        private bool TryRestoreWindowBounds(FishWidgetConfig config)
        {
            // Both coordinates are required; size is not touched here.
            if (!config.LastLeft.HasValue || !config.LastTop.HasValue)
                return false;

            this.Left = config.LastLeft.Value;
            this.Top = config.LastTop.Value;
            return true;
        }

        private void SaveWindowBounds(bool persist)
        {
            // Skipped while config is being applied, before load, and when minimized or maximized,
            // so only Normal-state geometry is stored.
            if (isApplyingConfig || !this.IsLoaded || this.WindowState != WindowState.Normal)
                return;

            var config = GetConfig();
            config.LastLeft = this.Left;
            config.LastTop = this.Top;
            // The same rounded rendered size goes into both Last* and Default*, so the default
            // follows the most recent size. For example, a render width of 480.6 stores 481.
            var renderWidth = Math.Round(WindowHelper.GetRenderWidth(this));
            var renderHeight = Math.Round(WindowHelper.GetRenderHeight(this));
            config.LastWidth = renderWidth;
            config.LastHeight = renderHeight;
            config.DefaultWidth = renderWidth;
            config.DefaultHeight = renderHeight;
            if (persist)
                Program.CurrentApp.publicSaveConfig();
        }

        private void PositionBottomRight()
        {
            var workArea = GetPrimaryWorkingArea();
            // Uses the assigned Width and Height. For example, a work area whose right edge is
            // 1920 with Width 400 gives Left 1520.
            this.Left = workArea.Right - this.Width;
            this.Top = workArea.Bottom - this.Height;
            ClampIntoWorkingArea();
        }

        internal void RecoverVisibleBounds()
        {
            // Only acts on a loaded window in Normal state.
            if (!this.IsLoaded || this.WindowState != WindowState.Normal)
                return;

            ClampIntoWorkingArea();
            SaveWindowBounds(false);
        }

        private void ClampIntoWorkingArea()
        {
            // Does nothing until the window has a presentation source or has loaded.
            if (!this.IsLoaded && PresentationSource.FromVisual(this) == null)
                return;

            // Collects every screen's working area converted to device-independent units, so the
            // window can be kept on whichever monitor it overlaps.
            var workingAreas = System.Windows.Forms.Screen.AllScreens
                .Select(screen => WindowHelper.DeviceRectToDip(this, screen.WorkingArea))
                .ToArray();
            var currentRect = new Rect(this.Left, this.Top, WindowHelper.GetRenderWidth(this), WindowHelper.GetRenderHeight(this));
            var restoredRect = ArrangeLayoutHelper.Restore(
                new[] { currentRect },
                workingAreas,
                1,
                1,
                Math.Max(1, this.MinWidth))[0];
            this.Width = restoredRect.Width;
            this.Height = restoredRect.Height;
            this.Left = restoredRect.Left;
            this.Top = restoredRect.Top;
        }

        private System.Windows.Rect GetPrimaryWorkingArea()
        {
            var screen = System.Windows.Forms.Screen.PrimaryScreen;
            // Falls back to SystemInformation.WorkingArea when there is no primary screen.
            var deviceWorkingArea = screen?.WorkingArea ?? System.Windows.Forms.SystemInformation.WorkingArea;
            return WindowHelper.DeviceRectToDip(this, deviceWorkingArea);
        }

        private FishWidgetConfig GetConfig()
        {
            // Creates the section on first use, so every later read and write goes to the same
            // shared object.
            App.Config.FishWidget = App.Config.FishWidget ?? new FishWidgetConfig();
            return App.Config.FishWidget;
        }

        private void UpdateHotKeyTip()
        {
            var config = GetConfig();
            config.Normalize();
            hotKeyTipTextBlock.Text = FormatText(
                "FishHotKeyTipFormat",
                "Press {0} to show cover, or {1} to close this page. Change keys in Settings.",
                config.BossDisguiseHotKey.Description,
                config.BossCloseHotKey.Description);
        }

        /// <summary>
        /// Uses the fallback when the resource value is null, empty or whitespace.
        /// </summary>
        private static string GetText(string key, string fallback)
        {
            var text = LanguageHelper.GetResourceValue(key);
            return string.IsNullOrWhiteSpace(text) ? fallback : text;
        }

        private static string FormatText(string key, string fallback, params object[] args)
        {
            var format = GetText(key, fallback);
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                // If a localized format does not fit the arguments, for example because it
                // references {2} when only two are given, the fallback format is used instead.
                return string.Format(fallback, args);
            }
        }

        private static string? NormalizeUrl(string? rawUrl)
        {
            if (string.IsNullOrWhiteSpace(rawUrl))
                return null;

            var url = rawUrl.Trim();
            if (url.StartsWith("www.", StringComparison.OrdinalIgnoreCase))
            {
                url = "https://" + url;
            }
            else if (!Regex.IsMatch(url, @"^[a-z][a-z0-9+\-.]*://", RegexOptions.IgnoreCase) && url.Contains("."))
            {
                url = "https://" + url;
            }

            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return null;

            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeFile)
                return null;

            return uri.AbsoluteUri;
        }

        /// <summary>
        /// Returns existing file paths as they are, converts file URIs to local paths, and returns
        /// null for anything else, such as pack URIs.
        /// </summary>
        private static string? TryGetLocalPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return null;

            if (File.Exists(path))
                return path;

            if (Uri.TryCreate(path, UriKind.Absolute, out var uri) && uri.IsFile)
                return uri.LocalPath;

            return null;
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element, so clicks inside a button's template
        /// also count as on the button.
        /// </summary>
        private static bool IsFromInteractiveControl(System.Windows.DependencyObject? source)
        {
            while (source != null)
            {
                if (source is System.Windows.Controls.Primitives.ButtonBase || source is System.Windows.Controls.TextBox)
                    return true;

                source = System.Windows.Media.VisualTreeHelper.GetParent(source);
            }

            return false;
        }

        private static bool IsValidSize(double? value)
        {
            // Accepts only finite sizes of at least 320.
            return value.HasValue && value.Value >= 320 && !double.IsNaN(value.Value) && !double.IsInfinity(value.Value);
        }

        private static double Clamp(double value, double min, double max)
        {
            // An inverted range or NaN input yields min; otherwise the value is limited to [min,
            // max].
            if (max < min)
                return min;
            if (double.IsNaN(value))
                return min;
            return Math.Max(min, Math.Min(max, value));
        }
    }
}
