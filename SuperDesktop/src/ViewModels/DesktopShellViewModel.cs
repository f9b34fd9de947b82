/*
 * Keeps desktop files and folders split between the main board and user boards, and keeps each
 * board's saved layout in step with the disk. One FileSystemWatcher per desktop folder turns
 * created, changed, renamed and deleted events into actions. These actions are queued and run one
 * at a time on the WPF dispatcher. Each board keeps a list of saved records and a set of
 * remembered paths that are not yet loaded. The main board loads only entries that no other board
 * reserves. One-key arranging moves main-board items to rule boards in three passes and reports
 * each outcome through SDTrackHelper.
 */
using Microsoft.Win32;
using Netpower.AppBase;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.Views;

namespace SuperDesktop.ViewModels
{
    // 桌面 - 桌面文件夹
    public sealed partial class DesktopShellViewModel : ShellViewModel
    {
        /// <summary>
        /// Both desktop folders are resolved once, and every path check here compares against them
        /// without regard to case.
        /// </summary>
        public static readonly string UserDesktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        public static readonly string CommonDesktopPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
        /// <summary>
        /// Keyed by the old path of a rename in progress. The Renamed handler completes the entry
        /// on the watcher thread, which wakes RenameItemAsync.
        /// </summary>
        private static readonly ConcurrentDictionary<string, TaskCompletionSource<string>> pendingRenames =
            new ConcurrentDictionary<string, TaskCompletionSource<string>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Watcher events arrive on worker threads and are funneled through this queue so that
        /// board state is only changed inside DrainWatcherActions.
        /// </summary>
        private static readonly ConcurrentQueue<Action> watcherActions = new ConcurrentQueue<Action>();
        /// <summary>
        /// Set and cleared only inside DrainWatcherActions, which runs on the dispatcher.
        /// </summary>
        private static bool drainingWatcherActions;
        private static bool watchersStarted;
        /// <summary>
        /// Board for desktop entries that no other board claims. Its object initializer sets ID to
        /// Guid.Empty, replacing any ID the constructor generated.
        /// </summary>
        public static DesktopShellViewModel MainBox { get; } = new DesktopShellViewModel()
        {
            Title = LanguageHelper.GetResourceValue("UnspecifiedPartition") ?? "未指定分区",
            IsMainBox = true,
            ID = Guid.Empty.ToString()
        };

        // 路径
        [JsonIgnore]
        public override string DirectoryPath { get; set; } = UserDesktopPath;

        /// <summary>
        /// Set when a saved record has an invalid name or a remembered path is gone from disk.
        /// Cleared at the start of each non-main load.
        /// </summary>
        [JsonIgnore]
        internal bool NeedsDesktopItemRecovery { get; private set; }

        /// <summary>True after the whole desktop has been enumerated successfully.</summary>
        [JsonIgnore]
        internal bool HasCompleteDesktopSnapshot { get; private set; }

        /// <summary>Desktop files seen by the most recent snapshot of Desktop plus common Desktop.</summary>
        [JsonIgnore]
        internal HashSet<string> DesktopSnapshotPaths { get; private set; } =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Saved records that are not currently loaded.</summary>
        private readonly HashSet<string> unloadedDesktopPaths =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Selects the persisted order for the first LoadItemsAsync and the current items plus
        /// remembered paths for later loads.
        /// </summary>
        private bool isFirstLoad = true;

        public DesktopShellViewModel()
        {
            // Every board points at the user desktop. Shared-desktop entries are told apart by
            // DesktopItem.Common, not by this path.
            DirectoryPath = UserDesktopPath;
            // A new empty board counts as loaded so its layout is tracked at once. The
            // saved-layout constructor turns this back off until its items are loaded.
            HasLoadedItems = true;
            if (this != MainBox)
            {
                IEnumerable<string> ids = MainViewModel.Instance.DesktopShellViews
                    .Select(x => x.ID);
                // Draws GUIDs until one is not used by any existing board.
                do ID = Guid.NewGuid().ToString();
                while (ids.Contains(ID));
            }
            // Any add, remove or move in ShellItems rebuilds the saved layout, except while a load
            // is filling the collection.
            ShellItems.CollectionChanged += (_, _) => { if (!IsLoadingItems) UpdateDesktopItems(); };
        }

        /// <summary>Create a board from a saved ordered layout.</summary>
        public DesktopShellViewModel(List<DesktopItem> items) : this()
        {
            // Copied so later edits to DesktopItems do not change the caller's list. A null input
            // stays null.
            DesktopItems = items?.ToList();
            HasLoadedItems = false;
        }

        /// <summary>
        /// Rebuilds the saved layout from loaded top-level items in display order, followed by
        /// remembered unloaded paths. Paths outside the two desktops and invalid names become null
        /// and are dropped. Duplicates keep their first position. Example: ShellItems a.txt, b.txt
        /// plus unloaded {A.TXT, c.txt} gives a.txt, b.txt, c.txt.
        /// </summary>
        internal void UpdateDesktopItems()
        {
            // Skipped before the first load so the persisted layout is not overwritten by a
            // partial list. The main board keeps no layout.
            if (this == MainBox || IsLoadingItems || !HasLoadedItems) return;
            DesktopItems = ShellItems
                .Where(x => x.FolderID == Guid.Empty && x.IsLoaded)
                .Select(x => CreateDesktopItem(x.FilePath))
                .Concat(unloadedDesktopPaths.Select(CreateDesktopItem))
                .Where(x => x != null)
                .GroupBy(GetItemFilePath, StringComparer.OrdinalIgnoreCase)
                .Select(x => x.First())
                .ToList();
        }

