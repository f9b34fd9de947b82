/*
 * Backs the settings window with bindable state and commands for tab click reporting, auto-start,
 * the icon font, the wallpaper cache, language, global hot keys, the complaint and feedback
 * sub-forms and the about page. Most commands read or write the shared App.Config and
 * App.SystemInfo objects, then persist them through publicSaveConfig or HotKeyHelper.SaveHotKey.
 * Editing a hot key takes two steps: ModifyGlobalHotkeyCommand stores which hot key is being
 * edited, and each key event then builds, registers and saves a HotKeyItem under that name.
 * Clearing the wallpaper cache first drops preview references in every open window and resets the
 * wallpaper config. Only then does it delete the cache folder on a worker thread and recompute the
 * folder's size.
 */
using Netpower.Models;
using Netpower.Models.App;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Languages.Models;
using SuperDesktop.Mvvm;
using System.Windows.Forms;
using SuperDesktop.Views;
using System.Windows;
using System.Windows.Media;
using Netpower.AppBase;
using Netpower.Qh360Sdk.Models;
using GlobalHotKey;
using System.Configuration.Assemblies;
using Netpower.AppBase.FakeUser;
using SuperDesktop.Utils;
using System.Diagnostics.PerformanceData;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Drawing.Drawing2D;
using SuperDesktop.UI;

using Netpower.Analysis;
namespace SuperDesktop.ViewModels
{
    public sealed class SettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// -1 means no tab is selected yet, so the first real selection, even index 0, counts as a
        /// change and gets reported.
        /// </summary>
        private int selectedPageIndex = -1;
        public RelayCommand ToggleAutoStartCommand { get; set; }
        public RelayCommand ChangeIconFontCommand { get; set; }
        public RelayCommand RestoreIconFontCommand { get; set; }
        public RelayCommand ClearWallpaperCachesCommand { get; set; }
        public RelayCommand OpenWebsiteCommand { get; }
        public RelayCommand OpenEmailCommand { get; }
        public RelayCommand OpenPolicyCommand { get; }
        public RelayCommand OpenProtocolCommand { get; }


        public ICommand LanguageChangedCommand { get; set; }
        /// <summary>
        /// 快捷键
        /// </summary>
        public ICommand KeyboadHotKeyCommand { get; set; }
        /// <summary>
        /// 全局热键
        /// </summary>
        public ICommand ModifyGlobalHotkeyCommand { get; set; }

        public ICommand LoadedCommnad { get; set; }


        /// <summary>
        /// 当前选中页面Index
        /// </summary>
        public int SelectedPageIndex
        {
            get => selectedPageIndex;
            set
            {
                // The early return stops a repeated assignment of the same index from sending a
                // second tab-click report.
                if (selectedPageIndex == value) return;
                Set(nameof(SelectedPageIndex), ref selectedPageIndex, value);
                // 页面：基础设置/整理设置/壁纸设置/意见反馈/关于
                var page = value switch
                {
                    0 => "基础设置",
                    1 => "整理设置",
                    2 => "壁纸设置",
                    4 => "意见反馈",
                    6 => "关于",
                    _ => null
                };
                // Indices 3 and 5, and any index outside the switch, map to null and are not
                // reported. For example, setting 2 reports the third tab with index 2.
                if (page != null)
                    SDTrackHelper.ReportSettingsTabClick(page, value, "settings_window");
            }
        }

        private bool autoStart;
        public bool AutoStart
        {
            get => autoStart;
            private set => Set(nameof(AutoStart), ref autoStart, value);
        }
        private string wallpaperCachesSize;
        public string WallpaperCachesSize
        {
            get => wallpaperCachesSize;
            set => Set(nameof(WallpaperCachesSize), ref wallpaperCachesSize, value);
        }
        private bool wallpaperCachesClearing;
        public bool WallpaperCachesClearing
        {
            get => wallpaperCachesClearing;
            set => Set(nameof(WallpaperCachesClearing), ref wallpaperCachesClearing, value);
        }
        //渠道后缀，根据当前发布平台填充
        public string ChannelSuffix { get; }

