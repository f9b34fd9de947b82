using SuperDesktop.Models;
using Netpower.AppBase;
using Netpower.AppBase.Account;
using Netpower.Common;
using SuperDesktop.Helpers;
using SuperDesktop.Views;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace SuperDesktop.ViewModels
{
    public sealed partial class DesktopShellViewModel : ShellViewModel
    {
        public static readonly string UserDesktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        public static readonly string CommonDesktopPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
        private static readonly ConcurrentDictionary<string, TaskCompletionSource<string>> pendingRenames = new(StringComparer.OrdinalIgnoreCase);
        private static readonly ConcurrentQueue<Action> watcherActions = new();
        private static bool drainingWatcherActions;
        private static bool watchersStarted;

        public static DesktopShellViewModel MainBox { get; }

        [Newtonsoft.Json.JsonIgnore]
        public override string DirectoryPath { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        internal bool NeedsDesktopItemRecovery { get; private set; }

        [Newtonsoft.Json.JsonIgnore]
        internal bool HasCompleteDesktopSnapshot { get; private set; }

        static DesktopShellViewModel()
        {
            MainBox = new DesktopShellViewModel { Title = LanguageHelper.GetResourceValue("UnspecifiedPartition") ?? "未指定分区", IsMainBox = true, ID = Guid.Empty.ToString() };
        }

        [Newtonsoft.Json.JsonIgnore]
        internal HashSet<string> DesktopSnapshotPaths { get; private set; } = new(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> unloadedDesktopPaths = new(StringComparer.OrdinalIgnoreCase);
        private bool isFirstLoad = true;

        public DesktopShellViewModel()
        {
            DirectoryPath = UserDesktopPath;
            HasLoadedItems = true;
            // MainBox is built inside the static constructor, where MainBox is still null, so this
            // check is false for it. Its ID is set to Guid.Empty afterwards by the object
            // initializer.
            if (this != MainBox)
            {
                var ids = MainViewModel.Instance.DesktopShellViews.Select(x => x.ID);
                // Creates a new ID until it does not clash with an existing box.
                do ID = Guid.NewGuid().ToString();
                while (ids.Contains(ID));
            }

            ShellItems.CollectionChanged += (sender, e) =>
            {
                if (!IsLoadingItems) UpdateDesktopItems();
            };
        }

        public DesktopShellViewModel(List<DesktopItem> items) : this()
        {
            // Saved records start out unloaded. HasLoadedItems stays false until LoadItemsAsync
            // turns them into ShellItems.
            DesktopItems = items?.ToList();
            HasLoadedItems = false;
        }

        /// <summary>
        /// Rebuilds the saved record list from loaded top-level items plus paths remembered but not
        /// loaded. Entries are grouped by path, ignoring case. For example, if a loaded item and an
        /// unloaded entry both resolve to "C:\Users\x\Desktop\a.txt", only one record is kept.
        /// MainBox, and any box whose saved records have not been loaded yet, are left alone so the
        /// unloaded records are not overwritten.
        /// </summary>
        internal void UpdateDesktopItems()
        {
            // While HasLoadedItems is false, ShellItems does not reflect DesktopItems. Rebuilding
            // from it would wipe the records that were loaded from the saved config.
            if (this == MainBox || IsLoadingItems || !HasLoadedItems) return;
            DesktopItems = ShellItems.Where(x => x.FolderID == Guid.Empty && x.IsLoaded)
                .Select(x => CreateDesktopItem(x.FilePath))
                .Concat(unloadedDesktopPaths.Select(CreateDesktopItem))
                .Where(x => x != null)
                .GroupBy(GetItemFilePath, StringComparer.OrdinalIgnoreCase)
                .Select(x => x.First())
                .ToList();
        }

        /// <summary>
        /// Returns a record only for paths directly inside the user or common desktop folder.
        /// Anything else, including nested paths, gives null. Such paths are never persisted.
        /// </summary>
        private static DesktopItem CreateDesktopItem(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath)) return null;
            try
            {
                var directory = Path.GetDirectoryName(filePath);
                var common = string.Equals(directory, CommonDesktopPath, StringComparison.OrdinalIgnoreCase);
                if (!common && !string.Equals(directory, UserDesktopPath, StringComparison.OrdinalIgnoreCase)) return null;
                var item = new DesktopItem(Path.GetFileName(filePath), common);
                return TryGetItemFilePath(item, out _) ? item : null;
            }
            catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
            {
                WriteArrangeDebugLog("DesktopShell invalid item path skipped type=" + ex.GetType().FullName);
                return null;
            }
        }

        /// <summary>
        /// A record whose file is absent now marks the box for recovery, unless needsRecovery is
        /// false.
        /// </summary>
        internal void RememberUnloadedDesktopItem(string filePath, bool needsRecovery = true)
        {
            if (this == MainBox || CreateDesktopItem(filePath) == null) return;
            unloadedDesktopPaths.Add(filePath);
            if (needsRecovery && !File.Exists(filePath) && !Directory.Exists(filePath)) NeedsDesktopItemRecovery = true;
        }

        private void ForgetDesktopItem(string filePath)
        {
            unloadedDesktopPaths.Remove(filePath);
            DesktopItems?.RemoveAll(x => TryGetItemFilePath(x, out var itemPath) && string.Equals(itemPath, filePath, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Unloaded records are dropped only when MainBox's last snapshot enumerated both desktops
        /// fully. With a partial snapshot, a missing path may just be unreadable, so nothing is
        /// removed.
        /// </summary>
        internal bool RemoveConfirmedMissingDesktopItems()
        {
            if (!MainBox.HasCompleteDesktopSnapshot || !HasLoadedItems || IsLoadingItems) return false;
            var removed = unloadedDesktopPaths.RemoveWhere(path => !MainBox.DesktopSnapshotPaths.Contains(path));
            UpdateDesktopItems();
            if (removed > 0) WriteArrangeDebugLog($"DesktopShell removed confirmed missing records title={Title}, count={removed}");
            return removed > 0;
        }

        public static bool IsDesktopFileItem(string filePath)
        {
            return (File.Exists(filePath) || Directory.Exists(filePath)) &&
                (UserDesktopPath.Equals(Path.GetDirectoryName(filePath), StringComparison.OrdinalIgnoreCase) || CommonDesktopPath.Equals(Path.GetDirectoryName(filePath), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Rebuilds the full path from a saved name. The name is rejected if it has invalid
        /// characters, is rooted, has separators, or is "." or "..". This keeps a tampered or
        /// corrupt config from pointing outside the desktop folders.
        /// </summary>
        internal static bool TryGetItemFilePath(DesktopItem item, out string filePath)
        {
            filePath = null;
            if (item == null || string.IsNullOrWhiteSpace(item.Name)) return false;
            try
            {
                if (item.Name is "." or ".." || item.Name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || Path.IsPathRooted(item.Name) || Path.GetFileName(item.Name) != item.Name) return false;
                filePath = Path.Combine(item.Common ? CommonDesktopPath : UserDesktopPath, item.Name);
                return true;
            }
            catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
            {
                WriteArrangeDebugLog("DesktopShell invalid saved path skipped type=" + ex.GetType().FullName);
                return false;
            }
        }

        private static string GetItemFilePath(DesktopItem item) => TryGetItemFilePath(item, out var filePath) ? filePath : null;

        /// <summary>
        /// Keeps each desktop path in exactly one box. The saved record and the view item are
        /// removed from every other box.
        /// </summary>
        internal static void RemoveDuplicateDesktopItems(string filePath, ShellViewModel owner)
        {
            if (string.IsNullOrWhiteSpace(filePath) || owner == null) return;
            var views = MainViewModel.Instance?.DesktopShellViews?.ToArray();
            if (views == null || views.Length == 0) return;

            foreach (var view in views)
            {
                if (view == null || view == owner) continue;
                view.ForgetDesktopItem(filePath);

                var items = view.ShellItems
                    .Where(x => string.Equals(x.FilePath, filePath, StringComparison.OrdinalIgnoreCase))
                    .ToArray();

                foreach (var item in items)
                {
                    view.ShellItems.Remove(item);
                    WriteArrangeDebugLog("DesktopShell.RemoveDuplicate file=" + filePath + ", fromTitle=" + view.Title + ", ownerTitle=" + owner.Title);
                }

                view.UpdateDesktopItems();
            }
        }

        public static void StartWatchers()
        {
            // This is not thread-safe. It is expected to be called once from the UI thread.
            if (watchersStarted) return;
            watchersStarted = true;
            InitWatcher(UserDesktopPath);
            // On systems where both folders resolve to the same path, only one watcher is created,
            // so events are not doubled.
            if (!string.Equals(UserDesktopPath, CommonDesktopPath, StringComparison.OrdinalIgnoreCase)) InitWatcher(CommonDesktopPath);
        }

        private static void InitWatcher(string dirPath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(dirPath) || !Directory.Exists(dirPath))
                {
                    WriteArrangeDebugLog("DesktopShell watcher skipped, directory missing: " + dirPath);
                    return;
                }

                var watcher = new FileSystemWatcher(dirPath);
                // Attributes is added so that hiding or showing a file raises Changed and the item
                // reloads.
                watcher.NotifyFilter |= NotifyFilters.Attributes;
                watcher.Changed += (sender, e) => QueueDesktopWatcherAction(() =>
                {
                    if (FindViewAndItem(e.FullPath, out _, out var item)) item.Load(e.FullPath);
                });
                watcher.Deleted += (sender, e) => QueueDesktopWatcherAction(() =>
                {
                    foreach (var view in MainViewModel.Instance.DesktopShellViews.ToArray())
                    {
                        view.ForgetDesktopItem(e.FullPath);
                        view.RemoveManualDesktopPosition(e.FullPath);
                        foreach (var item in view.ShellItems.Where(x => string.Equals(x.FilePath, e.FullPath, StringComparison.OrdinalIgnoreCase)).ToArray())
                        {
                            view.ShellItems.Remove(item);
                        }
                        view.UpdateDesktopItems();
                    }
                });
                // The pending rename is completed straight from the watcher thread, not from the
                // queue. RenameItemAsync is waiting with a 2-second timeout, and a backed-up queue
                // must not make it time out.
                watcher.Renamed += (sender, e) =>
                {
                    if (pendingRenames.TryGetValue(e.OldFullPath, out var completion)) completion.TrySetResult(e.FullPath);
                    QueueDesktopWatcherAction(() =>
                    {
                        // If no box knew the old path, the renamed file is treated like a new
                        // file. It is routed by extension to a rule's box, or to MainBox if no
                        // rule matches.
                        if (ApplyDesktopRename(e.OldFullPath, e.FullPath)) return;
                        if (File.Exists(e.FullPath))
                        {
                            var extension = Path.GetExtension(e.FullPath);
                            var rule = ArrangeRuleViewModel.DefaultGroupRules.FirstOrDefault(x => x.Keywords != null && x.Keywords.Contains(extension, StringComparer.OrdinalIgnoreCase));
                            (rule?.TargetView ?? MainBox).AddNewItem(e.FullPath);
                        }
                    });
                };
                watcher.Created += (sender, e) => QueueDesktopWatcherAction(async () =>
                {
                    try
                    {
                        var isHidden = false;
                        var isTemp = false;
                        // A box that is itself creating, dropping or pasting takes the new file
                        // first. Auto-sorting by rule applies only to VIP users with
                        // AutoArrangeCreated enabled.
                        var view = MainViewModel.Instance.DesktopShellViews.FirstOrDefault(x => x.IsCreating || x.IsDragDropping || x.IsPasting);
                        if (view == null && App.Config.AutoArrangeCreated && AppManager.Current.Account.User is { IsVip: true })
                        {
                            if (Directory.Exists(e.FullPath)) view = ArrangeRuleViewModel.Folder.TargetView;
                            else if (File.Exists(e.FullPath))
                            {
                                var extension = Path.GetExtension(e.FullPath);
                                // Files that are still downloading are sorted but do not trigger
                                // the notice, because they are renamed or deleted soon after.
                                isTemp = new[] { ".tmp", ".crdownload" }.Contains(extension, StringComparer.OrdinalIgnoreCase);
                                var rules = ArrangeRuleViewModel.DefaultGroupRules.Where(x => x.Keywords != null);
                                var rule = rules.FirstOrDefault(x => x.Keywords.Contains(extension, StringComparer.OrdinalIgnoreCase));
                                if (rule != null) view = rule.TargetView ?? MainBox;
                                else view = ArrangeRuleViewModel.Other.TargetView;
                            }
                            try
                            {
                                isHidden = File.GetAttributes(e.FullPath).HasFlag(FileAttributes.Hidden);
                            }
                            catch { }
                        }
                        view = view ?? MainBox;
                        view.AddNewItem(e.FullPath);
                        if (!isHidden && !isTemp && !App.Config.NotPromptAutoArrangeCreatedAgain && view != MainBox && !view.IsCreating && !view.IsDragDropping && !view.IsPasting)
                        {
                            // The short delay lets the added item show up before the modal notice
                            // opens.
                            await Task.Delay(100);
                            var dlg = new MsgBoxDialog { ShowCancel = false, ShowNotPromptAgain = true };
                            dlg.ShowDialog(LanguageHelper.GetResourceValue("L_Ui_NewFilesHaveBeenOrganizedIntoTheir"), string.Format(LanguageHelper.GetResourceValue("L_ArrangeNewFileBody"), e.Name, view.Title));
                            App.Config.NotPromptAutoArrangeCreatedAgain = dlg.NotPromptAgain;
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteArrangeDebugLog("DesktopShell watcher created event failed file=" + e.FullPath + ", type=" + ex.GetType().FullName + ", message=" + ex.Message);
                    }
                });
                watcher.EnableRaisingEvents = true;
                AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
                {
                    watcher.EnableRaisingEvents = false;
                    watcher.Dispose();
                };
            }
            catch (Exception ex)
            {
                WriteArrangeDebugLog("DesktopShell watcher init failed dir=" + dirPath + ", type=" + ex.GetType().FullName + ", message=" + ex.Message);
            }
        }

        internal static async Task RenameItemAsync(ShellItemViewModel item, string newName, bool appendExtension)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            if (string.IsNullOrWhiteSpace(newName)) throw new ArgumentException("A name is required.", nameof(newName));
            var oldPath = item.FilePath;
            if (!IsDesktopFileItem(oldPath))
            {
                if (!ExplorerHelper.RenameFile(oldPath, newName, appendExtension)) WriteArrangeDebugLog("ShellItem.Rename operation failed file=" + oldPath);
                return;
            }
            // RunContinuationsAsynchronously keeps the awaiting code here from running inline on
            // the watcher thread when TrySetResult is called there.
            var completion = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Only one rename per source path can be in flight at a time. A second request for the
            // same path returns without doing anything.
            if (!pendingRenames.TryAdd(oldPath, completion)) return;
            try
            {
                if (!ExplorerHelper.RenameFile(oldPath, newName, appendExtension))
                {
                    WriteArrangeDebugLog("ShellItem.Rename operation failed file=" + oldPath);
                    return;
                }
                // If the Renamed event does not arrive within 2 seconds, the old record is kept. A
                // later Renamed event or a recovery pass can still fix it up. The record is not
                // removed on a guess.
                if (await Task.WhenAny(completion.Task, Task.Delay(TimeSpan.FromSeconds(2))) != completion.Task)
                {
                    WriteArrangeDebugLog("ShellItem.Rename confirmation timed out file=" + oldPath + "; original record retained for recovery");
                    return;
                }
                // The same rename may also be applied by the queued watcher action.
                // ApplyDesktopRename returns early or finds the item already moved when the old
                // path is gone, so a second application adds nothing new.
                ApplyDesktopRename(oldPath, await completion.Task);
            }
            finally { pendingRenames.TryRemove(oldPath, out _); }
        }

        /// <summary>
        /// Moves a rename to the box that owned the old path. The owner is looked up by its loaded
        /// ShellItems first, then by its saved DesktopItems records. Returns false only when no
        /// owner exists and no box already shows the new path, so the caller can handle the file as
        /// new.
        /// </summary>
        internal static bool ApplyDesktopRename(string oldPath, string newPath)
        {
            if (string.IsNullOrWhiteSpace(oldPath) || CreateDesktopItem(newPath) == null) return false;
            FindViewAndItem(oldPath, out var owner, out var item);
            owner ??= MainViewModel.Instance.DesktopShellViews.FirstOrDefault(x => x.DesktopItems?.Any(record => TryGetItemFilePath(record, out var path) && string.Equals(path, oldPath, StringComparison.OrdinalIgnoreCase)) == true);
            if (owner == null) return FindViewAndItem(newPath, out _, out _);

            owner.RenameManualDesktopPosition(oldPath, newPath);
            owner.ForgetDesktopItem(oldPath);
            var renamedItem = CreateDesktopItem(newPath);
            // MainBox keeps no DesktopItems. Other boxes record the new name at once, and it also
            // goes into unloadedDesktopPaths until it loads. That way a save made before loading
            // does not lose the record.
            if (owner != MainBox)
            {
                owner.DesktopItems ??= new ();
                owner.DesktopItems.Add(renamedItem);
                owner.RememberUnloadedDesktopItem(newPath);
            }
            if (item != null)
            {
                // If the item reloads under the new path, the placeholder in unloadedDesktopPaths
                // is dropped. If it fails to load, the stale view item is removed.
                if (item.Load(newPath)) owner.unloadedDesktopPaths.Remove(newPath);
                else owner.ShellItems.Remove(item);
            }
            else if (owner.HasLoadedItems && owner.AddNewItem(newPath)) owner.unloadedDesktopPaths.Remove(newPath);
            owner.UpdateDesktopItems();
            // During an arrange pass, saving is skipped so the config is not written once for
            // every moved item.
            if (!MainViewModel.Instance.IsArranging) Program.CurrentApp?.publicSaveConfig();
            return true;
        }

        /// <summary>
        /// Watcher events arrive on thread-pool threads. Work is queued and then drained on the UI
        /// dispatcher at Background priority, so ShellItems is only changed on the UI thread and
        /// the events run in arrival order. During shutdown the action stays queued and nothing
        /// drains it.
        /// </summary>
        private static void QueueDesktopWatcherAction(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            watcherActions.Enqueue(action);
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.HasShutdownStarted || dispatcher.HasShutdownFinished) return;
            dispatcher.BeginInvoke(new Action(DrainWatcherActions), DispatcherPriority.Background);
        }

        /// <summary>
        /// Re-entrancy guard: a watcher action that pumps the dispatcher (the MsgBoxDialog shown
        /// from the Created handler) can re-enter here. Without the flag, a nested drain would
        /// start running later actions while an earlier one is still in progress. Only the UI
        /// thread drains, so a plain bool is enough.
        /// </summary>
        internal static void DrainWatcherActions()
        {
            if (drainingWatcherActions) return;
            drainingWatcherActions = true;
            try
            {
                while (watcherActions.TryDequeue(out var action))
                {
                    try { action(); }
                    catch (Exception ex) { WriteArrangeDebugLog("DesktopShell watcher event failed type=" + ex.GetType().FullName + ", message=" + ex.Message); }
                }
            }
            finally { drainingWatcherActions = false; }
        }

        private static bool FindViewAndItem(string filePath, out DesktopShellViewModel view, out ShellItemViewModel item)
        {
            var views = MainViewModel.Instance.DesktopShellViews;
            var changedItem = views.SelectMany(x => x.ShellItems).FirstOrDefault(x => string.Equals(x.FilePath, filePath, StringComparison.OrdinalIgnoreCase));
            if (changedItem != null)
            {
                view = views.First(x => x.ShellItems.Contains(changedItem));
                item = changedItem;
                return true;
            }
            view = null;
            item = null;
            return false;
        }

        internal static void WriteArrangeDebugLog(string message)
        {
            try
            {
                var logPath = Path.Combine(App.AppdataDirPath, "DesktopArrangeDebug.log");
                Directory.CreateDirectory(Path.GetDirectoryName(logPath));
                File.AppendAllText(logPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
                NetpowerDev.Logger.Debug(message, "Debug");
            }
            catch { }
        }

        private static string GetPathSummary(IEnumerable<string> paths)
        {
            try
            {
                var summary = paths
                    .GroupBy(path =>
                    {
                        if (Directory.Exists(path)) return "<DIR>";
                        var extension = Path.GetExtension(path);
                        return string.IsNullOrEmpty(extension) ? "<NO_EXT>" : extension;
                    }, StringComparer.OrdinalIgnoreCase)
                    .OrderByDescending(group => group.Count())
                    .ThenBy(group => group.Key)
                    .Select(group => $"{group.Key}:{group.Count()}");
                return string.Join(", ", summary);
            }
            catch (Exception ex)
            {
                return "summary failed: " + ex.Message;
            }
        }

        private static string[] EnumerateFileSystemEntriesSafe(string dirPath, out bool succeeded)
        {
            succeeded = false;
            try
            {
                if (string.IsNullOrWhiteSpace(dirPath) || !Directory.Exists(dirPath)) return Array.Empty<string>();
                var entries = Directory.EnumerateFileSystemEntries(dirPath).ToArray();
                succeeded = true;
                return entries;
            }
            catch (Exception ex)
            {
                WriteArrangeDebugLog("DesktopShell enumerate entries failed dir=" + dirPath + ", type=" + ex.GetType().FullName + ", message=" + ex.Message);
                return Array.Empty<string>();
            }
        }

        private static string[] EnumerateFilesSafe(string dirPath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(dirPath) || !Directory.Exists(dirPath)) return Array.Empty<string>();
                return Directory.EnumerateFiles(dirPath).ToArray();
            }
            catch (Exception ex)
            {
                WriteArrangeDebugLog("DesktopShell enumerate files failed dir=" + dirPath + ", type=" + ex.GetType().FullName + ", message=" + ex.Message);
                return Array.Empty<string>();
            }
        }

        private static string[] EnumerateDirectoriesSafe(string dirPath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(dirPath) || !Directory.Exists(dirPath)) return Array.Empty<string>();
                return Directory.EnumerateDirectories(dirPath).ToArray();
            }
            catch (Exception ex)
            {
                WriteArrangeDebugLog("DesktopShell enumerate directories failed dir=" + dirPath + ", type=" + ex.GetType().FullName + ", message=" + ex.Message);
                return Array.Empty<string>();
            }
        }

        public override async Task LoadItemsAsync()
        {
            if (IsLoadingItems) return;
            WriteArrangeDebugLog($"DesktopShell.LoadItems start title={Title}, id={ID}, isMainBox={this == MainBox}, isFirstLoad={isFirstLoad}");
            string[] filePaths;
            if (this == MainBox)
            {
                // Enumeration runs off the UI thread. Complete is true only if both folders were
                // listed without error, and that gates RemoveConfirmedMissingDesktopItems.
                var snapshot = await Task.Run(() =>
                {
                    var userEntries = EnumerateFileSystemEntriesSafe(UserDesktopPath, out var userComplete);
                    var commonEntries = EnumerateFileSystemEntriesSafe(CommonDesktopPath, out var commonComplete);
                    return (Paths: userEntries.Concat(commonEntries).Distinct(StringComparer.OrdinalIgnoreCase).ToArray(), Complete: userComplete && commonComplete);
                });
                DesktopSnapshotPaths = new(snapshot.Paths, StringComparer.OrdinalIgnoreCase);
                HasCompleteDesktopSnapshot = snapshot.Complete;
                var grouped = MainViewModel.Instance.DesktopShellViews.Where(x => x != this).SelectMany(x => x.ShellItems).Select(x => x.FilePath).Where(x => !string.IsNullOrWhiteSpace(x));
                // MainBox shows only the desktop entries that no other box has claimed.
                filePaths = snapshot.Paths.Except(grouped, StringComparer.OrdinalIgnoreCase).ToArray();
                WriteArrangeDebugLog($"DesktopShell.MainBox paths all={snapshot.Paths.Length}, complete={snapshot.Complete}, load={filePaths.Length} [{GetPathSummary(filePaths)}]");
            }
            else
            {
                var paths = new List<string>();
                NeedsDesktopItemRecovery = false;
                // On the first load the saved records are the source. Later reloads use what is
                // currently shown plus the unloaded leftovers.
                if (isFirstLoad)
                {
                    foreach (var record in DesktopItems ?? new List<DesktopItem>())
                    {
                        if (TryGetItemFilePath(record, out var path)) paths.Add(path);
                        else
                        {
                            NeedsDesktopItemRecovery = true;
                            WriteArrangeDebugLog("DesktopShell invalid saved record skipped title=" + Title);
                        }
                    }
                }
                else paths.AddRange(ShellItems.Where(x => x.FolderID == Guid.Empty).Select(x => x.FilePath).Concat(unloadedDesktopPaths));
                filePaths = paths.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
                // Cleared here because loading adds back any path that still cannot be shown.
                unloadedDesktopPaths.Clear();
            }
            await LoadItemsAsync(filePaths, true);
            isFirstLoad = false;
            WriteArrangeDebugLog($"DesktopShell.LoadItems end title={Title}, id={ID}, shellItems={ShellItems.Count}, visible={VisibleItemsCount}");
        }

        public void AddNewItem(ShellItemViewModel sourceItem)
        {
            if (sourceItem == null || ShellItems.Contains(sourceItem)) return;
            if (sourceItem.FolderID == Guid.Empty && IsDesktopFileItem(sourceItem.FilePath))
            {
                RemoveDuplicateDesktopItems(sourceItem.FilePath, this);
            }
            // A box with no saved records can be counted as loaded as soon as an item is added to
            // it outside a load.
            if (!IsLoadingItems && DesktopItems == null) HasLoadedItems = true;
            // The new item goes to the end of the box's order.
            sourceItem.PositionIndex = ShellItems.Count;
            sourceItem.IconSize = IconSize;
            sourceItem.IsListView = IsListView;
            sourceItem.IsSelected = false;
            sourceItem.IsFirstSelected = false;
            UpdateItemVisible(sourceItem);
            ShellItems.Add(sourceItem);
        }

        public async Task LoadArrangeRuleItemsAsync(ArrangeRuleViewModel rule)
        {
            IEnumerable<string> paths;
            if (rule == ArrangeRuleViewModel.Folder)
            {
                paths = EnumerateDirectoriesSafe(UserDesktopPath).Concat(EnumerateDirectoriesSafe(CommonDesktopPath));
            }
            else if (rule == ArrangeRuleViewModel.Other)
                paths = EnumerateFilesSafe(UserDesktopPath).Concat(EnumerateFilesSafe(CommonDesktopPath)).Where(x => !ArrangeRuleViewModel.KnownExtensions.Contains(Path.GetExtension(x), StringComparer.OrdinalIgnoreCase));
            else
            {
                paths = EnumerateFilesSafe(UserDesktopPath).Concat(EnumerateFilesSafe(CommonDesktopPath)).Where(x => rule.Keywords.Contains(Path.GetExtension(x), StringComparer.OrdinalIgnoreCase)).ToArray();
            }
            await LoadItemsAsync(paths, false);
        }

        public static void OneKeyArrange(bool isAuto)
        {
            GeneralHelper.ReportButtonClickEvent(isAuto ? "桌面整理窗口" : "桌面右键菜单", "一键整理桌面");
            var arrangeTaskId = SDTrackHelper.CreateEventId();
            var entry = isAuto ? "桌面整理窗口" : "桌面右键菜单";
            var trigger = isAuto ? "auto" : "context_menu";
            bool isVip = AppManager.Current.Account.User?.IsVip == true;
            int ruleCount = ArrangeRuleViewModel.DefaultGroupRules.Count(x => x.Keywords != null);
            int itemCount = MainBox.ShellItems.Count;
            SDTrackHelper.ReportDesktopArrangeClick(entry, arrangeTaskId, trigger, isVip, ruleCount, itemCount);
            // Both branches refuse non-VIP users. Only the context-menu entry shows the purchase
            // prompt.
            if (isAuto)
            {
                if (AppManager.Current.Account.User?.IsVip != true)
                {
                    SDTrackHelper.ReportDesktopArrange(entry, "权限不足", arrangeTaskId, trigger, false, ruleCount, itemCount);
                    return;
                }
            }
            else
            {
                if (AppManager.Current.Account.User?.IsVip != true)
                {
                    SDTrackHelper.ReportDesktopArrange(entry, "权限不足", arrangeTaskId, trigger, false, ruleCount, itemCount);
                    Program.CurrentApp.Dispatcher.Invoke(() =>
                    {
                        var dlg = new MsgBoxDialog { OKText = LanguageHelper.GetResourceValue("L_ShowWindow_11") };
                        if (dlg.ShowDialog(LanguageHelper.GetResourceValue("L_ShowWindow_18"), LanguageHelper.GetResourceValue("L_ShowWindow_19")) == true)
                        {
                            App.Config.PurchaseSource = "桌面整理 - 一键整理";
                        }
                    });
                    return;
                }
            }
            ApplyCurrentArrangeRules(arrangeTaskId, trigger, isVip, ruleCount, itemCount);
        }

        public static bool ApplyCurrentArrangeRules()
        {
            return ApplyCurrentArrangeRules(
                SDTrackHelper.CreateEventId(),
                "unknown",
                AppManager.Current.Account.User?.IsVip == true,
                ArrangeRuleViewModel.DefaultGroupRules.Count(x => x.Keywords != null),
                MainBox.ShellItems.Count);
        }

        private static bool ApplyCurrentArrangeRules(string arrangeTaskId, string entry, bool isVip, int ruleCount, int itemCount)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            SDTrackHelper.ReportDesktopArrange("桌面整理流程", "开始", arrangeTaskId, entry, isVip, ruleCount, itemCount);
            try
            {
                // Order matters: folders move first. Extension rules below skip folders, and the
                // Other pass takes only files that no known extension claims.
                if (ArrangeRuleViewModel.Folder.TargetView != MainBox)
                {
                    foreach (var item in MainBox.ShellItems.Where(x => x.IsFolder).ToArray())
                    {
                        MainBox.ShellItems.Remove(item);
                        ArrangeRuleViewModel.Folder.TargetView.AddNewItem(item);
                    }
                }
                foreach (var rule in ArrangeRuleViewModel.DefaultGroupRules.Where(x => x.Keywords != null && x.TargetView != MainBox))
                {
                    foreach (var item in MainBox.ShellItems.Where(x => !x.IsFolder && rule.Keywords.Contains(x.Extension, StringComparer.OrdinalIgnoreCase)).ToArray())
                    {
                        MainBox.ShellItems.Remove(item);
                        rule.TargetView.AddNewItem(item);
                    }
                }
                if (ArrangeRuleViewModel.Other.TargetView != MainBox)
                {
                    foreach (var item in MainBox.ShellItems.Where(x => !x.IsFolder && x.FolderID == Guid.Empty && !ArrangeRuleViewModel.KnownExtensions.Contains(x.Extension, StringComparer.OrdinalIgnoreCase)).ToArray())
                    {
                        MainBox.ShellItems.Remove(item);
                        ArrangeRuleViewModel.Other.TargetView.AddNewItem(item);
                    }
                }
                stopwatch.Stop();
                SDTrackHelper.ReportDesktopArrange("桌面整理流程", "成功", arrangeTaskId, entry, isVip, ruleCount, itemCount, stopwatch.ElapsedMilliseconds);
                return true;
            }
            catch (Exception ex)
            {
                stopwatch.Stop();
                SDTrackHelper.ReportDesktopArrange("桌面整理流程", "失败", arrangeTaskId, entry, isVip, ruleCount, itemCount, stopwatch.ElapsedMilliseconds, ex);
                NetpowerDev.Logger.Debug($"Apply arrange rules failed: {ex}", "DesktopArrange");
                return false;
            }
        }
    }
}