        /// <summary>
        /// Every path this board claims: saved records, remembered unloaded paths and loaded
        /// top-level items. The result may repeat a path, and blank paths are removed.
        /// </summary>
        internal IEnumerable<string> GetReservedDesktopPaths()
        {
            return (DesktopItems ?? new List<DesktopItem>()).Select(GetItemFilePath)
                .Concat(unloadedDesktopPaths)
                .Concat(ShellItems.Where(item => item.FolderID == Guid.Empty && item.IsLoaded)
                    .Select(item => item.FilePath))
                .Where(path => !string.IsNullOrWhiteSpace(path));
        }

        /// <summary>
        /// Returns the first non-main board that claims the path, or null when none does or the
        /// path is blank.
        /// </summary>
        internal static DesktopShellViewModel FindSavedDesktopOwner(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath)) return null;
            return MainViewModel.Instance.DesktopShellViews.FirstOrDefault(view => view != MainBox &&
                view.GetReservedDesktopPaths().Contains(filePath, StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The main board may restore only paths no board claims, and any other board only paths it
        /// claims itself. Example: a path claimed by board B is refused by the main board and by
        /// board C, and accepted by B.
        /// </summary>
        internal bool CanRestoreDesktopItem(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath)) return false;
            var savedOwner = FindSavedDesktopOwner(filePath);
            return this == MainBox ? savedOwner == null : savedOwner == this;
        }

        /// <summary>
        /// Once an item is shown, its path no longer counts as unloaded.
        /// </summary>
        internal void MarkDesktopItemLoaded(string filePath)
        {
            if (!string.IsNullOrWhiteSpace(filePath)) unloadedDesktopPaths.Remove(filePath);
        }