        private ComplaintViewModel _complaintViewModel;
        public ComplaintViewModel ComplaintViewModel
        {
            get { return _complaintViewModel; }
            set
            {
                _complaintViewModel = value;
                RaisePropertyChanged("ComplaintViewModel");
            }
        }
        private FeedbackViewModel feedbackViewModel;
        public FeedbackViewModel FeedbackViewModel
        {
            get { return feedbackViewModel; }
            set
            {
                if (Equals(value, feedbackViewModel)) return;
                feedbackViewModel = value;
                RaisePropertyChanged(nameof(FeedbackViewModel));
            }
        }

        string _keyBoardHotKey;
        /// <summary>
        /// 当前修改的快捷键标识
        /// </summary>
        public string KeyBoardHotKey
        {
            get { return _keyBoardHotKey; }
            set
            {
                _keyBoardHotKey = value;
                RaisePropertyChanged("KeyBoardHotKey");
            }
        }
        private string fileSearchhotkey;
        public string FileSearchHotKey
        {
            get => fileSearchhotkey;
            set
            {
                fileSearchhotkey = value;
                RaisePropertyChanged(nameof(FileSearchHotKey));
            }
        }
        /// <summary>
        /// Holds the constant text "FileSearchHotKey", and no shown code ever reassigns it.
        /// RefreshTips raises a change for it only so that bindings on it are evaluated again.
        /// </summary>
        private string fileSearchtips = nameof(FileSearchHotKey);
        public string FileSearchTips
        {
            get
            {
                return fileSearchtips;
                
            }
        }



        /// <summary>
        /// Copies the stored description of the hot key named FileSearchHotKey into the bound
        /// property. Entries with any other HotKeyName are skipped.
        /// </summary>
        public void LoadedCommnadExecute()
        {
            foreach (var item in App.SystemInfo.HotKeys)
            {
                switch (item.HotKeyName)
                {
                    case nameof(FileSearchHotKey):
                        FileSearchHotKey = item.HotKeyDescription;
                        break;
                }
            }
        }
        #region 关于
        /// <summary>
        /// 官网信息
        /// </summary>
        public string Website => "https://www.appvendor.example";
        /// <summary>
        /// 联系邮箱信息
        /// </summary>
        public string Email => "windows-support@appvendor.example";
        /// <summary>
        /// 隐私政策
        /// </summary>
        public string Policy => "https://www.appvendor.example/moreapps/privacy_policy/superDesktop/policy_cn.html";
        /// <summary>
        /// 服务协议
        /// </summary>
        public string Protocol => "https://www.appvendor.example/moreapps/privacy_policy/windows.torlavex.superdesktop/protocol_other_cn.html";
        /// <summary>
        /// 开发商
        /// </summary>
        public string Developer => "Example Software Co.Ltd.";
        /// <summary>
        /// Field initializers query the installer once, when the view model is built. Later changes
        /// made outside this class are not seen until a new instance is created.
        /// </summary>
        private bool _IsOpenDrainage = NPService.NPServiceInstaller.GetServiceState();
        /// <summary>
        ///  NP服务是否启用
        /// </summary>
        public bool IsOpenDrainage 
        {
            get { return _IsOpenDrainage; }
            set
            {
                _IsOpenDrainage = value;
                // The getter is read after the field has been assigned, so the installer receives
                // the new value before the change notification goes out.
                NPService.NPServiceInstaller.SetServiceState(IsOpenDrainage);
                RaisePropertyChanged("IsOpenDrainage");
            }
        }

