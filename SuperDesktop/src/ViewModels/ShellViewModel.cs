/*
 * Holds one box of desktop items: the ShellItems collection, which items are visible under the
 * hidden-file settings and search keyword, and their order. Order comes from PositionIndex and the
 * saved key-to-index map ShellItemsSortDic; for the main box in manual layout, it comes instead
 * from grid cells per item in DesktopMonitorPositions, computed over the monitors passed to
 * UpdateDesktopMonitors. Collection changes, property setters and LoadItemsAsync all end in
 * Reposition, which renumbers items and refreshes grid positions. While a batch load runs,
 * IsLoadingItems suppresses that work, and one Reposition(true) follows the batch. Drags started
 * by DoDragDrop publish the source box through a static field, so DragEnter and Drop on any box
 * can choose an effect, reorder items, move them between desktops or run file operations. The
 * remaining commands pass the selection to ExplorerHelper and ShellContextMenu.
 */
using Newtonsoft.Json;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Threading;

using Control = System.Windows.Controls.Control;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace SuperDesktop.ViewModels
{
    /// <summary>
    /// When serialized with Json.NET, the public properties without JsonIgnore make up the stored
    /// state of a box; the JsonIgnore members are runtime-only.
    /// </summary>
    public partial class ShellViewModel : Mvvm.ViewModelBase
    {
        #region Fields

        private string title;

        private int iconSize;

        private bool isListView;

        private SortMode sortMode;

        private bool reverseSort;

        private bool autoSort;

        private bool isManualLayout;

        private bool searchBoxVisible;

        private string searchKeyword;

        private double layoutLeft;

        private double layoutTop;

        private double layoutWidth;

        private double layoutHeight;

        /// <summary>
        /// Starts at 1 so the DpiScale setter pushes to items only once a different scale is
        /// assigned.
        /// </summary>
        private double dpiScale = 1d;

        /// <summary>
        /// Shared by every box. DoDragDrop sets it for the duration of its call and clears it in
        /// its finally block. The drop target reads it to learn which box the drag came from and to
        /// get that box's drag offsets.
        /// </summary>
        private static ShellViewModel DraggingShellViewModel;

        /// <summary>
        /// Counter raised and lowered around the copy, move or link in Drop and read by
        /// IsDesktopFileOperationInProgress. Because it is a counter, a nested Drop during an
        /// operation keeps it above zero until the outer operation finishes.
        /// </summary>
        private static int desktopFileOperationDepth;

        /// <summary>
        /// Pixel offset captured by DoDragDrop. GetDragVisualPoint uses it to turn the drop pointer
        /// into the point where the dragged visual's origin lands, which decides the grid cell on
        /// the main box.
        /// </summary>
        private Vector? dragOriginOffsetPixels;

        /// <summary>
        /// Pixel offset to the dragged visual's centre. TryReorderDraggedItems uses it to compute
        /// the list insertion index.
        /// </summary>
        private Vector? dragCenterOffsetPixels;

        #endregion

        #region Properties

        /// <summary>
        /// Items control whose generated containers GetVisibleItemRects measures; while it is null
        /// no rects are produced.
        /// </summary>
        [JsonIgnore]
        public ItemsControl ShellViewControl { get; set; }

        /// <summary>
        /// 该 ShellView 的 View。
        /// </summary>
        [JsonIgnore]
        public Control View { get; set; }

        /// <summary>
        /// 可见的文件或快捷方式的项数。
        /// </summary>
        [JsonIgnore]
        public int VisibleItemsCount => VisibleItems.Count();

        /// <summary>
        /// 该 ShellView 的所有文件或快捷方式。
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<ShellItemViewModel> ShellItems { get; }

        /// <summary>
        /// 该 ShellView 的所有可见的文件或快捷方式。
        /// </summary>
        [JsonIgnore]
        public IEnumerable<ShellItemViewModel> VisibleItems => ShellItems.Where(x => x.Visible);

        /// <summary>
        /// 该 ShellView 的所有选中的文件或快捷方式。
        /// </summary>
        [JsonIgnore]
        public IEnumerable<ShellItemViewModel> SelectedItems => VisibleItems.Where(x => x.IsSelected).OrderBy(x => !x.IsFirstSelected);

        /// <summary>
        /// 标题。
        /// </summary>
        public string Title
        {
            // Null or empty assignments are ignored, so a box keeps its previous title.
            get => title;
            set
            {
                if (!string.IsNullOrEmpty(value))
                    Set(ref title, value);
            }
        }


        /// <summary>
        /// DPI 缩放比例。
        /// </summary>
        [JsonIgnore]
        public double DpiScale
        {
            get => dpiScale;
            // Each item gets the new scale only when the value really changes.
            set
            {
                if (dpiScale != value)
                {
                    Set(ref dpiScale, value);

                    foreach (var item in ShellItems)
                        item.DpiScale = value;
                }
            }
        }

        /// <summary>
        /// 图标大小。
        /// </summary>
        public int IconSize
        {
            get => iconSize;
            // Pushes the size to every item, then recomputes grid positions, because the
            // DesktopMonitorLayout built there takes IconSize as input.
            set
            {
                if (iconSize != value)
                {
                    Set(ref iconSize, value);

                    foreach (var item in ShellItems)
                        item.IconSize = value;

                    RefreshDesktopMonitorPositions();
                }
            }
        }

        /// <summary>
        /// 是否为列表视图。
        /// </summary>
        public bool IsListView
        {
            get => isListView;
            set
            {
                if (isListView != value)
                {
                    Set(ref isListView, value);

                    foreach (var item in ShellItems)
                        item.IsListView = value;
                }
            }
        }

        /// <summary>
        /// 排序模式。
        /// </summary>
        public SortMode SortMode
        {
            get => sortMode;
            // For the main box, leaving manual layout also clears DesktopMonitorPositions (see
            // IsManualLayout). Clearing ShellItemsSortDic first matters: ApplySavedSortOrder
            // returns early on an empty map, so the new sort is not overridden by the old saved
            // order. Reposition then refills the map.
            set
            {
                if (sortMode != value)
                {
                    Set(ref sortMode, value);

                    if (IsMainBox)
                        IsManualLayout = false;

                    ShellItemsSortDic.Clear();
                    Reposition(true);
                }
            }
        }

        /// <summary>
        /// 是否反转排序。
        /// </summary>
        public bool ReverseSort
        {
            get => reverseSort;
            // Same reset as SortMode: the saved order is dropped so that Reposition(true) shows
            // the reversed sort and then saves it.
            set
            {
                if (reverseSort != value)
                {
                    Set(ref reverseSort, value);

                    if (IsMainBox)
                        IsManualLayout = false;

                    ShellItemsSortDic.Clear();
                    Reposition(true);
                }
            }
        }

        /// <summary>
        /// 是否自动排序。
        /// </summary>
        public bool AutoSort
        {
            get => autoSort;
            // Only switching it on resets manual layout and the saved order and re-sorts.
            // Switching it off keeps the current order and positions untouched.
            set
            {
                if (autoSort != value)
                {
                    Set(ref autoSort, value);

                    if (value)
                    {
                        if (IsMainBox)
                            IsManualLayout = false;

                        ShellItemsSortDic.Clear();
                    }

                    if (value)
                        Reposition(true);
                }
            }
        }

        /// <summary>
        /// Item key to index. Outside main-box manual layout, after a normalization it holds the
        /// visible order 0..n-1. In main-box manual layout, it holds stored indexes that
        /// RefreshDesktopMonitorPositions feeds to Migrate for items without a grid position.
        /// </summary>
        public Dictionary<string, int> ShellItemsSortDic { get; } = new Dictionary<string, int>();

        /// <summary>
        /// Item key to grid position, with keys compared case-insensitively. It is filled only in
        /// manual layout, and clearing it makes the next refresh derive positions again.
        /// </summary>
        public Dictionary<string, DesktopIconPosition> DesktopMonitorPositions { get; } =
            new Dictionary<string, DesktopIconPosition>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Starts as an empty array, so the Length checks in the layout methods work before
        /// UpdateDesktopMonitors runs.
        /// </summary>
        private DesktopMonitor[] desktopMonitors = Array.Empty<DesktopMonitor>();

        /// <summary>
        /// 是否已使用手动排列模式。
        /// </summary>
        public bool IsManualLayout
        {
            get => isManualLayout;
            // The setter assigns even when the value is unchanged. Turning manual layout off
            // discards all grid positions, so turning it on later starts again from Migrate.
            set
            {
                Set(ref isManualLayout, value);

                if (!value)
                    DesktopMonitorPositions.Clear();
            }
        }

        /// <summary>
        /// Keeps a copy of the array, so later changes to the caller's array do not reach the
        /// layout. Non-main boxes and an empty array leave the previous monitors in place.
        /// </summary>
        internal void UpdateDesktopMonitors(DesktopMonitor[] monitors)
        {
            if (monitors == null)
                throw new ArgumentNullException(nameof(monitors));

            if (!IsMainBox || monitors.Length == 0)
                return;

            desktopMonitors = monitors.ToArray();
            RefreshDesktopMonitorPositions();
        }

        /// <summary>
        /// Replaces the grid positions with entries from storage and lays the icons out again.
        /// </summary>
        internal void RestoreDesktopMonitorPositions(
            IDictionary<string, DesktopIconPosition> positions)
        {
            // Drops blank keys and null positions and copies each position. The snapshot is
            // materialized before the Clear below, so passing DesktopMonitorPositions itself still
            // works.
            var normalized = (positions ?? new Dictionary<string, DesktopIconPosition>())
                .Where(p => !string.IsNullOrWhiteSpace(p.Key) && p.Value != null)
                .Select(p => new KeyValuePair<string, DesktopIconPosition>(p.Key, p.Value.Copy()))
                .ToArray();

            DesktopMonitorPositions.Clear();
            foreach (var entry in normalized)
                DesktopMonitorPositions[entry.Key] = entry.Value;

            RefreshDesktopMonitorPositions();
        }

        /// <summary>
        /// Gives every item with a key a DesktopDisplayPosition on the monitor grid. It is skipped
        /// during a batch load; LoadItemsAsync ends with Reposition, which calls it once.
        /// </summary>
        private void RefreshDesktopMonitorPositions()
        {
            if (!IsMainBox || desktopMonitors.Length == 0 || IsLoadingItems)
                return;

            // Cell geometry depends on icon size and icon font size; a font size below 1 is
            // treated as 1.
            var layout = new DesktopMonitorLayout(
                desktopMonitors,
                IconSize,
                Math.Max(1, App.Config.IconFontSize));

            // Points already given out in this pass. Resolve receives this set together with the
            // wanted position, and every placed point is added to it.
            var occupied = new HashSet<Point>();
            // In manual layout, items that already have a stored position are handled first, so
            // they claim their cells before items that need a derived one. Ties, and all items
            // outside manual layout, follow PositionIndex. All ShellItems are placed here, hidden
            // ones included.
            foreach (var item in ShellItems
                .OrderBy(item => IsManualLayout
                    && !string.IsNullOrWhiteSpace(item.Key)
                    && DesktopMonitorPositions.ContainsKey(item.Key) ? 0 : 1)
                .ThenBy(item => item.PositionIndex))
            {
                // An item without a key keeps whatever DesktopDisplayPosition it had.
                if (string.IsNullOrWhiteSpace(item.Key))
                    continue;

                DesktopIconPosition position = null;
                var sourceExists = IsManualLayout
                    && DesktopMonitorPositions.TryGetValue(item.Key, out position);

                if (!sourceExists)
                {
                    // The position is derived from an index: PositionIndex by default, or in
                    // manual layout the saved ShellItemsSortDic index. For example, in manual
                    // layout an item with PositionIndex 7 and a saved index 3 is migrated from 3.
                    var legacyIndex = item.PositionIndex;
                    if (IsManualLayout
                        && ShellItemsSortDic.TryGetValue(item.Key, out var savedIndex))
                    {
                        legacyIndex = savedIndex;
                    }

                    // Manual layout converts the old index through Migrate; automatic layout takes
                    // DefaultPosition for that index.
                    position = IsManualLayout
                        ? layout.Migrate(legacyIndex)
                        : layout.DefaultPosition(legacyIndex);
                }

                // The resolved cell becomes the item's point, and that point is marked as taken
                // for the items that follow.
                var resolved = layout.Resolve(position, occupied);
                item.DesktopDisplayPosition = layout.GetPoint(resolved);
                occupied.Add(item.DesktopDisplayPosition.Value);

                // Only derived positions are written back, so the next refresh treats them as
                // stored. A stored position is not overwritten here even if Resolve returned a
                // different cell.
                if (IsManualLayout && !sourceExists)
                    DesktopMonitorPositions[item.Key] = resolved;
            }
        }

        /// <summary>
        /// 搜索框的可见性。
        /// </summary>
        [JsonIgnore]
        public bool SearchBoxVisible
        {
            get => searchBoxVisible;
            // Hiding the box clears the keyword, which through SearchKeyword makes every item
            // visible again.
            set
            {
                Set(ref searchBoxVisible, value);

                if (!value)
                    SearchKeyword = null;
            }
        }

        /// <summary>
        /// 搜索关键字。
        /// </summary>
        [JsonIgnore]
        public string SearchKeyword
        {
            get => searchKeyword;
            // Each change recomputes visibility for all items and repositions them.
            set
            {
                Set(ref searchKeyword, value);
                UpdateItemsVisible();
            }
        }

        /// <summary>
        /// 是否为图框。
        /// </summary>
        public bool IsMapBox { get; set; }

        /// <summary>
        /// 目录路径。
        /// </summary>
        public virtual string DirectoryPath { get; set; }

        /// <summary>
        /// 桌面项目，用于存储项目的创建时间及上一项目的选项。
        /// </summary>
        public List<DesktopItem> DesktopItems { get; set; }

        /// <summary>
        /// 编号。
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 是否为主箱子（在设置->外观中设置的那个才为主箱子）。
        /// </summary>
        [JsonIgnore]
        public bool IsMainBox { get; protected set; }

        /// <summary>
        /// Absolute layout position, left
        /// </summary>
        [JsonIgnore]
        public double LayoutLeft
        {
            get => layoutLeft;
            set => Set(ref layoutLeft, value);
        }

        /// <summary>
        /// Absolute layout position, top
        /// </summary>
        [JsonIgnore]
        public double LayoutTop
        {
            get => layoutTop;
            set => Set(ref layoutTop, value);
        }

        /// <summary>
        /// Absolute layout position, width
        /// </summary>
        [JsonIgnore]
        public double LayoutWidth
        {
            get => layoutWidth;
            set => Set(ref layoutWidth, value);
        }

        /// <summary>
        /// Absolute layout position, height
        /// </summary>
        [JsonIgnore]
        public double LayoutHeight
        {
            get => layoutHeight;
            set => Set(ref layoutHeight, value);
        }

        /// <summary>
        /// 该 ShellView 是否正在创建。
        /// </summary>
        [JsonIgnore]
        public bool IsCreating { get; set; }

        /// <summary>
        /// 该 ShellView 是否正在拖放。
        /// </summary>
        [JsonIgnore]
        public bool IsDragDropping { get; set; }

        /// <summary>
        /// 该 ShellView 是否正在粘贴。
        /// </summary>
        [JsonIgnore]
        public bool IsPasting { get; set; }

        [JsonIgnore]
        internal bool IsLoadingItems { get; private set; }

        [JsonIgnore]
        public bool HasLoadedItems { get; protected set; }

        #endregion

        #region Commands

        /// <summary>
        /// 刷新命令。
        /// </summary>
        [JsonIgnore]
        public Mvvm.RelayCommand RefreshCommand { get; }

        /// <summary>
        /// 重命名命令。
        /// </summary>
        [JsonIgnore]
        public Mvvm.RelayCommand BeginRenameCommand { get; }

        /// <summary>
        /// 执行命令。
        /// </summary>
        [JsonIgnore]
        public Mvvm.RelayCommand ExecuteCommand { get; }

        /// <summary>
        /// 显示属性命令。
        /// </summary>
        [JsonIgnore]
        public Mvvm.RelayCommand ShowPropertiesCommand { get; }

        /// <summary>
        /// 全选命令。
        /// </summary>
        [JsonIgnore]
        public Mvvm.RelayCommand SelectAllCommand { get; }

        /// <summary>
        /// 复制命令。
        /// </summary>
        [JsonIgnore]
        public Mvvm.RelayCommand CopyCommand { get; }

        /// <summary>
        /// 剪切命令。
        /// </summary>
        [JsonIgnore]
        public Mvvm.RelayCommand CutCommand { get; }

        /// <summary>
        /// 删除命令。
        /// </summary>
        [JsonIgnore]
        public Mvvm.RelayCommand DeleteCommand { get; }

        /// <summary>
        /// Shift + 删除命令。
        /// </summary>
        [JsonIgnore]
        public Mvvm.RelayCommand ShiftDeleteCommand { get; }

        /// <summary>
        /// 粘贴命令。
        /// </summary>
        [JsonIgnore]
        public Mvvm.RelayCommand PasteCommand { get; }

        /// <summary>
        /// Ctrl + Z 撤消命令。
        /// </summary>
        [JsonIgnore]
        public Mvvm.RelayCommand UndoCommand { get; }

        /// <summary>
        /// Ctrl + Y 恢复命令。
        /// </summary>
        [JsonIgnore]
        public Mvvm.RelayCommand RedoCommand { get; }

        /// <summary>
        /// 打开窗口命令。
        /// </summary>
        [JsonIgnore]
        public Mvvm.RelayCommand NewWindowCommand { get; }

        /// <summary>
        /// 新建文件夹命令。
        /// </summary>
        [JsonIgnore]
        public Mvvm.RelayCommand NewFolderCommand { get; }

        /// <summary>
        /// 取消命令。
        /// </summary>
        [JsonIgnore]
        public Mvvm.RelayCommand CancelCommand { get; }

        /// <summary>
        /// 显示菜单命令。
        /// </summary>
        [JsonIgnore]
        public Mvvm.RelayCommand ShowMenuCommand { get; }

        /// <summary>
        /// 双击隐藏图标命令。
        /// </summary>
        [JsonIgnore]
        public Mvvm.RelayCommand HideIconsCommand { get; }

        /// <summary>
        /// 快速查看命令
        /// </summary>
        [JsonIgnore]
        public Mvvm.RelayCommand QuickLookCommand { get; }

        /// <summary>
        /// 显示搜索框命令
        /// </summary>
        [JsonIgnore]
        public Mvvm.RelayCommand ShowSearchBoxCommand { get; }

        #endregion

        #region Ctor

        /// <summary>
        /// Every property-changing event of ShellItems is routed to ItemsCollectionChanged.
        /// </summary>
        public ShellViewModel()
        {
            ShellItems = new ObservableCollection<ShellItemViewModel>();

            ShellItems.CollectionChanged += ItemsCollectionChanged;

            // When Explorer's hidden or system-hidden file display setting changes, visibility is
            // recomputed for all items.
            ExplorerHelper.HiddenFileVisibleChanged += (sender, e) => UpdateItemsVisible();
            ExplorerHelper.SystemHiddenFileVisibieChanged += (sender, e) => UpdateItemsVisible();

            // The task returned by LoadItemsAsync is not awaited by the command.
            RefreshCommand = new Mvvm.RelayCommand(() => LoadItemsAsync());
            BeginRenameCommand = new Mvvm.RelayCommand(BeginRename);
            ExecuteCommand = new Mvvm.RelayCommand(Execute);
            ShowPropertiesCommand = new Mvvm.RelayCommand(ShowProperties);
            SelectAllCommand = new Mvvm.RelayCommand(SelectAll);
            CopyCommand = new Mvvm.RelayCommand(Copy);
            CutCommand = new Mvvm.RelayCommand(Cut);
            DeleteCommand = new Mvvm.RelayCommand(Delete);
            ShiftDeleteCommand = new Mvvm.RelayCommand(ShiftDelete);
            PasteCommand = new Mvvm.RelayCommand(Paste);
            UndoCommand = new Mvvm.RelayCommand(Undo);
            RedoCommand = new Mvvm.RelayCommand(Redo);
            NewWindowCommand = new Mvvm.RelayCommand(NewWindow);
            NewFolderCommand = new Mvvm.RelayCommand(NewFolder);
            CancelCommand = new Mvvm.RelayCommand(Cancel);
            ShowMenuCommand = new Mvvm.RelayCommand(ShowMenu);
            HideIconsCommand = new Mvvm.RelayCommand(HideIcons);
            QuickLookCommand = new Mvvm.RelayCommand(QuickLook);
            ShowSearchBoxCommand = new Mvvm.RelayCommand(ShowSearchBox);
        }

        /// <summary>
        /// 当 ShellItems 发生变化时。
        /// </summary>
        private async void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // During a batch load, repositioning waits for the single Reposition(true) at the end
            // of LoadItemsAsync.
            if (!IsLoadingItems)
                Reposition(AutoSort);

            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                foreach (ShellItemViewModel item in e.NewItems)
                {
                    // Stamps each new item with this box's ID.
                    item.ArrangeID = ID;
                }

                // After a create, drag-drop or paste, a single new item becomes the first-selected
                // item. The three flags are reset even when several items arrived at once.
                if (IsCreating || IsDragDropping || IsPasting)
                {
                    if (e.NewItems.Count == 1)
                    {
                        ShellItemViewModel item = (ShellItemViewModel) e.NewItems[0];

                        item.IsFirstSelected = true;

                        if (IsCreating)
                        {
                            // A newly created shortcut opens the shortcut dialog, and any other
                            // created item enters rename mode.
                            if (item.IsLink)
                                ExplorerHelper.ShowCreateShortcutDialog(item.FilePath);
                            else
                            {
                                // The await returns control to the code raising the event, so
                                // rename starts only after the collection change has been fully
                                // handled. In this case the flag reset below also runs only after
                                // the 20 ms.
                                await Task.Delay(20);
                                item.IsRenaming = true;
                            }
                        }
                    }

                    IsPasting = IsCreating = IsDragDropping = false;
                }
            }
        }

        #endregion

        #region Abstract & Virtual Methods

        #region Select

        /// <summary>
        /// 重新定位。
        /// </summary>
        /// <param name="sort">是否排序。</param>
        public void Reposition(bool sort = false)
        {
            // In main-box manual layout, order does not matter: each item keeps its grid cell, so
            // only positions and the count are refreshed.
            if (IsMainBox && IsManualLayout)
            {
                ApplyManualDesktopLayout();
                RaisePropertyChanged(nameof(VisibleItemsCount));
                return;
            }

            // The starting order is the current PositionIndex, which also breaks ties in the sorts
            // below.
            IEnumerable<ShellItemViewModel> items = VisibleItems.OrderBy(x => x.PositionIndex);

            if (sort)
            {
                // Sort modes not listed here keep the PositionIndex order.
                switch (sortMode)
                {
                    case SortMode.DisplayName:
                        items = items.OrderBy(x => x.DisplayName);
                        break;
                    case SortMode.FileSize:
                        items = items.OrderBy(x => x.FileSize);
                        break;
                    case SortMode.FileType:
                        items = items.OrderBy(x => x.FileType);
                        break;
                    case SortMode.ModifiedTime:
                        items = items.OrderBy(x => x.ModifiedTime);
                        break;
                }

                // This is a new primary ordering, and the mode sort above survives as the
                // tie-breaker because LINQ OrderBy is stable. Special folders with a non-empty
                // FolderID come first (false sorts before true), then folders, then files. Example
                // with name sort: Computer, Recycle Bin, "Docs", "Music", "a.txt", "b.txt".
                items = items.OrderBy(x => x.FolderID == Guid.Empty).ThenBy(x => !x.IsFolder);

                // Reverse flips the whole sequence, including the groups, so files then come
                // before folders and special folders.
                if (reverseSort)
                    items = items.Reverse();
            }

            // A saved order, if present, still overrides the sort. During loading the saved map is
            // not rewritten, so the stored order survives until the load finishes.
            var visibleItems = items.ToList();
            ApplySavedSortOrder(visibleItems);
            NormalizeVisibleItemPositions(visibleItems, !IsLoadingItems);
            RefreshDesktopMonitorPositions();
            RaisePropertyChanged(nameof(VisibleItemsCount));
        }

        /// <summary>
        /// Reorders the list in place by the saved indexes.
        /// </summary>
        private void ApplySavedSortOrder(List<ShellItemViewModel> items)
        {
            if (items.Count == 0 || ShellItemsSortDic.Count == 0)
                return;

            if (IsMainBox && IsManualLayout)
            {
                foreach (var item in items)
                {
                    if (!string.IsNullOrWhiteSpace(item.Key)
                        && ShellItemsSortDic.TryGetValue(item.Key, out var sortIndex))
                    {
                        item.PositionIndex = sortIndex;
                    }
                }

                return;
            }

            // Items with a saved index come first, ascending by that index with negatives counted
            // as 0, and ties keep the current order; unsaved items follow in current order.
            // Example: current order A, B, C with saved {C:0, A:5} gives C, A, B.
            var ordered = items
                .Select((item, index) =>
                {
                    var hasSavedIndex = ShellItemsSortDic.TryGetValue(item.Key, out var savedIndex);
                    return new { Item = item, OriginalIndex = index, HasSavedIndex = hasSavedIndex, SavedIndex = savedIndex };
                })
                .OrderBy(x => x.HasSavedIndex ? 0 : 1)
                .ThenBy(x => x.HasSavedIndex ? Math.Max(0, x.SavedIndex) : int.MaxValue)
                .ThenBy(x => x.OriginalIndex)
                .Select(x => x.Item)
                .ToList();

            // The caller's list object is refilled, so Reposition sees the new order.
            items.Clear();
            items.AddRange(ordered);
        }

        /// <summary>
        /// Renumbers the list 0..n-1 into PositionIndex. With updateSavedSort, the saved map is
        /// rebuilt from scratch, so it ends up holding only these items; entries for hidden or
        /// missing items are dropped. Example: [X, Y] gives X=0, Y=1 and a map {X:0, Y:1}.
        /// </summary>
        private void NormalizeVisibleItemPositions(IList<ShellItemViewModel> items, bool updateSavedSort)
        {
            if (updateSavedSort)
                ShellItemsSortDic.Clear();

            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                item.PositionIndex = i;

                if (updateSavedSort && !string.IsNullOrEmpty(item.Key))
                    ShellItemsSortDic[item.Key] = i;
            }
        }

        /// <summary>
        /// Loads a stored order. Blank keys are dropped, and the entries are snapshotted before the
        /// Clear below, which matters because NormalizeLayoutState passes ShellItemsSortDic itself.
        /// </summary>
        public void ReplaceSavedSortOrder(IDictionary<string, int> sortOrder)
        {
            var normalized = (sortOrder ?? new Dictionary<string, int>())
                .Where(x => !string.IsNullOrWhiteSpace(x.Key))
                .ToArray();

            ShellItemsSortDic.Clear();

            if (IsMainBox && IsManualLayout)
            {
                // The desktop now uses a monitor-grid based format here. Raw
                // stored positions may become invalid after a resolution or
                // scaling change, so restore them through the migration path
                // once the icons have actually been laid out.
                foreach (var entry in normalized)
                    ShellItemsSortDic[entry.Key] = entry.Value;
                return;
            }

            // Compacts the values to consecutive indexes: ascending by value with negatives
            // counted as 0, and ties broken by key ignoring case. Example: {b:7, a:7, c:-2}
            // becomes {c:0, a:1, b:2}.
            var ordered = normalized
                .OrderBy(x => Math.Max(0, x.Value))
                .ThenBy(x => x.Key, StringComparer.OrdinalIgnoreCase)
                .ToList();

            var index = 0;
            foreach (var entry in ordered)
            {
                ShellItemsSortDic[entry.Key] = index++;
            }
        }

        /// <summary>
        /// Brings the saved order or positions into a consistent form, for example before the state
        /// is stored.
        /// </summary>
        public void NormalizeLayoutState()
        {
            // In main-box manual layout only the grid positions are refreshed.
            if (IsMainBox && IsManualLayout)
            {
                PersistManualDesktopLayout();
                return;
            }

            if (ShellItems.Count > 0)
            {
                // Renumbers the visible items by their current PositionIndex (negatives as 0, ties
                // in collection order) and rewrites the saved map from them.
                var visibleItems = VisibleItems
                    .Select((item, index) => new { Item = item, OriginalIndex = index })
                    .OrderBy(x => Math.Max(0, x.Item.PositionIndex))
                    .ThenBy(x => x.OriginalIndex)
                    .Select(x => x.Item)
                    .ToList();

                NormalizeVisibleItemPositions(visibleItems, true);
            }
            else
            {
                // With no items loaded yet, the saved map is only compacted in place, so entries
                // for items still to come are kept.
                ReplaceSavedSortOrder(ShellItemsSortDic);
            }
        }

        /// <summary>
        /// In manual layout the grid positions are the whole layout, so applying it means
        /// refreshing them.
        /// </summary>
        private void ApplyManualDesktopLayout()
        {
            RefreshDesktopMonitorPositions();
        }

        /// <summary>
        /// Puts the items dragged from this box onto the monitor grid at the drop point. It returns
        /// true when it did so, and the callers then skip their own save request.
        /// </summary>
        public bool PlaceDraggedDesktopItems(DragEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException(nameof(e));

            // Non-main boxes, missing monitor data, and drops without items flagged IsDragSource
            // in this box are left to the caller.
            if (!IsMainBox || desktopMonitors.Length == 0)
                return false;

            var dragged = VisibleItems.Where(item => item.IsDragSource).ToArray();
            if (dragged.Length == 0)
                return false;

            // Grid placement applies to icon view, so list view is switched off.
            if (IsListView)
                IsListView = false;

            // A free placement ends automatic sorting. The refresh gives every item a position
            // before the dragged ones are moved.
            AutoSort = false;
            IsManualLayout = true;
            RefreshDesktopMonitorPositions();

            var layout = new DesktopMonitorLayout(
                desktopMonitors,
                IconSize,
                Math.Max(1, App.Config.IconFontSize));

            // Cells held by all other items. The dragged items' old cells are free, so a drop near
            // the starting point can reuse them.
            var occupied = new HashSet<Point>(ShellItems
                .Except(dragged)
                .Where(item => item.DesktopDisplayPosition.HasValue)
                .Select(item => item.DesktopDisplayPosition.Value));
            // The wanted cell is taken under the point where the dragged visual's origin lands,
            // not under the raw pointer.
            var anchor = layout.AtPoint(GetDragVisualPoint(GetDropPoint(e), false));

            foreach (var item in dragged)
            {
                if (string.IsNullOrWhiteSpace(item.Key))
                    continue;

                // Every dragged item starts from the same anchor. Each placed point is added to
                // occupied before the next item resolves, so the items take separate cells.
                var resolved = layout.Resolve(anchor, occupied);
                DesktopMonitorPositions[item.Key] = resolved;
                item.DesktopDisplayPosition = layout.GetPoint(resolved);
                occupied.Add(item.DesktopDisplayPosition.Value);
            }

            // The new positions are already in DesktopMonitorPositions, so this refresh keeps them
            // and settles the other items around them.
            PersistManualDesktopLayout();
            RaisePropertyChanged(nameof(VisibleItemsCount));
            Program.CurrentApp?.publicSaveConfig();
            return true;
        }

        /// <summary>
        /// Drop position relative to View. If the event cannot supply it, the cursor position from
        /// GetMousePoint is used; a failure is logged first.
        /// </summary>
        private Point GetDropPoint(DragEventArgs e)
        {
            if (e != null && View != null)
            {
                try
                {
                    return e.GetPosition(View);
                }
                catch (InvalidOperationException ex)
                {
                    DesktopShellViewModel.WriteArrangeDebugLog(
                        $"Get desktop drop point failed: {ex.Message}");
                }
            }

            return GetMousePoint();
        }

        /// <summary>
        /// The offsets come from the box that started the drag, which can differ from this drop
        /// target. Without a source, View or offset, the pointer is returned unchanged.
        /// </summary>
        private Point GetDragVisualPoint(Point pointer, bool useCenter)
        {
            var source = DraggingShellViewModel;
            if (source == null || View == null)
                return pointer;

            var offset = useCenter
                ? source.dragCenterOffsetPixels
                : source.dragOriginOffsetPixels;
            if (!offset.HasValue)
                return pointer;

            // The stored offsets are in pixels, so View's DPI scale is passed along to
            // DragPlacementHelper.
            var dpi = VisualTreeHelper.GetDpi(View);
            return DragPlacementHelper.GetVisualPoint(
                pointer,
                offset.Value,
                dpi.DpiScaleX,
                dpi.DpiScaleY);
        }

        /// <summary>
        /// Does nothing before monitors are known or during a batch load.
        /// </summary>
        private void PersistManualDesktopLayout()
        {
            if (desktopMonitors.Length > 0 && !IsLoadingItems)
                RefreshDesktopMonitorPositions();
        }

        /// <summary>
        /// Forgets an item's saved index and grid cell, for the main box only.
        /// </summary>
        public void RemoveManualDesktopPosition(string itemKey)
        {
            if (!IsMainBox || string.IsNullOrWhiteSpace(itemKey))
                return;

            ShellItemsSortDic.Remove(itemKey);
            DesktopMonitorPositions.Remove(itemKey);
        }

        /// <summary>
        /// Moves the saved entries from the old key to the new key, so a renamed item keeps its
        /// place. An existing entry under newKey is overwritten.
        /// </summary>
        public void RenameManualDesktopPosition(string oldKey, string newKey)
        {
            if (string.IsNullOrWhiteSpace(oldKey) || string.IsNullOrWhiteSpace(newKey))
                return;

            // The grid cell moves only in main-box manual layout; the saved index moves in any
            // box.
            if (IsMainBox && IsManualLayout
                && DesktopMonitorPositions.TryGetValue(oldKey, out var oldPosition))
            {
                DesktopMonitorPositions.Remove(oldKey);
                DesktopMonitorPositions[newKey] = oldPosition;
            }

            if (ShellItemsSortDic.TryGetValue(oldKey, out var oldIndex))
            {
                ShellItemsSortDic.Remove(oldKey);
                ShellItemsSortDic[newKey] = oldIndex;
            }
        }

        #endregion

        #region AddItem

        /// <summary>
        /// 添加新项。
        /// </summary>
        protected bool AddNewItem(
            string filePath,
            bool preserveOwnership = false)
        {
            // Returns true when the path is handled and false only when Load fails; LoadItemsAsync
            // retries false results. Skips and rejections also count as handled. Here a desktop
            // restoring with preserveOwnership skips a path it is not allowed to restore.
            if (this is DesktopShellViewModel desktop
                && preserveOwnership
                && !desktop.CanRestoreDesktopItem(filePath))
            {
                return true;
            }

            // A path already present (compared ignoring case) is skipped as handled.
            if (ShellItems.Any(x => string.Equals(
                x.FilePath,
                filePath,
                StringComparison.OrdinalIgnoreCase)))
            {
                DesktopShellViewModel.WriteArrangeDebugLog(
                    $"ShellView.AddNewItem skip duplicate title={Title}, file={filePath}");
                return true;
            }

            // A new item takes the box's current icon size and view and is appended after the
            // existing items.
            var item = new ShellItemViewModel
            {
                IconSize = iconSize,
                IsListView = isListView,
                PositionIndex = ShellItems.Count
            };

            var loaded = item.Load(filePath);
            // The restore permission is checked again after Load, and a refusal at this point also
            // counts as handled.
            if (preserveOwnership
                && this is DesktopShellViewModel ownedDesktop
                && !ownedDesktop.CanRestoreDesktopItem(filePath))
            {
                return true;
            }

            if (!loaded)
                return false;

            // A desktop file added outside an ownership-preserving restore is first removed from
            // the other desktops, with this desktop as its owner.
            if (!preserveOwnership
                && this is DesktopShellViewModel desktopOwner
                && DesktopShellViewModel.IsDesktopFileItem(filePath))
            {
                DesktopShellViewModel.RemoveDuplicateDesktopItems(
                    filePath, desktopOwner);
            }

            // An item that is invisible under the current filters is not added at all; a desktop
            // records its path as an unloaded, non-virtual item.
            UpdateItemVisible(item);
            if (!item.Visible)
            {
                if (this is DesktopShellViewModel unloadedDesktop)
                {
                    unloadedDesktop.RememberUnloadedDesktopItem(
                        filePath, asVirtual: false);
                }

                DesktopShellViewModel.WriteArrangeDebugLog(
                    $"ShellView.AddNewItem rejected invisible title={Title}, file={filePath}, " +
                    $"display={item.DisplayName}, extension={item.Extension}, isLink={item.IsLink}, " +
                    $"isFolder={item.IsFolder}, isHidden={item.IsHidden}, isSystem={item.IsSystem}");
                return true;
            }

            // Visibility is re-evaluated when the item raises Loaded, and the box is repositioned.
            item.Loaded += (sender, e) =>
            {
                // 进入 Loaded 重新判断可见性。
                UpdateItemVisible(item);
                Reposition(AutoSort);
            };

            // An item added outside a batch load, in a box without a DesktopItems list, marks the
            // box as loaded.
            if (!IsLoadingItems && DesktopItems is null)
                HasLoadedItems = true;

            // Adding raises ItemsCollectionChanged, which repositions the box unless a batch load
            // is running.
            ShellItems.Add(item);

            if (this is DesktopShellViewModel ownerViewModel)
                ownerViewModel.MarkDesktopItemLoaded(filePath);

            DesktopShellViewModel.WriteArrangeDebugLog(
                $"ShellView.AddNewItem added title={Title}, file={filePath}, " +
                $"display={item.DisplayName}, extension={item.Extension}, isLink={item.IsLink}, " +
                $"isFolder={item.IsFolder}, isHidden={item.IsHidden}, isSystem={item.IsSystem}, " +
                $"target={item.LinkTargetPath}");

            return true;
        }

        /// <summary>
        /// 更新某个项是否可见。
        /// </summary>
        protected void UpdateItemVisible(ShellItemViewModel item)
        {
            // Null names are treated as empty, so the search checks below do not fail.
            var displayName = item.DisplayName ?? string.Empty;
            var fileName = item.FileName ?? string.Empty;

            // Only ordinary items with an empty FolderID are re-evaluated; special folders keep
            // their Visible value. An item must be loaded. Hidden items need ShowHiddenFile, and
            // hidden system items also need ShowSystemHiddenFile. An empty keyword matches
            // everything; otherwise the display name or file name must contain it, ignoring case.
            // Example: "rep" matches "Report.docx".
            if (item.FolderID == Guid.Empty)
                item.Visible = item.IsLoaded && !(item.IsHidden && (!ExplorerHelper.ShowHiddenFile || (item.IsSystem && !ExplorerHelper.ShowSystemHiddenFile))) && (string.IsNullOrEmpty(searchKeyword) || (displayName.IndexOf(searchKeyword, StringComparison.OrdinalIgnoreCase) >= 0) || (fileName.IndexOf(searchKeyword, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        /// <summary>
        /// 更新项的可见性。
        /// </summary>
        private void UpdateItemsVisible()
        {
            // Used after a keyword or Explorer setting changes, followed by one Reposition with
            // the current AutoSort.
            foreach (var item in ShellItems)
                UpdateItemVisible(item);

            Reposition(AutoSort);
        }

        /// <summary>
        /// 加载项。
        /// </summary>
        public virtual Task LoadItemsAsync() => Task.CompletedTask;

        /// <summary>
        /// Loads a batch of paths into the box.
        /// </summary>
        protected async Task LoadItemsAsync(
            IEnumerable<string> filePaths,
            bool replaceItems = false,
            bool preserveOwnership = false)
        {
            // A null sequence becomes empty, and blank paths are dropped.
            var pathArray = filePaths?
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ToArray() ?? Array.Empty<string>();
            DesktopShellViewModel.WriteArrangeDebugLog(
                $"ShellView.LoadItems batch start title={Title}, id={ID}, isMainBox={IsMainBox}, " +
                $"input={pathArray.Length}, before={ShellItems.Count}");

            var dispatcher = Program.CurrentApp.Dispatcher;
            // Called off the UI thread, the whole load runs again on the dispatcher at Background
            // priority. Unwrap makes the await wait for the inner load, not just for its start.
            if (!dispatcher.CheckAccess())
            {
                await dispatcher.InvokeAsync<Task>(
                    () => LoadItemsAsync(pathArray, replaceItems, preserveOwnership),
                    DispatcherPriority.Background).Task.Unwrap();
                return;
            }

            // A second call while a load runs returns at once, and its paths are not loaded.
            if (IsLoadingItems)
                return;

            // HasLoadedItems stays false until the batch completes, including the retries.
            IsLoadingItems = true;
            HasLoadedItems = false;

            // The retry list exists only for ownership-preserving loads. When it is null, the
            // retry loop below does not run, because a null count does not compare greater than 0.
            var pendingDesktopPaths = preserveOwnership
                ? new List<string>()
                : null;
            var pendingDesktopItems = false;

            try
            {
                // Clearing here does not reposition, because IsLoadingItems is already set.
                if (replaceItems)
                    ShellItems.Clear();

                if (this is DesktopShellViewModel desktop)
                {
                    // Computer and Recycle Bin are added only to the desktop whose ID matches the
                    // ArrangeID they carry.
                    if (ShellItemViewModel.Computer.ArrangeID == ID)
                        desktop.AddNewItem(ShellItemViewModel.Computer);

                    if (ShellItemViewModel.RecycleBin.ArrangeID == ID)
                        desktop.AddNewItem(ShellItemViewModel.RecycleBin);
                }

                for (var i = 0; i < pathArray.Length; i++)
                {
                    // A failed load on a desktop is remembered as a virtual item and queued for
                    // retry.
                    if (!AddNewItem(pathArray[i], preserveOwnership)
                        && this is DesktopShellViewModel unloadedDesktop)
                    {
                        unloadedDesktop.RememberUnloadedDesktopItem(
                            pathArray[i], asVirtual: true);
                        pendingDesktopPaths?.Add(pathArray[i]);
                    }

                    // Process large imports in small chunks so that painting
                    // messages can run between rows.
                    if ((i + 1) % 20 == 0)
                        await Dispatcher.Yield(DispatcherPriority.Background);
                }

                // Up to two retries, each after 250 ms, and only for queued paths that are desktop
                // files. Every wait and every item checks for dispatcher shutdown first.
                for (var retry = 0; retry < 2
                    && pendingDesktopPaths?.Count > 0; retry++)
                {
                    if (dispatcher.HasShutdownStarted
                        || dispatcher.HasShutdownFinished)
                        break;

                    var remaining = pendingDesktopPaths
                        .Where(DesktopShellViewModel.IsDesktopFileItem)
                        .ToArray();
                    if (remaining.Length == 0)
                        break;

                    await Task.Delay(250);
                    if (dispatcher.HasShutdownStarted
                        || dispatcher.HasShutdownFinished)
                        break;

                    // Re-check the remaining desktop files in chunks and
                    // yield between chunks.
                    for (var index = 0; index < remaining.Length; index++)
                    {
                        if (dispatcher.HasShutdownStarted
                            || dispatcher.HasShutdownFinished)
                            break;

                        var path = remaining[index];
                        // AddNewItem also returns true for skips, so the path leaves the queue
                        // either way. A config save is wanted only if the path now really appears
                        // as a loaded item.
                        if (AddNewItem(path, preserveOwnership: true))
                        {
                            pendingDesktopPaths.Remove(path);
                            pendingDesktopItems |= ShellItems.Any(item =>
                                item.IsLoaded && string.Equals(
                                    item.FilePath,
                                    path,
                                    StringComparison.OrdinalIgnoreCase));
                        }

                        if ((index + 1) % 20 == 0)
                            await Dispatcher.Yield(DispatcherPriority.Background);
                    }
                }

                // Visibility is evaluated once more over the whole box before loading ends.
                foreach (var item in ShellItems)
                    UpdateItemVisible(item);

                HasLoadedItems = true;
            }
            finally
            {
                // Resetting the flag in finally keeps a failed load from blocking every later load
                // and all position refreshes.
                IsLoadingItems = false;
            }

            // Runs after the flag is cleared, so sorting, the saved-order update and grid
            // positions take effect. A non-empty saved map still decides the order over the sort.
            Reposition(true);

            if (this is DesktopShellViewModel desktopOwner)
                desktopOwner.UpdateDesktopItems();

            // A save is requested only when the retries loaded at least one item.
            if (pendingDesktopItems)
                Program.CurrentApp?.RequestSaveConfig();

            // Up to 20 invisible items are listed for the debug log.
            var hiddenSample = ShellItems
                .Where(x => !x.Visible)
                .Take(20)
                .Select(x =>
                    $"{x.FilePath ?? x.DisplayName}");
            DesktopShellViewModel.WriteArrangeDebugLog(
                $"ShellView.LoadItems batch end title={Title}, id={ID}, isMainBox={IsMainBox}, " +
                $"shellItems={ShellItems.Count}, visible={VisibleItemsCount}, " +
                $"invisibleSample=[{string.Join(" | ", hiddenSample)}]");
        }

        #endregion

        #region Commands

        /// <summary>
        /// 重命名命令。
        /// </summary>
        public void BeginRename()
        {
            // Only the first-selected item can enter rename mode. If it cannot be renamed, nothing
            // happens even when other selected items could be.
            var item = SelectedItems.FirstOrDefault(x => x.IsFirstSelected && x.CanRename);

            if (item != null)
                item.IsRenaming = true;
        }


        /// <summary>
        /// 全选命令。
        /// </summary>
        public void SelectAll()
        {
            foreach (var item in VisibleItems)
                item.IsSelected = true;
        }

        /// <summary>
        /// 打开文件或文件夹命令。
        /// </summary>
        public void Execute()
        {
            foreach (var item in SelectedItems)
            {
                // Ordinary items open by path; special folders open in Explorer through shell:::
                // followed by the CLSID in brace format.
                if (item.FolderCLSID == Guid.Empty)
                    ExplorerHelper.Execute(item.FilePath);
                else
                    ExplorerHelper.Execute("explorer.exe", "shell:::" + item.FolderCLSID.ToString("B"));
            }
        }

        /// <summary>
        /// 属性命令。
        /// </summary>
        public void ShowProperties()
        {
            var items = SelectedItems;

            // A multi-selection that contains a special folder shows no dialog.
            if (items.Count() > 1 && items.Any(x => x.FolderCLSID != Guid.Empty))
                return;

            var item = items.FirstOrDefault();

            // A single Computer or Recycle Bin selection gets its own dialog. Anything else,
            // including an empty selection where item is null, goes to the file properties dialog
            // with every selected path.
            if (item == ShellItemViewModel.Computer)
                ExplorerHelper.ShowSystemPropertiesDialog();
            else if (item == ShellItemViewModel.RecycleBin)
                ExplorerHelper.ShowRecycleBinPropertiesDialog();
            else
                ExplorerHelper.ShowPropertiesDialog(SelectedItems.Select(x => x.FilePath));
        }

        /// <summary>
        /// 复制命令。
        /// </summary>
        public void Copy()
        {
            // Only items that allow copying are put on the clipboard; the false flag marks this as
            // a copy rather than a cut.
            ExplorerHelper.PutFilesToClipboard(SelectedItems.Where(x => x.CanCopy).Select(x => x.FilePath), false);
        }

        /// <summary>
        /// 剪切命令。
        /// </summary>
        public void Cut()
        {
            // Same as Copy, but filtered by CanMove and marked as cut.
            ExplorerHelper.PutFilesToClipboard(SelectedItems.Where(x => x.CanMove).Select(x => x.FilePath), true);
        }

        /// <summary>
        /// 删除命令。
        /// </summary>
        public void Delete()
        {
            // Deletes the deletable selected items.
            ExplorerHelper.DeleteFiles(SelectedItems.Where(x => x.CanDelete).Select(x => x.FilePath), true);
        }

        /// <summary>
        /// Shift + 删除命令。
        /// </summary>
        public void ShiftDelete()
        {
            // Differs from Delete only in the false flag passed to DeleteFiles.
            ExplorerHelper.DeleteFiles(SelectedItems.Where(x => x.CanDelete).Select(x => x.FilePath), false);
        }

        /// <summary>
        /// 粘贴命令。
        /// </summary>
        public void Paste()
        {
            // Set before pasting, so a single pasted item becomes first-selected in
            // ItemsCollectionChanged.
            IsPasting = true;
            ExplorerHelper.PasteFilesFromClipboard(DirectoryPath);
        }

        /// <summary>
        /// 撤消命令。
        /// </summary>
        public void Undo()
        {
            // Undo is done through the system context menu's undo entry, clicked only while it is
            // enabled; the using block disposes it.
            using (ToolStripItem item = ShellContextMenu.CreateUndoMenuItem())
            {
                if (item.Enabled)
                    item.PerformClick();
            }
        }

        /// <summary>
        /// 恢复命令。
        /// </summary>
        public void Redo()
        {
            // Redo works the same way through the redo entry.
            using (ToolStripItem item = ShellContextMenu.CreateRedoMenuItem())
            {
                if (item.Enabled)
                    item.PerformClick();
            }
        }

        /// <summary>
        /// 打开新窗口命令。
        /// </summary>
        public void NewWindow()
        {
            // A desktop box opens the shell Desktop folder rather than DirectoryPath.
            ExplorerHelper.Execute(this is DesktopShellViewModel ? "shell:Desktop" : DirectoryPath);
        }

        /// <summary>
        /// 新建文件夹命令。
        /// </summary>
        public void NewFolder()
        {
            // Set before creating, so the new folder enters rename mode when it appears.
            IsCreating = true;
            ExplorerHelper.CreateNewFolder(DirectoryPath);
        }

        /// <summary>
        /// 取消命令。
        /// </summary>
        public void Cancel()
        {
            foreach (var item in VisibleItems)
            {
                // Also clears the first-selected mark, so the next selection starts fresh.
                item.IsSelected = item.IsFirstSelected = false;
            }

            ExplorerHelper.ClearCutFilesOnClipboard();
        }

        /// <summary>
        /// 显示菜单命令。
        /// </summary>
        public void ShowMenu()
        {
            // A selection gets the menu for those files; otherwise the menu for the folder
            // background is shown.
            if (SelectedItems.Any())
                ShellContextMenu.ShowForFileObjects(this);
            else
                ShellContextMenu.ShowForDirectoryBackground(this);
        }

        /// <summary>
        /// 双击隐藏图标命令。
        /// </summary>
        public void HideIcons()
        {
            // Works only on the main box and only when double-click hiding is enabled in the
            // config.
            if (IsMainBox && App.Config.DoubleClickHideIcons)
                MainViewModel.Instance.HideIcons();
        }

        /// <summary>
        /// 快速查看命令。
        /// </summary>
        public void QuickLook()
        {
            // Only the first-selected ordinary file is previewed; special folders are skipped.
            var item = SelectedItems.FirstOrDefault(x => x.IsFirstSelected);

            if (item != null && item.FolderID == Guid.Empty)
                ExplorerHelper.QuickLook(item.FilePath);
        }

        /// <summary>
        /// 显示搜索框命令。
        /// </summary>
        public void ShowSearchBox()
        {
            SearchBoxVisible = true;
        }
        #endregion

        #region DragDrop

        /// <summary>
        /// On .NET Framework this attribute is required for the catch of AccessViolationException
        /// below to run.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void DragEnter(DragEventArgs e)
        {
            // When a desktop drags a special folder, only a move is offered, matching the
            // Move-only effect set in DoDragDrop.
            if (DraggingShellViewModel is DesktopShellViewModel desktopSource
                && desktopSource.VisibleItems.Any(x => x.IsDragSource
                    && x.FolderID != Guid.Empty))
            {
                // Dragging system folder items from a desktop only allows moving.
                e.Effects = DragDropEffects.Move;
                return;
            }
#pragma warning disable CA1031 // 不捕获常规异常类型
            try
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    var filePaths = e.Data.GetData(DataFormats.FileDrop) as string[];
                    if (filePaths != null && filePaths.Length > 0)
                    {
                        // 获取当前文件夹路径。
                        var currentFolderPath = DirectoryPath;

                        // 检查是否碰上项目。
                        var hoveredItem = VisibleItems.Where(x => x.IsHovered).FirstOrDefault();

                        // 更改目标文件夹路径。
                        if (hoveredItem != null && hoveredItem.IsFolder)
                            currentFolderPath = hoveredItem.IsLink ? hoveredItem.LinkTargetPath : hoveredItem.FilePath;

                        // 获取首个文件（夹）。
                        var firstPath = Path.GetFullPath(filePaths[0]);

                        // 获取首个文件（夹）的根目录。
                        var firstRootPath = Path.GetPathRoot(firstPath);

                        //获取当前文件夹的根目录。
                        var currentRootPath = Path.GetPathRoot(currentFolderPath);

                        // 首个文件（夹）是否为磁盘根目录。
                        var isLocalFile = String.Equals(firstPath, firstRootPath, StringComparison.OrdinalIgnoreCase);

                        // 当前卷标是否相同（也可理解为当前拖动的文件（夹）与当前文件夹是否在同一个磁盘；相同为true）。
                        var isSameVolume = String.Equals(firstRootPath, currentRootPath, StringComparison.OrdinalIgnoreCase);

                        // The first match wins. If the first dragged path is a drive root, a
                        // shortcut is offered. Otherwise a drop onto a different volume copies,
                        // and anything else moves. Example: dragging D:\a.txt onto a folder on C:
                        // gives Copy, and dragging D:\ gives Link. If the offered effects lack the
                        // chosen flag, they stay unchanged.
                        if (isLocalFile && e.Effects.HasFlag(DragDropEffects.Link))
                            e.Effects = DragDropEffects.Link;

                        else if (!isSameVolume && e.Effects.HasFlag(DragDropEffects.Copy))
                            e.Effects = DragDropEffects.Copy;

                        else if (e.Effects.HasFlag(DragDropEffects.Move))
                            e.Effects = DragDropEffects.Move;
                    }
                }
            }
            catch (AccessViolationException)
            {
                // Data that cannot be read ends the drag without an effect.
                e.Effects = DragDropEffects.None;
            }
#pragma warning restore CA1031 // 不捕获常规异常类型
        }


        /// <summary>
        /// 当拖放到当前文件夹时
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void Drop(DragEventArgs e)
        {
            // Reordering inside a non-main source box is handled completely before any file logic.
            if (TryReorderDraggedItems(GetDropPoint(e)))
                return;

            // 检查是否碰上项目。
            var hoveredItem = VisibleItems.Where(x => x.IsHovered).FirstOrDefault();
            // Dropped onto an empty spot of another desktop, the dragged items move from the
            // source view to this one without any file operation, and are then placed on the grid.
            if (DraggingShellViewModel is DesktopShellViewModel sourceOwner
                && this is DesktopShellViewModel targetDesktop
                && !ReferenceEquals(sourceOwner, targetDesktop)
                && hoveredItem == null)
            {
                // Move the dragged items from their desktop to this one.
                var draggedJournals = sourceOwner.VisibleItems
                    .Where(item => item.IsDragSource)
                    .ToArray();
                foreach (var journal in draggedJournals)
                {
                    sourceOwner.ShellItems.Remove(journal);
                    targetDesktop.AddNewItem(journal);
                }

                // A save is requested here only when grid placement did not happen, because
                // placement saves on its own.
                if (!targetDesktop.PlaceDraggedDesktopItems(e) && draggedJournals.Length > 0)
                    Program.CurrentApp?.RequestSaveConfig();

                return;
            }

            // placeDroppedItems becomes false once the drop is handled as a file action, so grid
            // placement at the end is skipped.
            var placeDroppedItems = true;
            var dropReportedChange = false;

#pragma warning disable CA1031 // 不捕获常规异常类型
            try
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    var data = e.Data.GetData(DataFormats.FileDrop);
                    var filePaths = e.Data.GetData(DataFormats.FileDrop) as IEnumerable<string>;

                    if (filePaths != null && filePaths.Count() > 0)
                    {
                        var draggedItems = VisibleItems.Where(x => x.IsDragSource);

                        // File logic runs only when the drag came from outside this box, or when
                        // it targets an item that is not being dragged. A drag inside the box onto
                        // empty space falls through to grid placement.
                        if (!draggedItems.Any() || (hoveredItem != null && !hoveredItem.IsDragSource))
                        {
                            // The target is the hovered folder (a folder shortcut uses its link
                            // target), otherwise the box's directory.
                            if (hoveredItem == null || hoveredItem.IsFolder)
                            {
                                placeDroppedItems = false;

                                // 获取目标文件夹路径。
                                var desPath = DirectoryPath;

                                if (hoveredItem != null)
                                    desPath = hoveredItem.IsLink ? hoveredItem.LinkTargetPath : hoveredItem.FilePath;
                                else if (this is DesktopShellViewModel desktopDropTarget)
                                {
                                    // On a desktop, the dropped paths are split. Non-desktop files
                                    // go to the file operation. Desktop files already shown on
                                    // some desktop move between views. Any other desktop file is
                                    // added directly. Example: Desktop\a.txt shown on one desktop
                                    // and dropped on another is only moved between views.
                                    var acceptedPaths = new List<string>();

                                    // Desktop files already shown on a desktop
                                    // are moved to this desktop; other files go
                                    // through the file operation below.
                                    var dragSources = MainViewModel.Instance.DesktopShellViews
                                        .SelectMany(source => source.ShellItems);

                                    foreach (var filePath in filePaths)
                                    {
                                        if (!DesktopShellViewModel.IsDesktopFileItem(filePath))
                                        {
                                            // Set so that a single arriving item becomes
                                            // first-selected.
                                            IsDragDropping = true;
                                            acceptedPaths.Add(filePath);
                                            continue;
                                        }

                                        var sourceItem = dragSources.FirstOrDefault(item =>
                                            string.Equals(
                                                item.FilePath,
                                                filePath,
                                                StringComparison.OrdinalIgnoreCase));
                                        if (sourceItem != null)
                                        {
                                            var owner = MainViewModel.Instance.DesktopShellViews
                                                .FirstOrDefault(view => view.ShellItems.Contains(
                                                    sourceItem));
                                            // The owner is the desktop view whose items contain
                                            // the matched item.
                                            owner.ShellItems.Remove(sourceItem);
                                            desktopDropTarget.AddNewItem(sourceItem);
                                            dropReportedChange = true;
                                            continue;
                                        }

                                        dropReportedChange |=
                                            desktopDropTarget.AddNewItem(filePath);
                                    }

                                    filePaths = acceptedPaths;
                                }

                                var dropSucceeded = false;
                                if (filePaths.Any())
                                {
                                    // The counter stays raised for the duration of the shell file
                                    // operation and is lowered in finally, even if the operation
                                    // throws.
                                    desktopFileOperationDepth++;
                                    try
                                    {
                                        // The switch needs an exact match, so a combined effect
                                        // such as Copy|Move runs nothing. DragEnter narrows the
                                        // effect to a single flag.
                                        switch (e.Effects)
                                        {
                                            case DragDropEffects.Copy:
                                                dropSucceeded = ExplorerHelper.CopyFiles(filePaths, desPath);
                                                break;

                                            case DragDropEffects.Move:
                                                dropSucceeded = ExplorerHelper.MoveFiles(filePaths, desPath);
                                                break;

                                            case DragDropEffects.Link:
                                                // Creating shortcuts reports no result, so it is
                                                // counted as success.
                                                ExplorerHelper.CreateShortcuts(filePaths, desPath);
                                                dropSucceeded = true;
                                                break;
                                        }
                                    }
                                    finally
                                    {
                                        desktopFileOperationDepth--;
                                    }
                                }
                                // A successful operation counts as a layout change only on a
                                // desktop with no hovered folder target.
                                dropReportedChange |= dropSucceeded
                                    && this is DesktopShellViewModel
                                    && hoveredItem == null;
                            }
                            else if (hoveredItem == ShellItemViewModel.RecycleBin)
                            {
                                placeDroppedItems = false;
                                // Dropping on the Recycle Bin deletes the files with the same flag
                                // as the Delete command.
                                ExplorerHelper.DeleteFiles(filePaths, true);
                            }
                            else if (hoveredItem != null && hoveredItem.IsExecute)
                            {
                                placeDroppedItems = false;
                                // The dropped paths become the program's arguments, and paths
                                // containing spaces are quoted. Example: C:\My File.txt is passed
                                // as "C:\My File.txt".
                                ExplorerHelper.Execute(hoveredItem.FilePath, String.Join(" ", filePaths.Select(x => (x.Contains(' ') ? $"\"{x}\"" : x))));
                            }
                        }
                    }
                }
            }
            catch (AccessViolationException)
            {
            }
#pragma warning restore CA1031 // 不捕获常规异常类型

            // Only drops on empty space of the main box are placed. PlaceDraggedDesktopItems finds
            // no dragged items for drops from outside this box and returns false.
            var placed = placeDroppedItems
                && IsMainBox
                && hoveredItem == null
                && PlaceDraggedDesktopItems(e);
            if (dropReportedChange && !placed)
                Program.CurrentApp?.RequestSaveConfig();
        }

        /// <summary>
        /// Changes the order inside the non-main box that started the drag.
        /// </summary>
        public bool TryReorderDraggedItems(Point dropPoint)
        {
            if (IsMainBox || DraggingShellViewModel != this)
                return false;

            var dragged = VisibleItems.Where(item => item.IsDragSource).ToArray();
            if (dragged.Length == 0)
                return false;

            var hoveredItem = VisibleItems.FirstOrDefault(item => item.IsHovered);
            // A drop on another folder, the Recycle Bin or an executable is left to Drop.
            if (hoveredItem != null && !dragged.Contains(hoveredItem) &&
                (hoveredItem.IsFolder || hoveredItem == ShellItemViewModel.RecycleBin || hoveredItem.IsExecute))
            {
                return false;
            }

            // The insertion index is taken at the point where the dragged visual's centre lands.
            Move(dragged, GetVisibleItemInsertionIndex(GetDragVisualPoint(dropPoint, true)));
            Program.CurrentApp?.RequestSaveConfig();
            return true;
        }

        /// <summary>
        /// Lazily yields each visible item's bounds in View coordinates, in PositionIndex order.
        /// Items without a generated container are skipped, so the sequence can be shorter than the
        /// visible list.
        /// </summary>
        protected IEnumerable<KeyValuePair<ShellItemViewModel, Rect>> GetVisibleItemRects()
        {
            var shellControl = ShellViewControl;
            if (shellControl == null)
                yield break;

            var viewVisual = View;
            var vitems = VisibleItems.OrderBy(x => x.PositionIndex).ToArray();
            foreach (var item in vitems)
            {
                var container = shellControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
                if (container == null)
                    continue;

                // Empty descendant bounds fall back to the container's render size at its own
                // origin.
                var bounds = VisualTreeHelper.GetDescendantBounds(container);
                if (bounds.IsEmpty)
                    bounds = new Rect(new Point(0, 0), container.RenderSize);

                if (viewVisual != null && !ReferenceEquals(container, viewVisual))
                {
                    try
                    {
                        // If the transform fails, the local bounds are kept.
                        bounds = container.TransformToAncestor(viewVisual).TransformBounds(bounds);
                    }
                    catch (InvalidOperationException)
                    {
                        // Ignore this temporary layout edge case; it still remains in ordering.
                    }
                }

                yield return new KeyValuePair<ShellItemViewModel, Rect>(item, bounds);
            }
        }

        /// <summary>
        /// Converts the cursor's screen position into View coordinates.
        /// </summary>
        protected Point GetMousePoint()
        {
            global::System.Drawing.Point point = global::System.Windows.Forms.Cursor.Position;
            if (View != null)
            {
                try
                {
                    return View.PointFromScreen(new global::System.Windows.Point(point.X, point.Y));
                }
                catch (InvalidOperationException)
                {
                    // Use the nearest screen as a fallback if PointFromScreen is not available.
                }
            }

            // Fallback: the point relative to the monitor under the cursor. Example: cursor at
            // (2000, 100) on a screen whose bounds start at X=1920 gives (80, 100).
            global::System.Windows.Forms.Screen screen = global::System.Windows.Forms.Screen.FromPoint(point);
            return new global::System.Windows.Point(point.X - screen.Bounds.X, point.Y - screen.Bounds.Y);
        }

        private int GetVisibleItemInsertionIndex(Point dropPoint)
        {
            // The rects follow PositionIndex order, which is the order DragPlacementHelper counts
            // the index in.
            var rects = GetVisibleItemRects().Select(entry => entry.Value).ToArray();
            return DragPlacementHelper.GetInsertionIndex(rects, dropPoint, IsListView);
        }

        /// <summary>
        /// Moves the given visible items, in their current order, to the insertion index and saves
        /// the new order.
        /// </summary>
        private void Move(IReadOnlyCollection<ShellItemViewModel> sourceItems, int newIndex)
        {
            var visibleItems = VisibleItems.OrderBy(x => x.PositionIndex).ToList();
            var movingItems = visibleItems.Where(sourceItems.Contains).ToList();

            if (movingItems.Count == 0)
                return;

            // The index is first clamped to the list. It is then reduced by the moving items in
            // front of it, because they are removed before the insert. Example: [A,B,C,D,E],
            // moving B and D to index 4 (before E): B and D are among the first four, so the index
            // becomes 2. Removing them leaves [A,C,E], and inserting at 2 gives [A,C,B,D,E].
            newIndex = Math.Max(0, Math.Min(newIndex, visibleItems.Count));
            newIndex -= visibleItems.Take(newIndex).Count(movingItems.Contains);

            visibleItems.RemoveAll(movingItems.Contains);
            visibleItems.InsertRange(Math.Max(0, Math.Min(newIndex, visibleItems.Count)), movingItems);

            // Renumbers the whole visible list and rewrites the saved order to match.
            NormalizeVisibleItemPositions(visibleItems, true);
        }

        #endregion
        #endregion

        #region Drag

        /// <summary>
        /// 是否正在执行拖放引起的文件操作。
        /// </summary>
        internal static bool IsDesktopFileOperationInProgress
            => desktopFileOperationDepth > 0;

        /// <summary>
        /// 拖拽选中项，显示拖曳效果，并根据选中项决定允许复制、移动还是创建快捷方式。
        /// </summary>
        public void DoDragDrop(FrameworkElement dropSource, Interop.SHDRAGIMAGE? dragImage = null, Vector? originOffsetPixels = null, Vector? centerOffsetPixels = null)
        {
            if (dropSource == null)
                throw new ArgumentNullException("dropSource");

            // Snapshots the lazy selection, so flags set now are cleared on the same items in
            // finally.
            var selectedItems = SelectedItems.ToList();

            // An empty selection starts no drag.
            if (selectedItems.Count == 0)
                return;

            // Publishes this box and its offsets for drop targets, and flags the dragged items.
            DraggingShellViewModel = this;
            this.dragOriginOffsetPixels = originOffsetPixels;
            this.dragCenterOffsetPixels = centerOffsetPixels;
            selectedItems.ForEach(x => x.IsDragSource = true);

            try
            {
                // Only ordinary files go into the data object; special folders have no path to
                // carry.
                var dataObject = ExplorerHelper.CreateFileDropDataObject(selectedItems.Where(x => x.FolderID == Guid.Empty).Select(x => x.FilePath));

                DragDropEffects allowedEffect = DragDropEffects.None;

                // Any special folder restricts the drag to Move. Otherwise each effect is offered
                // only if every item allows it, so a mixed selection can end up with no effect.
                if (selectedItems.Any(x => x.FolderID != Guid.Empty))
                    allowedEffect = DragDropEffects.Move;
                else
                {
                    if (selectedItems.All(x => x.CanCopy))
                        allowedEffect |= DragDropEffects.Copy;
                    if (selectedItems.All(x => x.CanMove))
                        allowedEffect |= DragDropEffects.Move;
                    if (selectedItems.All(x => x.CanLink))
                        allowedEffect |= DragDropEffects.Link;
                }

                ShellDragDrop.DoDragDrop(dropSource, dataObject, allowedEffect, dragImage);
            }
            finally
            {
                // Cleared in finally, so the flags, offsets and shared source are reset even if
                // the drag throws.
                selectedItems.ForEach(x => x.IsDragSource = false);
                this.dragOriginOffsetPixels = null;
                this.dragCenterOffsetPixels = null;
                DraggingShellViewModel = null;
            }
        }

        #endregion
    }
}