        /// <summary>
        /// Builds a record only for entries directly inside one of the two desktop folders. Files
        /// in subfolders fail the exact directory match. The shared-desktop check comes first, so
        /// when both folders are the same path the record is marked Common. Malformed paths are
        /// logged and give null.
        /// </summary>
        private static DesktopItem CreateDesktopItem(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath)) return null;
            try
            {
                string directory = System.IO.Path.GetDirectoryName(filePath);
                bool common = string.Equals(directory, CommonDesktopPath, StringComparison.OrdinalIgnoreCase);
                if (!common && !string.Equals(directory, UserDesktopPath, StringComparison.OrdinalIgnoreCase))
                    return null;
                var item = new DesktopItem(System.IO.Path.GetFileName(filePath), common);
                return TryGetItemFilePath(item, out _) ? item : null;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException ||
                ex is System.IO.PathTooLongException)
            {
                WriteArrangeDebugLog("DesktopShell invalid item path skipped type=" + ex.GetType().FullName);
                return null;
            }
        }

        /// <summary>
        /// The main board and non-desktop paths are ignored. A path that is missing from disk also
        /// marks the board for recovery, unless asVirtual is false.
        /// </summary>
        internal void RememberUnloadedDesktopItem(string filePath, bool asVirtual = true)
        {
            if (this == MainBox || CreateDesktopItem(filePath) == null) return;
            unloadedDesktopPaths.Add(filePath);
            if (asVirtual && !File.Exists(filePath) && !Directory.Exists(filePath))
                NeedsDesktopItemRecovery = true;
        }

        /// <summary>
        /// Drops the path from both the remembered set and the saved records, so it is no longer
        /// reserved by this board.
        /// </summary>
        private void ForgetDesktopItem(string filePath)
        {
            unloadedDesktopPaths.Remove(filePath);
            DesktopItems?.RemoveAll(x => TryGetItemFilePath(x, out var path)
                && string.Equals(path, filePath, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Runs only after the main board has fully enumerated both desktops, and only while this
        /// board is loaded and not loading.
        /// </summary>
        internal bool RemoveConfirmedMissingDesktopItems()
        {
            if (!MainBox.HasCompleteDesktopSnapshot || !HasLoadedItems || IsLoadingItems) return false;
            // A remembered path is dropped only if it is absent from that snapshot and also from
            // disk right now, so a file created after the snapshot is kept.
            int removed = unloadedDesktopPaths.RemoveWhere(path =>
                !MainBox.DesktopSnapshotPaths.Contains(path) && !File.Exists(path) && !Directory.Exists(path));
            // The layout is rebuilt even when nothing was removed.
            UpdateDesktopItems();
            if (removed > 0)
                WriteArrangeDebugLog($"DesktopShell removed confirmed missing records title={Title}, count={removed}");
            return removed > 0;
        }

        // 检查指定文件是否是桌面文件项
        public static bool IsDesktopFileItem(string filePath)
        {
            // The entry must exist and sit directly in the user or shared desktop folder.
            if (!File.Exists(filePath) && !Directory.Exists(filePath)) return false;
            string? dirPath = Path.GetDirectoryName(filePath);
            return UserDesktopPath.Equals(dirPath, StringComparison.OrdinalIgnoreCase)
                || CommonDesktopPath.Equals(dirPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Turns a saved record into a full path under the matching desktop folder.
        /// </summary>
        internal static bool TryGetItemFilePath(DesktopItem item, out string filePath)
        {
            filePath = null;
            if (item == null || string.IsNullOrWhiteSpace(item.Name)) return false;
            try
            {
                // Rejects names that could point anywhere but a direct child of a desktop folder:
                // dot entries, invalid characters, rooted paths and names that contain a directory
                // part.
                if (item.Name == "." || item.Name == ".." || item.Name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ||
                    Path.IsPathRooted(item.Name) || Path.GetFileName(item.Name) != item.Name) return false;
                filePath = System.IO.Path.Combine(item.Common ? CommonDesktopPath : UserDesktopPath, item.Name);
                return true;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException ||
                ex is System.IO.PathTooLongException)
            {
                WriteArrangeDebugLog("DesktopShell invalid saved path skipped type=" + ex.GetType().FullName);
                return false;
            }
        }

        /// <summary>
        /// Adapter for LINQ selectors: an invalid record maps to null.
        /// </summary>
        private static string GetItemFilePath(DesktopItem item) =>
            TryGetItemFilePath(item, out string filePath) ? filePath : null;

        // 删除重复文件（用于判断某个文件是否已经创建过了，因为桌面公共项路径会有重复）
        internal static void RemoveDuplicateDesktopItems(string filePath, ShellViewModel owner)
        {
            // Gives a desktop path a single owner: every other board forgets its record and
            // removes any shell item with that path.
            if (string.IsNullOrWhiteSpace(filePath) || owner == null) return;
            DesktopShellViewModel[] desktopViews = MainViewModel.Instance?.DesktopShellViews?.ToArray();
            if (desktopViews == null || desktopViews.Length == 0) return;
            foreach (var desktopView in desktopViews)
            {
                // The owner's own items and records are left alone.
                if (desktopView == null || desktopView == owner) continue;
                desktopView.ForgetDesktopItem(filePath);
                var duplicatedItems = desktopView.ShellItems.Where(x =>
                        string.Equals(x.FilePath, filePath, StringComparison.OrdinalIgnoreCase))
                    .ToArray();
                foreach (var item in duplicatedItems)
                {
                    desktopView.ShellItems.Remove(item);
                    WriteArrangeDebugLog($"DesktopShell.RemoveDuplicate file={filePath}, fromTitle={desktopView.Title}, ownerTitle={owner.Title}");
                }
                // Run for every other board, even when nothing was removed there.
                desktopView.UpdateDesktopItems();
            }
        }

        // 启动桌面监控
        public static void StartWatchers()
        {
            // Later calls are ignored, so each desktop folder gets one watcher.
            if (watchersStarted) return;
            watchersStarted = true;
            InitWatcher(UserDesktopPath);
            // The shared desktop is watched separately only when it is a different folder.
            if (!string.Equals(UserDesktopPath, CommonDesktopPath, StringComparison.OrdinalIgnoreCase))
                InitWatcher(CommonDesktopPath);
        }

        // 初始化桌面监控
        private static void InitWatcher(string dirPath)
        {
            try
            {
                // A missing folder is logged and gets no watcher, and StartWatchers will not try
                // again.
                if (string.IsNullOrWhiteSpace(dirPath) || !Directory.Exists(dirPath))
                {
                    WriteArrangeDebugLog($"DesktopShell watcher skipped, directory missing: {dirPath}");
                    return;
                }

                var watcher = new FileSystemWatcher(dirPath);
                // Adds attribute changes to the watcher's default filters, so hiding or unhiding
                // an entry also raises Changed.
                watcher.NotifyFilter |= NotifyFilters.Attributes;
                watcher.Changed += (_, e) => QueueDesktopWatcherAction(() => RefreshDesktopItem(e.FullPath));
                // A deleted entry is removed from every board: saved record, manual position and
                // shell items.
                watcher.Deleted += (_, e) => QueueDesktopWatcherAction(() =>
                {
                    foreach (var view in MainViewModel.Instance.DesktopShellViews.ToArray())
                    {
                        view.ForgetDesktopItem(e.FullPath);
                        view.RemoveManualDesktopPosition(e.FullPath);
                        var deletedItems = view.ShellItems.Where(x =>
                                string.Equals(x.FilePath, e.FullPath, StringComparison.OrdinalIgnoreCase))
                            .ToArray();
                        foreach (var item in deletedItems) view.ShellItems.Remove(item);
                        view.UpdateDesktopItems();
                    }
                });
                // Completes a pending RenameItemAsync at once on the watcher thread, then queues
                // the board update like the other events.
                watcher.Renamed += (_, e) =>
                {
                    if (pendingRenames.TryGetValue(e.OldFullPath, out var completion))
                        completion.TrySetResult(e.FullPath);
                    QueueDesktopWatcherAction(() =>
                    {
                        // When no board knew the old path, a renamed file (not a folder) is filed
                        // by the first rule whose keywords contain its extension, or the main
                        // board if there is none.
                        if (ApplyDesktopRename(e.OldFullPath, e.FullPath)) return;
                        if (File.Exists(e.FullPath))
                        {
                            string extension = Path.GetExtension(e.FullPath);
                            var rule = ArrangeRuleViewModel.DefaultGroupRules.FirstOrDefault(x =>
                                x.Keywords != null && x.Keywords.Contains(extension, StringComparer.OrdinalIgnoreCase));
                            (rule?.TargetView ?? MainBox).AddNewItem(e.FullPath, false);
                        }
                    });
                };
                // The async lambda runs only up to its first await inside the drain loop. Its own
                // try/catch keeps later failures from escaping.
                watcher.Created += (_, e) => QueueDesktopWatcherAction(async () =>
                {
                    try
                    {
                        bool isHidden = false, isTemp = false;
                        // A board that is creating, drag-dropping or pasting takes the new entry
                        // first. Otherwise the board whose saved records already claim the path
                        // takes it.
                        var view = MainViewModel.Instance.DesktopShellViews.FirstOrDefault(x => x.IsCreating || x.IsDragDropping || x.IsPasting);
                        DesktopShellViewModel savedOwner = view == null
                            ? FindSavedDesktopOwner(e.FullPath)
                            : null;
                        view ??= savedOwner;
                        // 自动整理新文件
                        if (view == null && App.Config.AutoArrangeCreated && AppManager.Current.Account.User != null && AppManager.Current.Account.User.IsVip)
                        {
                            if (Directory.Exists(e.FullPath))
                                view = ArrangeRuleViewModel.Folder.TargetView;
                            else if (File.Exists(e.FullPath))
                            {
                                string extension = Path.GetExtension(e.FullPath);
                                // Temporary and partial-download extensions are still filed, but
                                // they do not trigger the notice.
                                isTemp = new[] { ".tmp", ".crdownload" }.Contains(extension, StringComparer.OrdinalIgnoreCase);
                                var rules = ArrangeRuleViewModel.DefaultGroupRules.Where(x => x.Keywords != null);
                                // Extensions from Path.GetExtension include the leading dot, so a
                                // keyword matches only in that form, such as ".txt". A rule
                                // without a target board falls back to the main board.
                                var rule = rules.FirstOrDefault(x => x.Keywords.Contains(extension, StringComparer.OrdinalIgnoreCase));
                                if (rule != null)
                                    view = rule.TargetView ?? MainBox;
                                else
                                    view = ArrangeRuleViewModel.Other.TargetView;
                            }
                            try
                            {
                                // 检查文件或文件夹是否具有隐藏属性
                                isHidden = File.GetAttributes(e.FullPath).HasFlag(FileAttributes.Hidden);
                            }
                            catch { }
                        }
                        // 将新文件放入桌面最终文件列表
                        view ??= MainBox;
                        // The config save is requested only when the add reports success.
                        if (view.AddNewItem(e.FullPath, savedOwner != null))
                            Program.CurrentApp?.RequestSaveConfig();
                        // 提示用户已自动整理
                        if (savedOwner == null && !isHidden && !isTemp && !App.Config.NotPromptAutoArrangeCreatedAgain && view != MainBox && !view.IsCreating && !view.IsDragDropping && !view.IsPasting)
                        {
                            // The short delay lets the add finish before the modal notice opens.
                            await Task.Delay(100);
                            MsgBoxDialog dlg = new MsgBoxDialog() { ShowCancel = false, ShowNotPromptAgain = true };
                            dlg.ShowDialog(LanguageHelper.GetResourceValue("L_Ui_NewFilesHaveBeenOrganizedIntoTheir"), string.Format(LanguageHelper.GetResourceValue("L_ArrangeNewFileBody"), e.Name, view.Title));
                            // Stores the dialog's checkbox, so choosing not to be asked again
                            // turns off later notices.
                            App.Config.NotPromptAutoArrangeCreatedAgain = dlg.NotPromptAgain;
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteArrangeDebugLog($"DesktopShell watcher created event failed file={e.FullPath}, type={ex.GetType().FullName}, message={ex.Message}");
                    }
                });
                // Events start only after all handlers are attached. The watcher is disposed when
                // the process exits.
                watcher.EnableRaisingEvents = true;
                AppDomain.CurrentDomain.ProcessExit += (_, _) =>
                {
                    watcher.EnableRaisingEvents = false;
                    watcher.Dispose();
                };
            }
            catch (Exception ex)
            {
                WriteArrangeDebugLog($"DesktopShell watcher init failed dir={dirPath}, type={ex.GetType().FullName}, message={ex.Message}");
            }
        }

        /// <summary>
        /// Renames a shell item. For desktop entries it waits up to two seconds for the watcher to
        /// confirm the new name and then moves the board's records to it.
        /// </summary>
        internal static async Task RenameItemAsync(
            ShellItemViewModel item, string newName, bool appendExtension)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            if (string.IsNullOrWhiteSpace(newName)) throw new ArgumentException(
                "A name is required.", nameof(newName));
            string oldPath = item.FilePath;
            // Entries outside the desktops are renamed without waiting for confirmation.
            if (!IsDesktopFileItem(oldPath))
            {
                if (!ExplorerHelper.RenameFile(oldPath, newName, appendExtension))
                    WriteArrangeDebugLog($"ShellItem.Rename operation failed file={oldPath}");
                return;
            }
            // Continuations run asynchronously so that completing this from the watcher thread
            // does not run the rest of this method on that thread.
            var completion = new TaskCompletionSource<string>(
                TaskCreationOptions.RunContinuationsAsynchronously);
            // If a rename of the same path is already waiting, this call returns without renaming.
            if (!pendingRenames.TryAdd(oldPath, completion)) return;
            try
            {
                if (!ExplorerHelper.RenameFile(oldPath, newName, appendExtension))
                {
                    WriteArrangeDebugLog($"ShellItem.Rename operation failed file={oldPath}");
                    return;
                }
                Task confirmed = await Task.WhenAny(completion.Task, Task.Delay(
                    TimeSpan.FromSeconds(2)));
                if (confirmed != completion.Task)
                {
                    // On timeout the records still name the old path. A later Renamed or Deleted
                    // event, or a recovery pass, has to reconcile them.
                    WriteArrangeDebugLog($"ShellItem.Rename confirmation timed out file={oldPath}; original record retained for recovery");
                    return;
                }
                // The queued watcher action may also apply the same rename. That second call finds
                // the item under its new path and returns without changing anything more.
                ApplyDesktopRename(oldPath, await completion.Task);
            }
            finally
            {
                // Always removes the registration, so the next rename of this path can register.
                pendingRenames.TryRemove(oldPath, out _);
            }
        }

        /// <summary>
        /// Moves one board's records, manual position and shell item from oldPath to newPath.
        /// Returns false when nothing is known about either path, so the caller can file the entry
        /// another way.
        /// </summary>
        internal static bool ApplyDesktopRename(string oldPath, string newPath)
        {
            // A new path outside the desktops or with an invalid name is never applied.
            if (string.IsNullOrWhiteSpace(oldPath) || CreateDesktopItem(newPath) == null)
                return false;
            // A shown item decides the owner first. Otherwise a board whose saved records name the
            // old path is used.
            FindViewAndItem(oldPath, out DesktopShellViewModel view, out ShellItemViewModel item);
            if (view == null)
                view = MainViewModel.Instance.DesktopShellViews.FirstOrDefault(x =>
                    x.DesktopItems?.Any(record => TryGetItemFilePath(record, out string path) &&
                        string.Equals(path, oldPath, StringComparison.OrdinalIgnoreCase)) == true);
            if (view == null)
            {
                // No owner for the old path: report it as handled only if the new path is already
                // shown or claimed somewhere.
                return FindViewAndItem(newPath, out _, out _) || FindSavedDesktopOwner(newPath) != null;
            }
            view.RenameManualDesktopPosition(oldPath, newPath);
            view.ForgetDesktopItem(oldPath);
            DesktopItem renamedItem = CreateDesktopItem(newPath);
            // The main board keeps no records. Other boards append the new name, and it stays
            // marked unloaded until its item loads.
            if (view != MainBox)
            {
                view.DesktopItems ??= new List<DesktopItem>();
                view.DesktopItems.Add(renamedItem);
                view.RememberUnloadedDesktopItem(newPath);
            }
            if (item != null)
            {
                // If the item cannot reload under its new name, it is removed from the board
                // instead of keeping a stale entry.
                if (item.Load(newPath)) view.unloadedDesktopPaths.Remove(newPath);
                else view.ShellItems.Remove(item);
            }
            else if (view.HasLoadedItems) view.AddNewItem(newPath, false);
            view.UpdateDesktopItems();
            // During an arrange run the config is not saved here.
            if (!MainViewModel.Instance.IsArranging) Program.CurrentApp?.publicSaveConfig();
            return true;
        }

        /// <summary>
        /// The action is always queued. A drain is scheduled at Background priority only while the
        /// dispatcher is alive, so actions queued during shutdown are not run.
        /// </summary>
        private static void QueueDesktopWatcherAction(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            watcherActions.Enqueue(action);
            Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.HasShutdownStarted || dispatcher.HasShutdownFinished) return;
            // Several scheduled drains may pile up, and later ones find the queue empty.
            dispatcher.BeginInvoke((Action)DrainWatcherActions, DispatcherPriority.Background);
        }

        internal static void DrainWatcherActions()
        {
            // A nested call, such as from a dispatcher frame pumped inside an action, returns at
            // once. The outer loop picks up whatever was queued, so actions run one at a time in
            // queue order.
            if (drainingWatcherActions) return;
            drainingWatcherActions = true;
            try
            {
                while (watcherActions.TryDequeue(out Action action))
                {
                    // A failing action is logged and the loop goes on with the next one.
                    try { action(); }
                    catch (Exception ex)
                    {
                        WriteArrangeDebugLog($"DesktopShell watcher event failed type={ex.GetType().FullName}, message={ex.Message}");
                    }
                }
            }
            finally { drainingWatcherActions = false; }
        }

        /// <summary>
        /// Finds the first shell item on any board whose path matches without regard to case, and
        /// the first board that holds it. Both outputs are null when there is no match.
        /// </summary>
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

        /// <summary>
        /// A shown entry is reloaded. An unshown entry is added only to the board whose records
        /// claim it, and otherwise the change is ignored.
        /// </summary>
        private static void RefreshDesktopItem(string filePath)
        {
            if (FindViewAndItem(filePath, out _, out var item))
                item.Load(filePath);
            else
            {
                var owner = FindSavedDesktopOwner(filePath);
                if (owner != null && owner.AddNewItem(filePath, true))
                {
                    owner.UpdateDesktopItems();
                    Program.CurrentApp?.RequestSaveConfig();
                }
            }
        }

        /// <summary>
        /// Appends a timestamped line to a log file in the app data folder and forwards the message
        /// to the shared logger. Any failure is swallowed, so logging never breaks the caller.
        /// </summary>
        internal static void WriteArrangeDebugLog(string message)
        {
            try
            {
                string logPath = System.IO.Path.Combine(App.AppdataDirPath, "DesktopArrangeDebug.log");
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(logPath));
                File.AppendAllText(logPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
                Netpower.Common.NetpowerDev.Logger.Debug(message, "Debug");
            }
            catch { }
        }

        /// <summary>
        /// Summarizes paths as counts per extension, with folders and extensionless files in their
        /// own groups, largest group first. Example: a.txt, B.TXT, notes, and folder Docs give
        /// ".txt:2, &lt;DIR&gt;:1, &lt;NO_EXT&gt;:1".
        /// </summary>
        private static string GetPathSummary(IEnumerable<string> paths)
        {
            try
            {
                return string.Join(", ", paths
                    .GroupBy(path =>
                    {
                        if (Directory.Exists(path)) return "<DIR>";
                        string extension = Path.GetExtension(path);
                        return string.IsNullOrEmpty(extension) ? "<NO_EXT>" : extension;
                    }, StringComparer.OrdinalIgnoreCase)
                    .OrderByDescending(group => group.Count())
                    .ThenBy(group => group.Key)
                    .Select(group => $"{group.Key}:{group.Count()}"));
            }
            catch (Exception ex)
            {
                return "summary failed: " + ex.Message;
            }
        }

        /// <summary>
        /// Lists files and folders at the top level of one folder. succeeded is true only when the
        /// folder existed and was read fully, so a missing folder counts as incomplete.
        /// </summary>
        private static string[] EnumerateFileSystemEntriesSafe(string dirPath, out bool succeeded)
        {
            succeeded = false;
            try
            {
                if (string.IsNullOrWhiteSpace(dirPath) || !Directory.Exists(dirPath)) return Array.Empty<string>();
                var paths = Directory.EnumerateFileSystemEntries(dirPath).ToArray();
                succeeded = true;
                return paths;
            }
            catch (Exception ex)
            {
                WriteArrangeDebugLog("DesktopShell enumerate entries failed dir=" + dirPath + ", type=" + ex.GetType().FullName + ", message=" + ex.Message);
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// Returns the folder's files, or an empty array when it is missing or unreadable. Read
        /// errors are logged.
        /// </summary>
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

        /// <summary>
        /// Same as EnumerateFilesSafe, but returns subfolders.
        /// </summary>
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
            // A call made while a load is already running is ignored.
            if (IsLoadingItems) return;
            WriteArrangeDebugLog($"DesktopShell.LoadItems start title={Title}, id={ID}, isMainBox={this == MainBox}, isFirstLoad={isFirstLoad}");
            string[] filePaths;
            if (this == MainBox)
            {
                // Enumeration runs off the UI thread. The result is deduplicated across both
                // folders, and it is complete only if both reads succeeded.
                var snapshot = await Task.Run(() =>
                {
                    string[] userPaths = EnumerateFileSystemEntriesSafe(UserDesktopPath, out bool userComplete);
                    string[] commonPaths = EnumerateFileSystemEntriesSafe(CommonDesktopPath, out bool commonComplete);
                    return new
                    {
                        Paths = userPaths.Concat(commonPaths).Distinct(StringComparer.OrdinalIgnoreCase).ToArray(),
                        Complete = userComplete && commonComplete
                    };
                });
                // This snapshot lets RemoveConfirmedMissingDesktopItems tell a truly missing
                // record from one that is just not loaded.
                DesktopSnapshotPaths = new HashSet<string>(snapshot.Paths, StringComparer.OrdinalIgnoreCase);
                HasCompleteDesktopSnapshot = snapshot.Complete;
                IEnumerable<string> grouped = MainViewModel.Instance.DesktopShellViews
                    .Where(x => x != MainBox).SelectMany(x => x.GetReservedDesktopPaths());
                // The main board loads only entries no other board reserves.
                filePaths = snapshot.Paths.Except(grouped, StringComparer.OrdinalIgnoreCase).ToArray();
                WriteArrangeDebugLog($"DesktopShell.MainBox paths all={snapshot.Paths.Length}, complete={snapshot.Complete}, load={filePaths.Length} [{GetPathSummary(filePaths)}]");
            }
            else
            {
                var paths = new List<string>();
                // Reset here, then set again for each invalid record found during this load.
                NeedsDesktopItemRecovery = false;
                // First load uses the persisted order; later loads include files created after startup.
                if (isFirstLoad)
                    foreach (var record in DesktopItems ?? new List<DesktopItem>())
                    {
                        // On the first load only the saved records are read, so remembered
                        // unloaded paths are not added at this step.
                        if (TryGetItemFilePath(record, out string path)) paths.Add(path);
                        else
                        {
                            NeedsDesktopItemRecovery = true;
                            WriteArrangeDebugLog("DesktopShell invalid saved record skipped title=" + Title);
                        }
                    }
                else
                    paths.AddRange(ShellItems.Where(x => x.FolderID == Guid.Empty).Select(x => x.FilePath)
                        .Concat(unloadedDesktopPaths));
                filePaths = paths.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
                // The remembered set is rebuilt from this load, and paths that fail to load are
                // expected to be remembered again by the load path.
                unloadedDesktopPaths.Clear();
            }
            await LoadItemsAsync(filePaths, true, true);
            // Cleared after the first load finishes, so a load that throws keeps the persisted
            // order for the next try.
            isFirstLoad = false;
            WriteArrangeDebugLog($"DesktopShell.LoadItems end title={Title}, id={ID}, shellItems={ShellItems.Count}, visible={VisibleItemsCount}");
        }

        // 添加指定文件项到桌面
        public void AddNewItem(ShellItemViewModel sourceItem)
        {
            // Null and already-present items are ignored.
            if (sourceItem == null || ShellItems.Contains(sourceItem)) return;
            // 删除重复文件
            if (sourceItem.FolderID == Guid.Empty && IsDesktopFileItem(sourceItem.FilePath))
                RemoveDuplicateDesktopItems(sourceItem.FilePath, this);
            // A board with no saved layout starts tracking its layout as soon as it gets an item
            // from outside a load.
            if (!IsLoadingItems && DesktopItems == null) HasLoadedItems = true;
            // The new item is placed last and takes this board's icon size and view mode. It
            // starts unselected.
            sourceItem.PositionIndex = ShellItems.Count;
            sourceItem.IconSize = IconSize;
            sourceItem.IsListView = IsListView;
            sourceItem.IsSelected = false;
            sourceItem.IsFirstSelected = false;
            UpdateItemVisible(sourceItem);
            // The add raises CollectionChanged, which rebuilds the saved layout. The unloaded mark
            // is cleared afterwards.
            ShellItems.Add(sourceItem);
            if (sourceItem.FolderID == Guid.Empty) MarkDesktopItemLoaded(sourceItem.FilePath);
        }

        // 加载指定桌面整理规则对应的项
        public async Task LoadArrangeRuleItemsAsync(ArrangeRuleViewModel rule)
        {
            // Picks desktop entries for one rule: folders for the Folder rule, files with no known
            // extension for the Other rule, and files whose extension is in the rule's keywords
            // for the rest.
            IEnumerable<string> paths;
            if (rule == ArrangeRuleViewModel.Folder)
                paths = EnumerateDirectoriesSafe(UserDesktopPath).Concat(EnumerateDirectoriesSafe(CommonDesktopPath));
            else if (rule == ArrangeRuleViewModel.Other)
                paths = EnumerateFilesSafe(UserDesktopPath).Concat(EnumerateFilesSafe(CommonDesktopPath))
                    .Where(x => !ArrangeRuleViewModel.KnownExtensions.Contains(Path.GetExtension(x), StringComparer.OrdinalIgnoreCase));
            else
            {
                paths = EnumerateFilesSafe(UserDesktopPath).Concat(EnumerateFilesSafe(CommonDesktopPath))
                    .Where(x => rule.Keywords.Contains(Path.GetExtension(x), StringComparer.OrdinalIgnoreCase)).ToArray();
            }
            await LoadItemsAsync(paths, false, false);
        }

        // 一键整理桌面
        public static void OneKeyArrange(bool isAuto)
        {
            // Reports the click under its entry point before any VIP check, so denied attempts are
            // still tracked under the same event id.
            GeneralHelper.ReportButtonClickEvent(isAuto ? "桌面整理窗口" : "桌面右键菜单", "一键整理桌面");
            string arrangeTaskId = SDTrackHelper.CreateEventId();
            string arrangeEntryText = isAuto ? "桌面整理窗口" : "桌面右键菜单";
            string arrangeEntry = isAuto ? "auto" : "context_menu";
            bool isVip = AppManager.Current.Account.User?.IsVip == true;
            int ruleCount = ArrangeRuleViewModel.DefaultGroupRules.Count(x => x.Keywords != null);
            int itemCount = MainBox.ShellItems.Count;
            SDTrackHelper.ReportDesktopArrangeClick(
                arrangeEntryText,
                arrangeTaskId,
                arrangeEntry,
                isVip,
                ruleCount,
                itemCount);

            if (isAuto)
            {
                // Automatic runs by non-VIP users are reported as denied and stop without a
                // dialog.
                if (AppManager.Current.Account.User?.IsVip != true)
                {
                    SDTrackHelper.ReportDesktopArrange(arrangeEntryText, "权限不足", arrangeTaskId, arrangeEntry, false, ruleCount, itemCount, null, null);
                    return;
                }
            }
            else
            {
                if (AppManager.Current.Account.User?.IsVip != true)
                {
                    SDTrackHelper.ReportDesktopArrange(arrangeEntryText, "权限不足", arrangeTaskId, arrangeEntry, false, ruleCount, itemCount, null, null);
                    // Manual runs by non-VIP users get a dialog on the app dispatcher. Accepting
                    // it records where a purchase started.
                    Program.CurrentApp.Dispatcher.Invoke(() =>
                    {
                        if (new MsgBoxDialog() { OKText = LanguageHelper.GetResourceValue("L_ShowWindow_11") }.ShowDialog(LanguageHelper.GetResourceValue("L_ShowWindow_18"), LanguageHelper.GetResourceValue("L_ShowWindow_19")))
                        {
                            App.Config.PurchaseSource = "桌面整理 - 一键整理";
                        }
                    });
                    return;
                }
            }

            // VIP users go on to the arrange passes with the tracking values gathered above.
            ApplyCurrentArrangeRules(arrangeTaskId, arrangeEntry, isVip, ruleCount, itemCount);
        }

        /// <summary>
        /// Entry for callers without a tracked entry point. It uses a fresh event id and the entry
        /// "unknown".
        /// </summary>
        public static bool ApplyCurrentArrangeRules()
        {
            return ApplyCurrentArrangeRules(
                SDTrackHelper.CreateEventId(),
                "unknown",
                AppManager.Current.Account.User?.IsVip == true,
                ArrangeRuleViewModel.DefaultGroupRules.Count(x => x.Keywords != null),
                MainBox.ShellItems.Count);
        }

        /// <summary>
        /// Moves main-board items in three passes: folders, then files matched by rules, then files
        /// with unknown extensions. Items moved by an earlier pass or rule are no longer on the
        /// main board, so a file matched by two rules goes to the first one.
        /// </summary>
        private static bool ApplyCurrentArrangeRules(string arrangeTaskId, string entry, bool isVip, int ruleCount, int itemCount)
        {
            Stopwatch sw = Stopwatch.StartNew();
            SDTrackHelper.ReportDesktopArrange(
                "桌面整理流程",
                "开始",
                arrangeTaskId,
                entry,
                isVip,
                ruleCount,
                itemCount,
                null,
                null);
            try
            {
                // 将所有文件夹步移到文件夹规则项
                if (ArrangeRuleViewModel.Folder.TargetView != MainBox)
                {
                    // ToArray snapshots the matches because the loop removes items from the
                    // collection it reads.
                    foreach (var item in MainBox.ShellItems.Where(x => x.IsFolder).ToArray())
                    {
                        MainBox.ShellItems.Remove(item);
                        ArrangeRuleViewModel.Folder.TargetView.AddNewItem(item);
                    }
                }
                // 全部步移到指定路径的项
                foreach (var rule in ArrangeRuleViewModel.DefaultGroupRules.Where(x => x.Keywords != null && x.TargetView != MainBox))
                {
                    foreach (var item in MainBox.ShellItems.Where(x => !x.IsFolder && rule.Keywords.Contains(x.Extension, StringComparer.OrdinalIgnoreCase)).ToArray())
                    {
                        MainBox.ShellItems.Remove(item);
                        rule.TargetView.AddNewItem(item);
                    }
                }
                // 将所有其余文档步移到其它规则项
                if (ArrangeRuleViewModel.Other.TargetView != MainBox)
                {
                    // This pass takes only top-level items whose extension is in no known list.
                    foreach (var item in MainBox.ShellItems.Where(x => !x.IsFolder && x.FolderID == Guid.Empty && !ArrangeRuleViewModel.KnownExtensions.Contains(x.Extension, StringComparer.OrdinalIgnoreCase)).ToArray())
                    {
                        MainBox.ShellItems.Remove(item);
                        ArrangeRuleViewModel.Other.TargetView.AddNewItem(item);
                    }
                }
                // The elapsed time covers only the move passes and is reported with the success.
                sw.Stop();
                SDTrackHelper.ReportDesktopArrange(
                    "桌面整理流程",
                    "成功",
                    arrangeTaskId,
                    entry,
                    isVip,
                    ruleCount,
                    itemCount,
                    sw.ElapsedMilliseconds,
                    null);
                return true;
            }
            catch (Exception ex)
            {
                // Items moved before the failure stay on their new boards. The failure is reported
                // with the exception and logged, and false is returned.
                sw.Stop();
                SDTrackHelper.ReportDesktopArrange(
                    "桌面整理流程",
                    "失败",
                    arrangeTaskId,
                    entry,
                    isVip,
                    ruleCount,
                    itemCount,
                    sw.ElapsedMilliseconds,
                    ex);
                Netpower.Common.NetpowerDev.Logger.Debug($"Apply arrange rules failed: {ex}", "DesktopArrange");
                return false;
            }
        }
    }
}