        /// <summary>
        /// The install check uses the fixed identifier string and the current platform name, and is
        /// only evaluated when the view model is built.
        /// </summary>
        private bool _isInstallNPService = NPService.NPServiceInstaller.IsInstalled("windows.torlavex.superdesktop", GeneralHelper.Platform.ToString());
        /// <summary>
        ///  是否下载安装NP服务
        /// </summary>
        public bool IsInstallNPService
        {
            get { return _isInstallNPService; }
            set
            {
                _isInstallNPService = value;
                RaisePropertyChanged("IsInstallNPService");
            }
        }
        #endregion
        public SettingsViewModel()
        {

            // The status flag passed to ClearAction is not used. Each reset replaces the sub view
            // model with a fresh one and wires the same reset method again, so every later submit
            // also starts from a blank form.
            ComplaintViewModel = new ComplaintViewModel()
            {
                ClearAction = (status) => ResetComplaint(status)
            };
            FeedbackViewModel = new FeedbackViewModel()
            {
                ClearAction = () => {//点击提交之后清空所有视图数据
                    ResetFeedback();
                }
            };
            // Computed once from the platform in the app info. The property has no setter, so it
            // stays fixed for this instance.
            ChannelSuffix = PublishPlatformEx.GetPaymentSuffix(AppManager.Current.AppInfo.Platform);
            ToggleAutoStartCommand = new RelayCommand(ToggleAutoStart);
            ChangeIconFontCommand = new RelayCommand(ChangeIconFont);
            RestoreIconFontCommand = new RelayCommand(RestoreIconFont);
            ClearWallpaperCachesCommand = new RelayCommand(ClearWallpaperCaches);
            OpenWebsiteCommand = new RelayCommand(() => ExplorerHelper.Execute(Website));
            OpenEmailCommand = new RelayCommand(() => ExplorerHelper.Execute("mailto:windows-support@appvendor.example?subject=超级桌面"));
            OpenPolicyCommand = new RelayCommand(() => ExplorerHelper.Execute(Policy));
            OpenProtocolCommand = new RelayCommand(() => ExplorerHelper.Execute(Protocol));
            // Unlike the other commands, this one is built from the MvvmLight RelayCommand. Its
            // second argument, keepTargetAlive, is false, so the command does not keep this view
            // model alive through its delegate.
            LanguageChangedCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand<LanguageInfo>(LanguageChanged, false);
            KeyboadHotKeyCommand = new RelayCommand<System.Windows.Input.KeyEventArgs>(KeyboadHotKey);
            ModifyGlobalHotkeyCommand = new RelayCommand<string>(ModifyGlobalHotkeyCommandExecute);
            LoadedCommnad = new RelayCommand(LoadedCommnadExecute);
        }
        private void LanguageChanged(LanguageInfo language)
        {
            // The language is switched first and the config saved afterwards, so the saved config
            // reflects the new language. If no app instance exists, the save is skipped.
            LanguageHelper.SetLanguage(language.ShortCode);
            Program.CurrentApp?.publicSaveConfig();
        }
        /// <summary>
        /// 重置投诉中心
        /// </summary>
        /// <param name="status"></param>
        private void ResetComplaint(bool status)
        {
            ComplaintViewModel = new ComplaintViewModel()
            {
                ClearAction = ResetComplaint
            };
        }

        private void ResetFeedback()
        {
            FeedbackViewModel = new FeedbackViewModel()
            {
                ClearAction = ResetFeedback
            };
        }

        /// <summary>
        /// 检测开机自启动
        /// </summary>
        public async void CheckAutoStart()
        {
            // This is async void, so callers cannot await it. App.Config.IsStartup updates only
            // after the asynchronous check finishes.
            App.Config.IsStartup = await AutoStartHelper.IsAutoStartAsync();
        }
        /// <summary>
        /// 切换开机自启动
        /// </summary>
        private async void ToggleAutoStart()
        {
            // The target is the opposite of the value in config. For example, IsStartup true gives
            // a target of false, and that case needs the user's confirmation before anything
            // changes.
            bool targetAutoStart = !App.Config.IsStartup;
            GeneralHelper.ReportButtonClickEvent("基础设置", targetAutoStart ? "设置开机自启" : "取消开机自启");
            if (!targetAutoStart && !ConfirmDisableAutoStart())
            {
                // The user cancelled, but a bound toggle may already show the new state. Raising
                // the change makes it read IsStartup again and switch back to true.
                App.Config.RaisePropertyChanged("IsStartup");
                return;
            }

            await AutoStartHelper.SetAutoStartAsync(targetAutoStart);
            // Turning auto-start off also clears StartWithoutOpenMain, so that option cannot stay
            // on without auto-start.
            if (!targetAutoStart)
                App.Config.StartWithoutOpenMain = false;
            // Reads the real state back rather than trusting targetAutoStart, so the config
            // matches what SetAutoStartAsync actually achieved.
            CheckAutoStart();
        }

