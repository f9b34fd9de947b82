/*
 * Keeps the desktop's shell views: one shared main view plus groups of desktop and folder-backed
 * views, with commands for shutdown, the hidden-desktop context menu and showing icons.
 * InitArrangeInfos rebuilds the main view's settings and the groups from App.Config, points each
 * arrange rule at its saved target view, then starts the desktop watchers. LoadShellItemsAsync
 * reads Groups, so it only loads group views added before it runs. It loads every view, moves
 * items from the main view back into desktop views that need recovery, may run arranging, and
 * saves the config when something changed. MapShellViewModel mirrors one directory's entries and
 * keeps them current through a FileSystemWatcher whose events are replayed on the UI dispatcher.
 */
using Netpower.Common.Caches;
using Netpower.Analysis.Models;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.Mvvm;
using SuperDesktop.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace SuperDesktop.ViewModels
{
    public sealed class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared instance, created when the type is first used; the constructor is still public,
        /// so any other instance would be separate from this one.
        /// </summary>
        public static MainViewModel Instance { get; } = new();

        public RelayCommand ShutdownCommand { get; }
        public RelayCommand ShowMenuCommand { get; }
        public RelayCommand ShowIconsCommand { get; }

        /// <summary>
        /// Forwards a static on DesktopShellViewModel, so every MainViewModel sees the same main
        /// view object.
        /// </summary>
        public DesktopShellViewModel MainBox => DesktopShellViewModel.MainBox;
        public ObservableCollection<GroupViewModel> Groups { get; }
        /// <summary>
        /// Rebuilt on each read: MainBox first, then each group's views in group order, so the
        /// sequence follows the current contents of Groups.
        /// </summary>
        public IEnumerable<ShellViewModel> ShellViews => new DesktopShellViewModel[] { MainBox }.Concat(Groups.SelectMany(x => x.ShellViews));
        public IEnumerable<DesktopShellViewModel> DesktopShellViews => ShellViews.OfType<DesktopShellViewModel>();
        public IEnumerable<MapShellViewModel> MapShellViews => ShellViews.OfType<MapShellViewModel>();

        /// <summary>
        /// Starts true, so icons count as shown until HideIcons runs.
        /// </summary>
        private bool iconsVisible = true;
        public bool IconsVisible { get => iconsVisible; set => Set(ref iconsVisible, value); }

        /// <summary>
        /// Starts true and is only cleared in LoadShellItemsAsync's finally block, so the view
        /// model reads as arranging from construction until the first load ends.
        /// </summary>
        private bool isArranging = true;
        public bool IsArranging { get => isArranging; set => Set(ref isArranging, value); }

        public ArrangeViewModel Arrange { get; } = new();
        public VipInfoViewModel VipInfo { get; } = new();
        public WebLoginViewModel WebLogin { get; } = new();

        public MainViewModel()
        {
            Groups = new ObservableCollection<GroupViewModel>();
            // Only DesktopShellViews is announced when groups are added or removed; ShellViews and
            // MapShellViews get no notification here, and edits inside a group's own ShellViews
            // raise nothing.
            Groups.CollectionChanged += (sender, e) => RaisePropertyChanged(nameof(DesktopShellViews));
            ShutdownCommand = new RelayCommand(ExplorerHelper.ShutdownWindows);
            ShowMenuCommand = new RelayCommand(ShellContextMenu.ShowForHiddenDesktop);
            ShowIconsCommand = new RelayCommand(ShowIcons);
        }

        public void ShowIcons()
        {
            IconsVisible = true;
            Program.CurrentApp.ShowWidgetRootView();
        }
        /// <summary>
        /// Clears the flag and hides the widget root view, then, unless the user opted out earlier,
        /// shows a one-time hint on the UI thread.
        /// </summary>
        public void HideIcons()
        {
            IconsVisible = false;
            Program.CurrentApp.HideWidgetRootView();
            if (!App.Config.NotPromptShowIconsAgain)
            {
                // Invoke blocks the caller until the modal dialog closes, so the opt-out choice is
                // stored before HideIcons returns.
                Program.CurrentApp.Dispatcher.Invoke(() =>
                {
                    var msgBox = new MsgBoxDialog { ShowNotPromptAgain = true, ShowCancel = false };
                    msgBox.ShowDialog(LanguageHelper.GetResourceValue("L_Ui_DoubleClickAgainOrRightClickTo"));
                    // Whatever the user chose in the dialog is written back, so once the box is
                    // ticked later calls skip the prompt.
                    App.Config.NotPromptShowIconsAgain = msgBox.NotPromptAgain;
                });
            }
        }

        /// <summary>
        /// Sets IsArranging for the whole load and clears it in finally even when a step throws;
        /// the config is saved only after that, and only when loading succeeded and recovery
        /// changed something.
        /// </summary>
        internal async Task LoadShellItemsAsync()
        {
            IsArranging = true;
            bool saveRecoveredState = false;
            try
            {
                // With the RawDesktop skin nothing is loaded, recovered or saved.
                if (App.Config.ArrangeSkin != ArrangeSkin.RawDesktop)
                {
                    // MainBox is left out because it is the source that items are recovered from.
                    var desktopViews = DesktopShellViews.Where(x => x != MainBox).ToArray();
                    // Copies each view's sort dictionary before loading, keyed case-insensitively
                    // by file path; the copies are used both to find items to recover and to
                    // restore each recovered view's order afterwards.
                    var savedOrders = desktopViews.ToDictionary(x => x, x => new Dictionary<string, int>(x.ShellItemsSortDic, StringComparer.OrdinalIgnoreCase));
                    // The Length check matters: with no group desktop views, All would return true
                    // for an empty array.
                    bool allRecordsMissing = desktopViews.Length > 0 && desktopViews.All(x => x.DesktopItems == null);
                    bool loadFailed = false;
                    // Reverse puts group views before MainBox, which is first in ShellViews. A
                    // failing view is logged and flagged, but the remaining views still load.
                    foreach (var view in ShellViews.Reverse().ToArray())
                    {
                        try
                        {
                            await view.LoadItemsAsync();
                        }
                        catch (Exception ex)
                        {
                            loadFailed = true;
                            DesktopShellViewModel.WriteArrangeDebugLog($"MainViewModel load shell view failed title={view.Title}, type={ex.GetType().FullName}, message={ex.Message}");
                        }
                    }
                    bool damagedRecords = desktopViews.Any(x => x.NeedsDesktopItemRecovery);
                    var recoveredViews = new HashSet<DesktopShellViewModel>();
                    // For each loaded view flagged for recovery, MainBox items with an empty
                    // FolderID whose path was in that view's saved order are added to it. For
                    // example, saved key "D:\notes.txt" matches an item at "d:\NOTES.TXT" because
                    // the dictionary ignores case.
                    foreach (var view in desktopViews.Where(x => x.HasLoadedItems && x.NeedsDesktopItemRecovery))
                    {
                        foreach (var item in MainBox.ShellItems.Where(x => x.FolderID == Guid.Empty && savedOrders[view].ContainsKey(x.FilePath)).ToArray())
                        {
                            view.AddNewItem(item);
                            // The set only receives views that actually got at least one item, and
                            // it drops duplicates.
                            recoveredViews.Add(view);
                        }
                    }
                    // The shortcut rule's target, when it needs recovery, takes every .lnk and
                    // .url item of MainBox with an empty FolderID; the extension check ignores
                    // case, so ".LNK" matches too.
                    var shortcutView = ArrangeRuleViewModel.Shortcut.TargetView;
                    if (shortcutView != MainBox && shortcutView.HasLoadedItems && shortcutView.NeedsDesktopItemRecovery)
                        foreach (var item in MainBox.ShellItems.Where(x => x.FolderID == Guid.Empty && new[] { ".lnk", ".url" }.Contains(System.IO.Path.GetExtension(x.FilePath), StringComparer.OrdinalIgnoreCase)).ToArray())
                        {
                            shortcutView.AddNewItem(item);
                            recoveredViews.Add(shortcutView);
                        }
                    // The pre-load sort order is written back before Reposition runs, so items are
                    // placed by their saved order; UpdateDesktopItems then runs last for each
                    // recovered view.
                    foreach (var view in recoveredViews)
                    {
                        view.ReplaceSavedSortOrder(savedOrders[view]);
                        view.Reposition(false);
                        view.UpdateDesktopItems();
                    }
                    // If every view lacked records and nothing failed, the current arrange rules
                    // are applied. Otherwise, one-key arranging runs only when there was no
                    // damage, no load failure and AutoUseArrangeOnStart is set.
                    if (allRecordsMissing && !loadFailed)
                    {
                        DesktopShellViewModel.ApplyCurrentArrangeRules();
                    }
                    else if (!damagedRecords && !loadFailed && App.Config.AutoUseArrangeOnStart) DesktopShellViewModel.OneKeyArrange(true);
                    bool removedMissing = false;
                    // The |= operator runs the removal on every view rather than stopping at the
                    // first true result; removedMissing ends true if any view removed items.
                    foreach (var view in desktopViews) removedMissing |= view.RemoveConfirmedMissingDesktopItems();
                    // Any load failure blocks the save, even if records were recovered.
                    saveRecoveredState = !loadFailed && (damagedRecords || allRecordsMissing || recoveredViews.Count > 0 || removedMissing);
                    DesktopShellViewModel.WriteArrangeDebugLog(
                        $"MainViewModel recovery finished damaged={damagedRecords}, recoveredViews={recoveredViews.Count}, completeDesktopSnapshot={MainBox.HasCompleteDesktopSnapshot}");
                }
            }
            finally { IsArranging = false; }
            // Runs after IsArranging has been reset, and only if the try block finished without an
            // exception.
            if (saveRecoveredState) Program.CurrentApp.publicSaveConfig();
        }

        /// <summary>
        /// Restores state in three separately guarded sections (main view, groups, rule targets),
        /// so a failure in one is reported and the next section still runs.
        /// </summary>
        public void InitArrangeInfos()
        {
            //主要视图
            try
            {
                // With no saved main view entry, MainBox keeps its current settings.
                var mainBoxItem = App.Config.MainBox;
                if (mainBoxItem != null)
                {
                    MainBox.IconSize = mainBoxItem.IconSize;
                    MainBox.SortMode = mainBoxItem.SortMode;
                    MainBox.ReverseSort = mainBoxItem.ReverseSort;
                    MainBox.AutoSort = mainBoxItem.AutoSort;
                    MainBox.IsManualLayout = mainBoxItem.IsManualLayout;
                    MainBox.ReplaceSavedSortOrder(mainBoxItem.ShellItemsSortDic);
                    MainBox.RestoreDesktopMonitorPositions(mainBoxItem.DesktopMonitorPositions);
                }
            }
            catch (Exception)
            {
                GeneralHelper.ReportException(new ExceptionEventParams { ClassName = nameof(MainViewModel), StackMsg = $"MainBox读取失败" });
            }

            //分组
            try
            {
                if (App.Config.Groups != null)
                {
                    foreach (var group in App.Config.Groups)
                    {
                        // Groups whose ShellViews are null or empty are skipped and never added to
                        // Groups.
                        if (group.ShellViews != null && group.ShellViews.Count > 0)
                        {
                            for (int j = 0; j < group.ShellViews.Count; j++)
                            {
                                var item = group.ShellViews[j];
                                ShellViewModel view;
                                // IsMapBox picks a directory-backed view built from DirectoryPath;
                                // otherwise a desktop view is built from the saved DesktopItems.
                                if (item.IsMapBox)
                                    view = new MapShellViewModel(item.DirectoryPath);
                                else
                                {
                                    view = new DesktopShellViewModel(item.DesktopItems);
                                }
                                view.ID = item.ID;
                                view.Title = item.Title;
                                view.IconSize = item.IconSize;
                                view.IsListView = item.IsListView;
                                view.SortMode = item.SortMode;
                                view.ReverseSort = item.ReverseSort;
                                view.AutoSort = item.AutoSort;
                                view.ReplaceSavedSortOrder(item.ShellItemsSortDic);
                                // Replaces the config entry in place with the live view model, so
                                // the group's list holds view models from then on.
                                group.ShellViews[j] = view;
                            }
                            // The catch wraps the whole loop, so an exception while building one
                            // group drops that group and every group after it.
                            Groups.Add(group);
                        }
                    }
                }
            }
            catch (Exception)
            {
                GeneralHelper.ReportException(new ExceptionEventParams { ClassName = nameof(MainViewModel), StackMsg = $"Groups读取失败" });
            }

            try
            {
                // Takes a snapshot after the groups are built; only desktop views are candidates,
                // so a rule can never target a map view. When no ID matches, TargetView becomes
                // null.
                var views = DesktopShellViews.ToArray();
                try
                {
                    ArrangeRuleViewModel.Folder.TargetView = views.FirstOrDefault(x => x.ID == App.Config.FolderArrageID);
                }
                catch (Exception)
                {
                    GeneralHelper.ReportException(new ExceptionEventParams { ClassName = nameof(MainViewModel), StackMsg = $"Folder.TargetView读取失败" });
                }
                try
                {
                    ArrangeRuleViewModel.Shortcut.TargetView = views.FirstOrDefault(x => x.ID == App.Config.ShortcutArrageID);
                }
                catch (Exception)
                {
                }
                try
                {
                    ArrangeRuleViewModel.Document.TargetView = views.FirstOrDefault(x => x.ID == App.Config.DocumentArrageID);
                }
                catch (Exception)
                {
                    GeneralHelper.ReportException(new ExceptionEventParams { ClassName = nameof(MainViewModel), StackMsg = $"Document.TargetView读取失败" });
                }
                try
                {
                    ArrangeRuleViewModel.Image.TargetView = views.FirstOrDefault(x => x.ID == App.Config.ImageArrageID);
                }
                catch (Exception)
                {
                    GeneralHelper.ReportException(new ExceptionEventParams { ClassName = nameof(MainViewModel), StackMsg = $"Image.TargetView读取失败" });
                }
                try
                {
                    ArrangeRuleViewModel.Video.TargetView = views.FirstOrDefault(x => x.ID == App.Config.VideoArrageID);
                }
                catch (Exception)
                {
                    GeneralHelper.ReportException(new ExceptionEventParams { ClassName = nameof(MainViewModel), StackMsg = $"Video.TargetView读取失败" });
                }
                try
                {
                    ArrangeRuleViewModel.Audio.TargetView = views.FirstOrDefault(x => x.ID == App.Config.AudioArrageID);
                }
                catch (Exception)
                {
                    GeneralHelper.ReportException(new ExceptionEventParams { ClassName = nameof(MainViewModel), StackMsg = $"Audio.TargetView读取失败" });
                }
                try
                {
                    ArrangeRuleViewModel.Compressed.TargetView = views.FirstOrDefault(x => x.ID == App.Config.CompressedArrageID);
                }
                catch (Exception)
                {
                    GeneralHelper.ReportException(new ExceptionEventParams { ClassName = nameof(MainViewModel), StackMsg = $"Compressed.TargetView读取失败" });
                }
                try
                {
                    ArrangeRuleViewModel.Other.TargetView = views.FirstOrDefault(x => x.ID == App.Config.OtherArrageID);
                }
                catch (Exception)
                {
                    GeneralHelper.ReportException(new ExceptionEventParams { ClassName = nameof(MainViewModel), StackMsg = $"Other.TargetView读取失败" });
                }
                try
                {
                    // Computer and RecycleBin fall back to MainBox's ID when their saved ID
                    // matches no view, so they always end up with some view's ID.
                    ShellItemViewModel.Computer.ArrangeID = (views.FirstOrDefault(x => x.ID == App.Config.ComputerArrageID) ?? MainBox).ID;
                }
                catch (Exception)
                {
                    GeneralHelper.ReportException(new ExceptionEventParams { ClassName = nameof(MainViewModel), StackMsg = $"Computer.ArrangeID读取失败" });
                }
                try
                {
                    ShellItemViewModel.RecycleBin.ArrangeID = (views.FirstOrDefault(x => x.ID == App.Config.RecycleBinArrageID) ?? MainBox).ID;
                }
                catch (Exception)
                {
                    GeneralHelper.ReportException(new ExceptionEventParams { ClassName = nameof(MainViewModel), StackMsg = $"RecycleBin.ArrangeID读取失败" });
                }
                try
                {
                    ShellItemViewModel.Computer.Visible = App.Config.ComputerIconVisible;
                }
                catch (Exception)
                {
                    GeneralHelper.ReportException(new ExceptionEventParams { ClassName = nameof(MainViewModel), StackMsg = $"Computer.Visible读取失败" });
                }
                try
                {
                    ShellItemViewModel.RecycleBin.Visible = App.Config.RecycleBinIconVisible;
                }
                catch (Exception)
                {
                    GeneralHelper.ReportException(new ExceptionEventParams { ClassName = nameof(MainViewModel), StackMsg = $"RecycleBin.Visible读取失败" });
                }
                // Starts watching only after every rule target is set.
                DesktopShellViewModel.StartWatchers();
            }
            catch (Exception)
            {
                GeneralHelper.ReportException(new ExceptionEventParams { ClassName = nameof(MainViewModel), StackMsg = $"DesktopShellViews读取失败" });
            }
        }
    }

    /// <summary>
    /// A shell view whose items are the entries of one directory, refreshed from file-system
    /// events.
    /// </summary>
    public sealed class MapShellViewModel : ShellViewModel
    {
        public MapShellViewModel(string dirPath)
        {
            IsMapBox = true;
            DirectoryPath = dirPath;
            Title = ExplorerHelper.GetDisplayName(dirPath);
            // The watcher is only created if the directory exists now; a directory created later
            // is not watched by this instance.
            InitWatcher(dirPath);
        }

        System.IO.FileSystemWatcher? watcher;

        private void InitWatcher(string dirPath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(dirPath) || !System.IO.Directory.Exists(dirPath))
                    return;
                watcher = new System.IO.FileSystemWatcher(dirPath);
                // Adds attribute changes to the default filter, so a change in a file's attributes
                // also raises Changed and reloads that item.
                watcher.NotifyFilter |= System.IO.NotifyFilters.Attributes;
                // Watcher events arrive on pool threads; each handler only queues work, so
                // ShellItems is changed on the UI dispatcher.
                watcher.Changed += (sender, e) => QueueWatcherAction(() =>
                {
                    var item = FindItem(ShellItems, e.FullPath);
                    item?.Load(e.FullPath);
                });
                watcher.Deleted += (sender, e) => QueueWatcherAction(() => ShellItems.Remove(FindItem(ShellItems, e.FullPath)!));
                // A rename whose old path is unknown is treated as a new entry at the new path.
                watcher.Renamed += (sender, e) => QueueWatcherAction(() =>
                {
                    var item = FindItem(ShellItems, e.OldFullPath);
                    if (item != null)
                        item.Load(e.FullPath);
                    else
                        AddNewItem(e.FullPath);
                });
                watcher.Created += (sender, e) => QueueWatcherAction(() => AddNewItem(e.FullPath));
                watcher.EnableRaisingEvents = true;
                // Disposes the watcher when the process exits.
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => DisposeFileSystemWatcher();
            }
            catch (Exception ex)
            {
                DesktopShellViewModel.WriteArrangeDebugLog($"MapShell watcher init failed dir={dirPath}, type={ex.GetType().FullName}, message={ex.Message}");
            }
        }

        /// <summary>
        /// Drops the action when there is no application dispatcher or it is shutting down.
        /// Otherwise it queues the action at Background priority, below input and rendering, and
        /// logs exceptions instead of letting them reach the dispatcher.
        /// </summary>
        private void QueueWatcherAction(Action action)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.HasShutdownStarted || dispatcher.HasShutdownFinished)
                return;

            dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    DesktopShellViewModel.WriteArrangeDebugLog($"MapShell watcher event failed dir={DirectoryPath}, type={ex.GetType().FullName}, message={ex.Message}");
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Matches paths ignoring case and returns the first match, or null when none.
        /// </summary>
        private ShellItemViewModel? FindItem(IEnumerable<ShellItemViewModel> items, string filePath)
        {
            return items.FirstOrDefault(x => string.Equals(x.FilePath, filePath, StringComparison.OrdinalIgnoreCase));
        }

        public override async Task LoadItemsAsync()
        {
            // Events are switched off while the list is rebuilt, so watcher callbacks do not run
            // against a half-filled ShellItems.
            if (watcher != null) watcher.EnableRaisingEvents = false;
            ShellItems.Clear();
            await Task.Delay(20);
            string[] paths;
            try
            {
                // A missing directory or a failed enumeration gives an empty list, so the view
                // ends empty instead of throwing.
                paths = System.IO.Directory.Exists(DirectoryPath) ? System.IO.Directory.EnumerateFileSystemEntries(DirectoryPath).ToArray() : Array.Empty<string>();
            }
            catch (Exception ex)
            {
                DesktopShellViewModel.WriteArrangeDebugLog($"MapShell enumerate failed dir={DirectoryPath}, type={ex.GetType().FullName}, message={ex.Message}");
                paths = Array.Empty<string>();
            }
            await LoadItemsAsync(paths, false);
            // Turned back on after the base load finishes, so later changes flow in through the
            // handlers again.
            if (watcher != null) watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Clears the field after disposing, so a second call returns at once.
        /// </summary>
        public void DisposeFileSystemWatcher()
        {
            if (watcher == null) return;
            watcher.EnableRaisingEvents = false;
            watcher.Dispose();
            watcher = null;
        }
    }
}