        private bool ConfirmDisableAutoStart()
        {
            // The dialog is owned by whichever window is active. If no window is active, Owner is
            // null.
            var dialog = new DisableAutoStartConfirmDialog
            {
                Owner = Program.CurrentApp?.Windows.OfType<Window>().FirstOrDefault(window => window.IsActive)
            };
            // ShowDialog returns a nullable bool, so closing the dialog, which gives false or
            // null, is treated as a refusal.
            return dialog.ShowDialog() == true;
        }
        /// <summary>
        /// 异步统计壁纸缓存大小
        /// </summary>
        public void CalcWallpaperCachesSize()
        {
            // Fire-and-forget. The folder walk runs on the thread pool, and WallpaperCachesSize is
            // assigned from that thread once the walk ends.
            Task.Run(() =>
            {
                double size = GetWallpaperCachesSize();
                WallpaperCachesSize = $"{size} MB";
            });
        }
        /// <summary>
        /// 清理壁纸缓存
        /// </summary>
        private async void ClearWallpaperCaches()
        {
            // Reads the backing field to refuse a second clear while one is still running. The
            // finally block resets the flag even if a step throws.
            if (wallpaperCachesClearing) return;

            GeneralHelper.ReportButtonClickEvent("壁纸设置", "清理缓存");
            WallpaperCachesClearing = true;
            try
            {
                // Runs on the calling thread before the worker starts, so views and config have
                // let go of wallpaper images before any file is deleted.
                ResetWallpaperCacheState();
                double size = await Task.Run(() =>
                {
                    ClearWallpaperCacheDirectory();
                    return GetWallpaperCachesSize();
                });
                WallpaperCachesSize = size > 0 ? "0 MB" : $"{size} MB";
            }
            finally
            {
                WallpaperCachesClearing = false;
            }
        }

        private static void ResetWallpaperCacheState()
        {
            // Previews are released and the live desktop view is hidden before the config is
            // reset, so no view keeps showing the cached wallpaper.
            ReleaseWallpaperPreviewReferences();
            Program.CurrentApp?.HideLiveDesktopView();

            App.Config.AutoSetWallpaperOnStart = false;
            // Replaces the wallpaper with an empty WallpaperInfo, and the save below writes that
            // to disk.
            App.Config.Wallpaper = new WallpaperInfo();

            ConfigBackup.Instance.GUID = null;
            ConfigBackup.Instance.WhethErenableWallpaper = false;
            Program.CurrentApp?.publicSaveConfig();

            // Collecting, waiting for finalizers, then collecting again also reclaims objects
            // freed by those finalizers, so the released previews are gone before the folder
            // delete.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        private static void ReleaseWallpaperPreviewReferences()
        {
            // The current wallpaper and the custom wallpapers are released first. A null
            // CustomWallpapers list is treated as empty.
            App.Config.Wallpaper?.ReleasePreview();

            foreach (var item in App.Config.CustomWallpapers ?? Enumerable.Empty<WallpaperInfo>())
            {
                item.ReleasePreview();
            }

            // The same WallpaperView can appear in both the visual and the logical tree. The set
            // makes sure ResetAfterWallpaperCacheCleared runs once per view.
            var views = new HashSet<WallpaperView>();
            foreach (var window in System.Windows.Application.Current.Windows.OfType<Window>())
            {
                foreach (var view in FindVisualChildren<WallpaperView>(window))
                {
                    views.Add(view);
                }

                foreach (var view in FindLogicalChildren<WallpaperView>(window))
                {
                    views.Add(view);
                }
            }

            foreach (var view in views)
            {
                view.ResetAfterWallpaperCacheCleared();
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree. A matching child is yielded before its own
        /// descendants, and a null parent yields nothing.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) yield break;

            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T typedChild) yield return typedChild;

                foreach (var descendant in FindVisualChildren<T>(child))
                    yield return descendant;
            }
        }

        private static IEnumerable<T> FindLogicalChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) yield break;

            // LogicalTreeHelper.GetChildren can return plain objects such as strings. Only
            // DependencyObject children are searched further.
            foreach (var child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is T typedChild) yield return typedChild;
                if (child is DependencyObject dependencyObject)
                {
                    foreach (var descendant in FindLogicalChildren<T>(dependencyObject))
                        yield return descendant;
                }
            }
        }

        private static void ClearWallpaperCacheDirectory()
        {
            // A missing folder means there is nothing to clear. Otherwise one recursive delete is
            // tried first, and the return skips the fallback when it succeeds.
            if (!Directory.Exists(App.WallpaperDirPath)) return;

            try
            {
                Directory.Delete(App.WallpaperDirPath, true);
                return;
            }
            catch
            {
            }

            // Fallback path. Each file has its attributes reset to Normal so that read-only files
            // can be removed. Any file that still fails is left in place and the loop continues.
            foreach (string file in Directory.EnumerateFiles(App.WallpaperDirPath, "*", SearchOption.AllDirectories))
            {
                try
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
                catch
                {
                }
            }

            // A child's path is always longer than its parent's, so sorting by length, longest
            // first, empties the deepest folders first. The non-recursive delete only removes
            // folders that are already empty.
            foreach (string dir in Directory.EnumerateDirectories(App.WallpaperDirPath, "*", SearchOption.AllDirectories)
                                             .OrderByDescending(path => path.Length))
            {
                try
                {
                    Directory.Delete(dir, false);
                }
                catch
                {
                }
            }

            try
            {
                // Last, the root itself is removed. This fails silently if any file or subfolder
                // survived.
                Directory.Delete(App.WallpaperDirPath, false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 计算缓存大小
        /// </summary>
        /// <returns></returns>
        private static double GetWallpaperCachesSize()
        {
            double size = 0;
            // Returns 0 when the folder does not exist. The size covers files in all subfolders.
            DirectoryInfo directoryInfo = new DirectoryInfo(App.WallpaperDirPath);
            if (directoryInfo.Exists)
            {
                var file = directoryInfo.EnumerateFiles("*", SearchOption.AllDirectories);
                foreach (FileInfo f in file)
                {
                    size += f.Length;
                }
                // Converts bytes to megabytes, rounded to two places. For example, 3,670,016 bytes
                // / 1,048,576 gives 3.5.
                size = size / 1048576.0;//1024 * 1024
                size = Math.Round(size, 2);
            }
            return size;
        }


        /// <summary>
        /// 字体改变
        /// </summary>
        private void ChangeIconFont()
        {
            GeneralHelper.ReportButtonClickEvent("整理设置", "更改字体");
            using (FontDialog fontDlg = new FontDialog())
            {
                fontDlg.ShowHelp = false;
                fontDlg.ShowEffects = false;
                fontDlg.AllowVerticalFonts = false;
                // The dialog opens on the current configured font and size. Nothing changes unless
                // the user confirms with OK.
                fontDlg.Font = new System.Drawing.Font(App.Config.IconFont, (float)App.Config.IconFontSize);
                if (fontDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    App.Config.IconFont = fontDlg.Font.Name;
                    // The size is rounded to two decimals before it is stored. For example, 10.125
                    // is stored as 10.12 or 10.13, following Math.Round's default midpoint rule.
                    App.Config.IconFontSize = Math.Round(fontDlg.Font.Size, 2);
                    RefreshFont();//刷新
                }
            }
        }
        /// <summary>
        /// 字体还原
        /// </summary>
        private void RestoreIconFont()
        {
            GeneralHelper.ReportButtonClickEvent("壁纸设置", "还原默认字体");
            // Resets both values to the system icon font, then refreshes the open shells just as
            // ChangeIconFont does.
            App.Config.IconFont = SystemFonts.IconFontFamily.Source;
            App.Config.IconFontSize = SystemFonts.IconFontSize;
            RefreshFont();//刷新
        }
        private void RefreshFont()
        {
            // For each ShellView inside every open MainView, this gives keyboard focus and forces
            // a layout pass so the font from config is applied.
            foreach (var wnd in Program.CurrentApp.Windows.OfType<MainView>())
            {
                foreach (var shell in wnd.FindVisualChildren<ShellView>())
                {
                    System.Windows.Input.Keyboard.Focus(shell);
                    shell.Focus();
                    shell.UpdateLayout();
                }
            }

        }


        /// <summary>
        /// 快捷键
        /// </summary>
        private void KeyboadHotKey(System.Windows.Input.KeyEventArgs e)
        {
            // Modifier keys are recognized by name. For example, LeftShift contains "Shift" and
            // LWin contains "Win", so pressing one on its own only logs it and waits for a real
            // key.
            bool isModifierKey = e.Key.ToString().Contains("Alt") || e.Key.ToString().Contains("Shift") || e.Key.ToString().Contains("Ctrl") || e.Key.ToString().Contains("Win");
            if (isModifierKey)
            {
                Console.WriteLine(e.Key.ToString());
            }
            else
            {
                // If GetModifierText returns null, the item is still saved, but with an empty
                // description, and FileSearchHotKey is not updated.
                var modifierText = KeyboardHelper.GetModifierText(Keyboard.Modifiers);
                string hotKeyDescription = String.Empty;
                if (modifierText != null)
                {
                    // The description text is built as the modifier text followed by the key name.
                    // Only the file search entry updates its bound property here.
                    switch (KeyBoardHotKey)
                    {//根据快捷键的值来设置快捷键的描述
                        case nameof(FileSearchHotKey):
                            FileSearchHotKey = $"{modifierText}{e.Key}";
                            break;
      
                    }
                    hotKeyDescription= $"{modifierText}{e.Key}";

                }
                // HotKeyName comes from KeyBoardHotKey, so ModifyGlobalHotkeyCommandExecute must
                // have run first. Otherwise the item is stored under a null name.
                var hotKeyItem = new HotKeyItem
                {
                    Key = e.Key,
                    Modifiers = Keyboard.Modifiers,
                    HotKeyDescription = hotKeyDescription,
                    HotKeyName = KeyBoardHotKey
                };
                // The old binding is removed and unregistered before the new one is added, so at
                // most one item per name is kept in the list.
                var oldHotKey = App.SystemInfo.HotKeys.FirstOrDefault(t => t.HotKeyName.Equals(KeyBoardHotKey));
                if (oldHotKey != null)
                {
                    //重新注册热键
                    App.SystemInfo.HotKeys.Remove(oldHotKey);
                    HotKeyHelper.UnregisterHotKey(oldHotKey);
                }
                App.SystemInfo.HotKeys.Add(hotKeyItem);
                // If registration throws, the error is swallowed and the conflict mark stays, but
                // the new item is still kept and saved below.
                try
                {
                    HotKeyHelper.RegisterHotKey(hotKeyItem);
                    //移除快捷键冲突标记
                    App.ConflictingHotkeys.Remove(hotKeyItem.HotKeyName);
                }
                catch (Exception)
                {
                }
                // The whole list is saved, not just the changed item. Tips are refreshed
                // afterwards so bindings pick up the new state.
                HotKeyHelper.SaveHotKey(App.SystemInfo.HotKeys);
                RefreshTips();
            }


        }

        /// <summary>
        /// 更改热键，参数 快捷键对应标识
        /// </summary>
        public void ModifyGlobalHotkeyCommandExecute(string Hotkey)
        {
            // Only records which hot key the next key event applies to. Registration and saving
            // happen later, in KeyboadHotKey.
            KeyBoardHotKey = Hotkey;

        }
        public void RefreshTips() 
        {
            RaisePropertyChanged(nameof(FileSearchTips));
        }
    }
}
