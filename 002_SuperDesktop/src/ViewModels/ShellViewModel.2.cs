using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using SuperDesktop.Mvvm;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using System.Windows.Media;
using System.IO;
using System.Threading.Tasks;

namespace SuperDesktop.ViewModels
{
    public partial class ShellViewModel : ViewModelBase
    {
        #region Fields and Properties

        private string title;
        private double dpiScale = 1;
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
        private static ShellViewModel DraggingShellViewModel;
        private Vector? dragOriginOffsetPixels;
        private Vector? dragCenterOffsetPixels;

        [JsonIgnore]
        public ItemsControl ShellViewControl { get; set; }

        [JsonIgnore]
        public Control View { get; set; }

        [JsonIgnore]
        public int VisibleItemsCount => VisibleItems.Count();

        public string Title
        {
            get => title;
            set
            {
                if (!string.IsNullOrEmpty(value))
                    Set(ref title, value);
            }
        }

        [JsonIgnore]
        public double DpiScale
        {
            get => dpiScale;
            set
            {
                if (dpiScale != value)
                {
                    Set(ref dpiScale, value);
                    foreach (ShellItemViewModel item in ShellItems)
                        item.DpiScale = value;
                }
            }
        }

        public int IconSize
        {
            get => iconSize;
            set
            {
                if (iconSize != value)
                {
                    Set(ref iconSize, value);
                    foreach (ShellItemViewModel item in ShellItems)
                        item.IconSize = value;
                    RefreshDesktopMonitorPositions();
                }
            }
        }

        public bool IsListView
        {
            get => isListView;
            set
            {
                if (isListView != value)
                {
                    Set(ref isListView, value);
                    foreach (ShellItemViewModel item in ShellItems)
                        item.IsListView = value;
                }
            }
        }

        public SortMode SortMode
        {
            get => sortMode;
            set
            {
                if (sortMode == value)
                    return;
                Set(ref sortMode, value);

                // Choosing a sort order on the main box ends free placement, since sorted order
                // and hand-placed cells cannot both hold.
                if (IsMainBox)
                    IsManualLayout = false;

                // The saved order is cleared so that Reposition sorts from scratch instead of
                // letting ApplySavedSortOrder restore the old order.
                ShellItemsSortDic.Clear();
                Reposition(true);
            }
        }

        public bool ReverseSort
        {
            get => reverseSort;
            set
            {
                if (reverseSort == value)
                    return;
                Set(ref reverseSort, value);

                if (IsMainBox)
                    IsManualLayout = false;

                ShellItemsSortDic.Clear();
                Reposition(true);
            }
        }

        public bool AutoSort
        {
            get => autoSort;
            set
            {
                if (autoSort == value)
                    return;
                Set(ref autoSort, value);

                // Only turning auto sort on re-sorts; turning it off leaves the current order and
                // any manual layout as they are.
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

        public bool IsManualLayout
        {
            get => isManualLayout;
            set
            {
                Set(ref isManualLayout, value);
                // Leaving manual layout drops every stored icon cell, so switching back to manual
                // later starts again from sort indexes rather than from old coordinates.
                if (!value)
                    DesktopMonitorPositions.Clear();
            }
        }

        internal void UpdateDesktopMonitors(DesktopMonitor[] monitors)
        {
            if (monitors == null)
                throw new ArgumentNullException(nameof(monitors));
            // Only the main box places icons across monitors; an empty monitor list is ignored so
            // the last known monitors stay in use.
            if (!IsMainBox || monitors.Length == 0)
                return;
            this.desktopMonitors = monitors.ToArray();
            RefreshDesktopMonitorPositions();
        }

        internal void RestoreDesktopMonitorPositions(IDictionary<string, DesktopIconPosition> positions)
        {
            // Entries with blank keys or null positions are dropped and the rest are copied before
            // the dictionary is cleared, so the caller's dictionary may even be this one without
            // being emptied under the enumeration.
            var restoredPositions = (positions ?? new Dictionary<string, DesktopIconPosition>())
                .Where(p => !string.IsNullOrWhiteSpace(p.Key) && p.Value != null)
                .Select(p => new KeyValuePair<string, DesktopIconPosition>(p.Key, p.Value.Copy()))
                .ToArray();
            DesktopMonitorPositions.Clear();
            foreach (var pair in restoredPositions)
                DesktopMonitorPositions[pair.Key] = pair.Value;
            RefreshDesktopMonitorPositions();
        }

        private void RefreshDesktopMonitorPositions()
        {
            // Refreshing during a load is skipped; LoadItemsAsync calls Reposition once the batch
            // is done, which places all items in one pass.
            if (!IsMainBox || desktopMonitors.Length == 0 || IsLoadingItems)
                return;

            // The font size is clamped to at least 1 so a zero or negative setting still gives the
            // layout a usable label height.
            double iconFontSize = Math.Max(1, App.Config.IconFontSize);
            var layout = new DesktopMonitorLayout(desktopMonitors, IconSize, iconFontSize);
            var occupied = new HashSet<Point>();
            // Icons that have a stored manual position are placed first, so they claim their cells
            // before any item that needs a migrated or default cell is resolved around them;
            // within each group the current PositionIndex order is kept.
            var items = ShellItems
                .OrderBy(item => IsManualLayout && !string.IsNullOrWhiteSpace(item.Key) && DesktopMonitorPositions.ContainsKey(item.Key) ? 0 : 1)
                .ThenBy(item => item.PositionIndex);

            foreach (ShellItemViewModel item in items)
            {
                if (string.IsNullOrWhiteSpace(item.Key))
                    continue;

                DesktopIconPosition position = null;
                // A stored position is only honoured in manual layout; in automatic layout every
                // item is placed from its PositionIndex even if old entries remain in the
                // dictionary.
                bool hasStoredPosition = IsManualLayout && DesktopMonitorPositions.TryGetValue(item.Key, out position);
                if (!hasStoredPosition)
                {
                    int itemPositionIndex = item.PositionIndex;
                    int savedPositionIndex;
                    // In manual layout an item without a stored cell falls back to its saved sort
                    // index, so an icon keeps roughly the slot it had before the layout turned
                    // manual.
                    if (IsManualLayout && ShellItemsSortDic.TryGetValue(item.Key, out savedPositionIndex))
                        itemPositionIndex = savedPositionIndex;
                    position = IsManualLayout ? layout.Migrate(itemPositionIndex) : layout.DefaultPosition(itemPositionIndex);
                }

                // Resolve is given the set of cells already taken in this pass, so two items that
                // ask for the same cell end up in different ones; the order of the loop decides
                // which item keeps the preferred cell.
                DesktopIconPosition resolved = layout.Resolve(position, occupied);
                item.DesktopDisplayPosition = layout.GetPoint(resolved);
                occupied.Add(item.DesktopDisplayPosition.Value);
                // Only newly resolved cells are written back, so after one refresh every item of a
                // manual layout has a stored position and later refreshes keep it in place.
                if (IsManualLayout && !hasStoredPosition)
                    DesktopMonitorPositions[item.Key] = resolved;
            }
        }

        [JsonIgnore]
        public bool SearchBoxVisible
        {
            get => searchBoxVisible;
            set
            {
                Set(ref searchBoxVisible, value);
                if (!value)
                    SearchKeyword = null;
            }
        }

        [JsonIgnore]
        public string SearchKeyword
        {
            get => searchKeyword;
            set
            {
                Set(ref searchKeyword, value);
                UpdateItemsVisible();
            }
        }

        public bool IsMapBox { get; set; }

        public virtual string DirectoryPath { get; set; }

        public List<DesktopItem> DesktopItems { get; set; }

        [JsonIgnore]
        public ObservableCollection<ShellItemViewModel> ShellItems { get; }

        [JsonIgnore]
        public IEnumerable<ShellItemViewModel> VisibleItems => ShellItems.Where(x => x.Visible);

        [JsonIgnore]
        public IEnumerable<ShellItemViewModel> SelectedItems => VisibleItems.Where(x => x.IsSelected).OrderBy(x => !x.IsFirstSelected);
        public Dictionary<string, int> ShellItemsSortDic { get; } = new Dictionary<string, int>();
        public Dictionary<string, DesktopIconPosition> DesktopMonitorPositions { get; } = new Dictionary<string, DesktopIconPosition>(StringComparer.OrdinalIgnoreCase);
        private DesktopMonitor[] desktopMonitors = Array.Empty<DesktopMonitor>();

        public string ID { get; set; }

        [JsonIgnore]
        public bool IsMainBox { get; protected set; }

        [JsonIgnore]
        public double LayoutLeft { get => layoutLeft; set => Set(ref layoutLeft, value); }

        [JsonIgnore]
        public double LayoutTop { get => layoutTop; set => Set(ref layoutTop, value); }

        [JsonIgnore]
        public double LayoutWidth { get => layoutWidth; set => Set(ref layoutWidth, value); }

        [JsonIgnore]
        public double LayoutHeight { get => layoutHeight; set => Set(ref layoutHeight, value); }
        [JsonIgnore]
        public bool IsCreating { get; set; }

        [JsonIgnore]
        public bool IsDragDropping { get; set; }

        [JsonIgnore]
        public bool IsPasting { get; set; }

        [JsonIgnore]
        internal bool IsLoadingItems { get; private set; }

        [JsonIgnore]
        public bool HasLoadedItems { get; protected set; }
        #endregion

        #region Commands
        [JsonIgnore]
        public RelayCommand RefreshCommand { get; }

        [JsonIgnore]
        public RelayCommand BeginRenameCommand { get; }

        [JsonIgnore]
        public RelayCommand ExecuteCommand { get; }

        [JsonIgnore]
        public RelayCommand ShowPropertiesCommand { get; }

        [JsonIgnore]
        public RelayCommand SelectAllCommand { get; }
        #endregion
        #region File operation commands
        [JsonIgnore]
        public RelayCommand CopyCommand { get; }

        [JsonIgnore]
        public RelayCommand CutCommand { get; }

        [JsonIgnore]
        public RelayCommand DeleteCommand { get; }

        [JsonIgnore]
        public RelayCommand ShiftDeleteCommand { get; }

        [JsonIgnore]
        public RelayCommand PasteCommand { get; }

        [JsonIgnore]
        public RelayCommand UndoCommand { get; }

        [JsonIgnore]
        public RelayCommand RedoCommand { get; }

        [JsonIgnore]
        public RelayCommand NewWindowCommand { get; }

        [JsonIgnore]
        public RelayCommand NewFolderCommand { get; }

        [JsonIgnore]
        public RelayCommand CancelCommand { get; }
        #endregion

        [JsonIgnore]
        public RelayCommand ShowMenuCommand { get; }

        [JsonIgnore]
        public RelayCommand HideIconsCommand { get; }

        [JsonIgnore]
        public RelayCommand QuickLookCommand { get; }

        [JsonIgnore]
        public RelayCommand ShowSearchBoxCommand { get; }

        #region Constructors

        public ShellViewModel()
        {
            ShellItems = new ObservableCollection<ShellItemViewModel>();
            ShellItems.CollectionChanged += ItemsCollectionChanged;
            ExplorerHelper.HiddenFileVisibleChanged += (sender, e) => UpdateItemsVisible();
            ExplorerHelper.SystemHiddenFileVisibieChanged += (sender, e) => UpdateItemsVisible();

            RefreshCommand = new RelayCommand(() => LoadItemsAsync());
            BeginRenameCommand = new RelayCommand(BeginRename);
            ExecuteCommand = new RelayCommand(Execute);
            ShowPropertiesCommand = new RelayCommand(ShowProperties);
            SelectAllCommand = new RelayCommand(SelectAll);
            CopyCommand = new RelayCommand(Copy);
            CutCommand = new RelayCommand(Cut);
            DeleteCommand = new RelayCommand(Delete);
            ShiftDeleteCommand = new RelayCommand(ShiftDelete);
            PasteCommand = new RelayCommand(Paste);
            UndoCommand = new RelayCommand(Undo);
            RedoCommand = new RelayCommand(Redo);
            NewWindowCommand = new RelayCommand(NewWindow);
            NewFolderCommand = new RelayCommand(NewFolder);
            CancelCommand = new RelayCommand(Cancel);
            ShowMenuCommand = new RelayCommand(ShowMenu);
            HideIconsCommand = new RelayCommand(HideIcons);
            QuickLookCommand = new RelayCommand(QuickLook);
            ShowSearchBoxCommand = new RelayCommand(ShowSearchBox);
        }
        #endregion

        #region Methods

        private async void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // During a batch load each added item would trigger a full reposition, so that is
            // deferred to the end of LoadItemsAsync.
            if (!IsLoadingItems)
                Reposition(AutoSort);

            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                foreach (ShellItemViewModel item in e.NewItems)
                {
                    item.ArrangeID = ID;
                }
                // Selection and rename only apply to items that arrive because of this box's own
                // new-folder, drop or paste action; items added for any other reason return here
                // with the flags left untouched.
                if (!IsCreating && !IsDragDropping && !IsPasting)
                    return;
                // Only a single new item gets selected; with several items the flags are still
                // cleared but nothing is selected.
                if (e.NewItems.Count == 1)
                {
                    ShellItemViewModel item = (ShellItemViewModel)e.NewItems[0];
                    item.IsFirstSelected = true;
                    if (IsCreating)
                    {
                        if (item.IsLink)
                            ExplorerHelper.ShowCreateShortcutDialog(item.FilePath);
                        else
                        {
                            // A short delay before renaming gives the item container time to be
                            // generated, so the rename box has something to attach to.
                            await Task.Delay(20);

                            item.IsRenaming = true;
                        }
                    }
                }
                // The flags are one-shot: the first batch of new items clears them, so a later
                // unrelated addition is not treated as created or pasted.
                IsDragDropping = IsPasting = IsCreating = false;
            }
        }

        protected async Task LoadItemsAsync(IEnumerable<string> filePaths, bool replaceItems = false)
        {
            string[] pathArray = filePaths?.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray() ?? Array.Empty<string>();
            DesktopShellViewModel.WriteArrangeDebugLog($"ShellView.LoadItems batch start title={Title}, id={ID}, isMainBox={IsMainBox}, input={pathArray.Length}, before={ShellItems.Count}");

            var dispatcher = Program.CurrentApp.Dispatcher;
            // ShellItems is bound to the UI, so a call from another thread is re-run on the
            // dispatcher with the already filtered paths, and the caller waits for that run to
            // finish.
            if (!dispatcher.CheckAccess())
            {
                await dispatcher.InvokeAsync(
                    () => LoadItemsAsync(pathArray, replaceItems),
                    System.Windows.Threading.DispatcherPriority.Background).Task.Unwrap();
                return;
            }

            // A second load while one is running is dropped rather than queued, so its paths are
            // not added by this call.
            if (IsLoadingItems)
                return;

            IsLoadingItems = true;
            HasLoadedItems = false;
            try
            {
                if (replaceItems)
                    ShellItems.Clear();

                if (this is DesktopShellViewModel view)
                {
                    // The Computer and Recycle Bin items are added only to the desktop box whose
                    // ID matches the ArrangeID they were last given.
                    if (ShellItemViewModel.Computer.ArrangeID == ID)
                        view.AddNewItem(ShellItemViewModel.Computer);
                    if (ShellItemViewModel.RecycleBin.ArrangeID == ID)
                        view.AddNewItem(ShellItemViewModel.RecycleBin);
                }
                for (int i = 0; i < pathArray.Length; i++)
                {
                    string filePath = pathArray[i];
                    // A path that fails to load is remembered on the desktop so it can be tried
                    // again later instead of being lost from the layout.
                    if (!AddNewItem(filePath) && this is DesktopShellViewModel desktop)
                        desktop.RememberUnloadedDesktopItem(filePath, true);
                    // Every 20 paths the loop yields at background priority so that a large folder
                    // does not freeze the UI thread; for example 100 paths give 5 yields.
                    if ((i + 1) % 20 == 0)
                        await System.Windows.Threading.Dispatcher.Yield(System.Windows.Threading.DispatcherPriority.Background);
                }
                foreach (ShellItemViewModel item in ShellItems)
                    UpdateItemVisible(item);
                HasLoadedItems = true;
            }
            finally
            {
                // The flag is cleared in finally so that a failing load does not leave the box
                // refusing every later load and refresh.
                IsLoadingItems = false;
            }
            // This runs after IsLoadingItems is cleared, so the final reposition both writes the
            // saved sort order and refreshes the monitor positions.
            Reposition(true);

            if (this is DesktopShellViewModel desktopView)
                desktopView.UpdateDesktopItems();
            var invisibleItems = ShellItems.Where(x => !x.Visible).Take(20).Select(x => x.FilePath ?? x.DisplayName);
            DesktopShellViewModel.WriteArrangeDebugLog($"ShellView.LoadItems batch end title={Title}, id={ID}, isMainBox={IsMainBox}, shellItems={ShellItems.Count}, visible={VisibleItemsCount}, invisibleSample=[{string.Join(" | ", invisibleItems)}]");
        }

        public void Reposition(bool sort = false)
        {
            // In manual layout the main box keeps hand-placed cells, so the sort and index steps
            // below are skipped entirely.
            if (IsMainBox && IsManualLayout)
            {
                ApplyManualDesktopLayout();
                RaisePropertyChanged(nameof(VisibleItemsCount));
                return;
            }
            // Starting from PositionIndex order makes the sort stable with respect to the current
            // order when keys are equal.
            IEnumerable<ShellItemViewModel> items = VisibleItems.OrderBy(x => x.PositionIndex);
            if (sort)
            {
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
                // The final ordering puts virtual folders such as Computer and Recycle Bin before
                // real files and folders before files; OrderBy is stable, so the chosen sort is
                // kept within each group.
                items = items.OrderBy(x => x.FolderID == Guid.Empty).ThenBy(x => !x.IsFolder);
                // Reversing comes after the grouping, so reversed sort also puts files before
                // folders and virtual items last.
                if (reverseSort)
                    items = items.Reverse();
            }
            var itemCollection = items.ToList();
            // A saved order, when present, overrides the order just computed; items without a
            // saved index keep their computed order after the ones that have one.
            ApplySavedSortOrder(itemCollection);
            // The saved order is rewritten only outside a load, so a partially loaded list cannot
            // overwrite the full saved order.
            NormalizeVisibleItemPositions(itemCollection, !IsLoadingItems);
            RefreshDesktopMonitorPositions();
            RaisePropertyChanged(nameof(VisibleItemsCount));
        }

        private void ApplySavedSortOrder(List<ShellItemViewModel> items)
        {
            if (items.Count == 0 || ShellItemsSortDic.Count == 0)
                return;

            // In manual layout saved indexes are copied onto the items as they are, including gaps
            // and duplicates, because they only feed the position migration.
            if (IsMainBox && IsManualLayout)
            {
                foreach (ShellItemViewModel item in items)
                {
                    if (!string.IsNullOrWhiteSpace(item.Key) && ShellItemsSortDic.TryGetValue(item.Key, out int savedIndex))
                        item.PositionIndex = savedIndex;
                }
                return;
            }

            var ordered = items
                .Select((item, index) =>
                {
                    bool hasSavedIndex = ShellItemsSortDic.TryGetValue(item.Key, out int savedIndex);
                    return new
                    {
                        Item = item,
                        OriginalIndex = index,
                        HasSavedIndex = hasSavedIndex,
                        SavedIndex = savedIndex
                    };
                })
                .OrderBy(x => x.HasSavedIndex ? 0 : 1)
                .ThenBy(x => x.HasSavedIndex ? Math.Max(0, x.SavedIndex) : int.MaxValue)
                .ThenBy(x => x.OriginalIndex)
                .Select(x => x.Item)
                .ToList();

            items.Clear();
            items.AddRange(ordered);
        }

        private void NormalizeVisibleItemPositions(IList<ShellItemViewModel> items, bool updateSavedSort)
        {
            // The dictionary is rebuilt from scratch, so keys of items not in the list (hidden or
            // filtered) lose their saved index.
            if (updateSavedSort)
                ShellItemsSortDic.Clear();
            for (int i = 0; i < items.Count; i++)
            {
                ShellItemViewModel item = items[i];
                // Indexes become dense 0..n-1 in list order, for example saved 3, 7, 9 become 0,
                // 1, 2.
                item.PositionIndex = i;
                if (updateSavedSort && !string.IsNullOrEmpty(item.Key))
                    ShellItemsSortDic[item.Key] = i;
            }
        }

        public void ReplaceSavedSortOrder(IDictionary<string, int> sortOrder)
        {
            var positions = (sortOrder ?? new Dictionary<string, int>())
                .Where(x => !string.IsNullOrWhiteSpace(x.Key))
                .ToArray();
            ShellItemsSortDic.Clear();

            // In manual layout the raw values are kept because they are only hints for where to
            // migrate items without a stored cell.
            if (IsMainBox && IsManualLayout)
            {
                foreach (var item in positions)
                    ShellItemsSortDic[item.Key] = item.Value;
                return;
            }

            // Outside manual layout the values are compacted to 0..n-1; negatives count as 0 and
            // ties are ordered by key ignoring case, so {b:5, a:5, c:-2} gives c=0, a=1, b=2.
            var orderedPositions = positions
                .OrderBy(x => Math.Max(0, x.Value))
                .ThenBy(x => x.Key, StringComparer.OrdinalIgnoreCase)
                .ToList();
            int position = 0;
            foreach (var item in orderedPositions)
                ShellItemsSortDic[item.Key] = position++;
        }

        public void NormalizeLayoutState()
        {
            if (IsMainBox && IsManualLayout)
            {
                PersistManualDesktopLayout();
                return;
            }

            // With items present, the saved order is rebuilt from the visible items; with none,
            // the stored order is only compacted so that it survives until the items load.
            if (ShellItems.Count > 0)
            {
                var orderedItems = VisibleItems
                    .Select((item, index) => new { item, index })
                    .OrderBy(x => Math.Max(0, x.item.PositionIndex))
                    .ThenBy(x => x.index)
                    .Select(x => x.item)
                    .ToList();
                NormalizeVisibleItemPositions(orderedItems, true);
                return;
            }

            ReplaceSavedSortOrder(ShellItemsSortDic);
        }

        private void ApplyManualDesktopLayout()
        {
            RefreshDesktopMonitorPositions();
        }

        public bool PlaceDraggedDesktopItems(DragEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException(nameof(e));
            if (!IsMainBox || desktopMonitors.Length == 0)
                return false;

            var draggedItems = VisibleItems.Where(item => item.IsDragSource).ToArray();
            if (draggedItems.Length == 0)
                return false;

            // Free placement needs icon view and no auto sort, so both are switched off before
            // manual layout is turned on.
            if (IsListView)
                IsListView = false;
            AutoSort = false;
            IsManualLayout = true;
            // Refreshing first stores a cell for every item, so the occupied set below reflects
            // the current layout.
            RefreshDesktopMonitorPositions();

            double iconFontSize = Math.Max(1, App.Config.IconFontSize);
            var layout = new DesktopMonitorLayout(desktopMonitors, IconSize, iconFontSize);
            // Cells of the dragged items are left out of the occupied set so they may drop back
            // into or near their own old cells.
            var occupied = new HashSet<Point>(
                ShellItems.Except(draggedItems)
                    .Where(item => item.DesktopDisplayPosition != null)
                    .Select(item => item.DesktopDisplayPosition.Value));
            DesktopIconPosition preferred = layout.AtPoint(GetDragVisualPoint(GetDropPoint(e), false));

            foreach (ShellItemViewModel item in draggedItems)
            {
                if (string.IsNullOrWhiteSpace(item.Key))
                    continue;
                // All dragged items ask for the same preferred cell; the occupied set pushes each
                // later item to the next free cell that Resolve picks.
                DesktopIconPosition resolved = layout.Resolve(preferred, occupied);
                DesktopMonitorPositions[item.Key] = resolved;
                item.DesktopDisplayPosition = layout.GetPoint(resolved);
                occupied.Add(item.DesktopDisplayPosition.Value);
            }

            PersistManualDesktopLayout();
            RaisePropertyChanged(nameof(VisibleItemsCount));
            Program.CurrentApp?.publicSaveConfig();
            return true;
        }

        private Point GetDropPoint(DragEventArgs e)
        {
            if (e != null && View != null)
            {
                // GetPosition can throw when the view is not connected to the drag source's visual
                // tree; the cursor position is used instead.
                try { return e.GetPosition(View); }
                catch (InvalidOperationException ex)
                {
                    DesktopShellViewModel.WriteArrangeDebugLog($"Get desktop drop point failed: {ex.Message}");
                }
            }
            return GetMousePoint();
        }

        private Point GetDragVisualPoint(Point pointer, bool useCenter)
        {
            ShellViewModel source = DraggingShellViewModel;
            // The drag offset belongs to the box where the drag started, so a drop into another
            // box still uses the grab point of the source.
            Vector? offset = useCenter ? source?.dragCenterOffsetPixels : source?.dragOriginOffsetPixels;
            if (source == null || offset == null || View == null)
                return pointer;
            // The offsets are stored in pixels and are converted with this view's DPI, which may
            // differ between monitors.
            DpiScale dpi = VisualTreeHelper.GetDpi(View);
            return DragPlacementHelper.GetVisualPoint(pointer, offset.Value, dpi.DpiScaleX, dpi.DpiScaleY);
        }

        private void PersistManualDesktopLayout()
        {
            if (desktopMonitors.Length > 0 && !IsLoadingItems)
                RefreshDesktopMonitorPositions();
        }

        public void RemoveManualDesktopPosition(string itemKey)
        {
            if (IsMainBox && !string.IsNullOrWhiteSpace(itemKey))
            {
                ShellItemsSortDic.Remove(itemKey);
                DesktopMonitorPositions.Remove(itemKey);
            }
        }

        public void RenameManualDesktopPosition(string oldKey, string newKey)
        {
            if (string.IsNullOrWhiteSpace(oldKey) || string.IsNullOrWhiteSpace(newKey))
                return;

            // Stored cells are moved only in manual layout; the sort index is carried over to the
            // new key in any layout.
            if (IsMainBox && IsManualLayout && DesktopMonitorPositions.TryGetValue(oldKey, out DesktopIconPosition coordinates))
            {
                DesktopMonitorPositions.Remove(oldKey);
                DesktopMonitorPositions[newKey] = coordinates;
            }

            if (ShellItemsSortDic.TryGetValue(oldKey, out int positionIndex))
            {
                ShellItemsSortDic.Remove(oldKey);
                ShellItemsSortDic[newKey] = positionIndex;
            }
        }

        protected bool AddNewItem(string filePath)
        {
            // A path already shown (ignoring case) counts as success, so the caller does not
            // remember it as unloaded.
            if (ShellItems.Any(x => string.Equals(x.FilePath, filePath, StringComparison.OrdinalIgnoreCase)))
            {
                DesktopShellViewModel.WriteArrangeDebugLog($"ShellView.AddNewItem skip duplicate title={Title}, file={filePath}");
                return true;
            }
            ShellItemViewModel item = new ShellItemViewModel
            {
                IconSize = iconSize,
                IsListView = isListView,
                PositionIndex = ShellItems.Count,
            };
            if (!item.Load(filePath))
                return false;
            if (this is DesktopShellViewModel desktop && DesktopShellViewModel.IsDesktopFileItem(filePath))
                DesktopShellViewModel.RemoveDuplicateDesktopItems(filePath, desktop);
            UpdateItemVisible(item);
            // An item hidden by the hidden-file setting or the search is not added, but it is
            // remembered and reported as handled.
            if (!item.Visible)
            {
                (this as DesktopShellViewModel)?.RememberUnloadedDesktopItem(filePath, false);
                DesktopShellViewModel.WriteArrangeDebugLog($"ShellView.AddNewItem rejected invisible title={Title}, file={filePath}, display={item.DisplayName}, extension={item.Extension}, isLink={item.IsLink}, isFolder={item.IsFolder}, isHidden={item.IsHidden}, isSystem={item.IsSystem}");
                return true;
            }
            // When the item finishes loading its data it may change visibility or sort key, so it
            // is checked again and the box is repositioned.
            item.Loaded += (sender, e) =>
            {
                UpdateItemVisible(item);
                Reposition(AutoSort);
            };
            if (!IsLoadingItems && DesktopItems == null)
                HasLoadedItems = true;
            ShellItems.Add(item);
            DesktopShellViewModel.WriteArrangeDebugLog($"ShellView.AddNewItem added title={Title}, file={filePath}, display={item.DisplayName}, extension={item.Extension}, isLink={item.IsLink}, isFolder={item.IsFolder}, isHidden={item.IsHidden}, isSystem={item.IsSystem}, target={item.LinkTargetPath}");
            return true;
        }

        protected void UpdateItemVisible(ShellItemViewModel item)
        {
            string displayName = item.DisplayName ?? string.Empty;
            string fileName = item.FileName ?? string.Empty;
            // Virtual folders keep their visibility as it is; only real files follow the hidden,
            // system and search rules.
            if (item.FolderID == Guid.Empty)
                item.Visible = item.IsLoaded && (!item.IsHidden || (ExplorerHelper.ShowHiddenFile && (!item.IsSystem || ExplorerHelper.ShowSystemHiddenFile))) &&
                    (string.IsNullOrEmpty(searchKeyword) || (displayName.IndexOf(searchKeyword, StringComparison.OrdinalIgnoreCase) >= 0 || fileName.IndexOf(searchKeyword, StringComparison.OrdinalIgnoreCase) >= 0));
        }
        private void UpdateItemsVisible()
        {
            foreach (ShellItemViewModel item in ShellItems)
                UpdateItemVisible(item);
            Reposition(AutoSort);
        }


        public virtual Task LoadItemsAsync()
        {
            return Task.CompletedTask;
        }

        public void BeginRename()
        {
            ShellItemViewModel item = SelectedItems.FirstOrDefault(x => x.IsFirstSelected && x.CanRename);
            if (item != null)
                item.IsRenaming = true;
        }

        public void SelectAll()
        {
            foreach (ShellItemViewModel item in VisibleItems)
                item.IsSelected = true;
        }

        public void Execute()
        {
            foreach (ShellItemViewModel item in SelectedItems)
            {
                if (item.FolderCLSID == Guid.Empty)
                    ExplorerHelper.Execute(item.FilePath);
                else
                    ExplorerHelper.Execute("explorer.exe", "shell:::" + item.FolderCLSID.ToString("B"));
            }
        }

        public void ShowProperties()
        {
            IEnumerable<ShellItemViewModel> selectedItems = SelectedItems;
            // A properties dialog for several items cannot include virtual folders, so such a
            // mixed selection shows nothing.
            if (selectedItems.Count() > 1 && selectedItems.Any(x => x.FolderCLSID != Guid.Empty))
                return;
            ShellItemViewModel item = selectedItems.FirstOrDefault();
            if (item == ShellItemViewModel.Computer)
                ExplorerHelper.ShowSystemPropertiesDialog();
            else if (item == ShellItemViewModel.RecycleBin)
                ExplorerHelper.ShowRecycleBinPropertiesDialog();
            else
                ExplorerHelper.ShowPropertiesDialog(SelectedItems.Select(x => x.FilePath));
        }

        public void Copy()
        {
            ExplorerHelper.PutFilesToClipboard(SelectedItems.Where(x => x.CanCopy).Select(x => x.FilePath), false);
        }

        public void Cut()
        {
            ExplorerHelper.PutFilesToClipboard(SelectedItems.Where(x => x.CanMove).Select(x => x.FilePath), true);
        }

        public void Delete()
        {
            ExplorerHelper.DeleteFiles(SelectedItems.Where(x => x.CanDelete).Select(x => x.FilePath), true);
        }

        public void ShiftDelete()
        {
            ExplorerHelper.DeleteFiles(SelectedItems.Where(x => x.CanDelete).Select(x => x.FilePath), false);
        }

        public void Paste()
        {
            IsPasting = true;
            ExplorerHelper.PasteFilesFromClipboard(DirectoryPath);
        }

        public void Undo()
        {
            using (var item = ShellContextMenu.CreateUndoMenuItem())
            {
                if (item.Enabled)
                    item.PerformClick();
            }
        }

        public void Redo()
        {
            using (var item = ShellContextMenu.CreateRedoMenuItem())
            {
                if (item.Enabled)
                    item.PerformClick();
            }
        }

        public void NewWindow()
        {
            ExplorerHelper.Execute((this is DesktopShellViewModel) ? "shell:Desktop" : DirectoryPath);
        }

        public void NewFolder()
        {
            IsCreating = true;
            ExplorerHelper.CreateNewFolder(DirectoryPath);
        }

        public void Cancel()
        {
            foreach (ShellItemViewModel item in VisibleItems)
                item.IsSelected = item.IsFirstSelected = false;
            ExplorerHelper.ClearCutFilesOnClipboard();
        }

        public void ShowMenu()
        {
            if (SelectedItems.Any())
                ShellContextMenu.ShowForFileObjects(this);
            else
                ShellContextMenu.ShowForDirectoryBackground(this);
        }

        public void HideIcons()
        {
            if (IsMainBox && App.Config.DoubleClickHideIcons)
                MainViewModel.Instance.HideIcons();
        }

        public void QuickLook()
        {
            ShellItemViewModel item = SelectedItems.FirstOrDefault(x => x.IsFirstSelected);
            if (item != null && item.FolderID == Guid.Empty)
                ExplorerHelper.QuickLook(item.FilePath);
        }

        public void ShowSearchBox()
        {
            SearchBoxVisible = true;
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public void DragEnter(DragEventArgs e)
        {
            // Dragging a virtual folder between desktop boxes can only move it in the layout, so
            // the file checks below are skipped.
            if (DraggingShellViewModel is DesktopShellViewModel && ((DesktopShellViewModel)DraggingShellViewModel).VisibleItems.Any(x => x.IsDragSource && x.FolderID != Guid.Empty))
            {
                e.Effects = DragDropEffects.Move;
                return;
            }


            try
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop) && e.Data.GetData(DataFormats.FileDrop) is string[] paths && paths.Length > 0)
                {
                    string targetPath = DirectoryPath;
                    ShellItemViewModel hoverItem = VisibleItems.Where(x => x.IsHovered).FirstOrDefault();
                    if (hoverItem != null && hoverItem.IsFolder)
                        targetPath = hoverItem.IsLink ? hoverItem.LinkTargetPath : hoverItem.FilePath;

                    string sourcePath = Path.GetFullPath(paths[0]);
                    string sourceRoot = Path.GetPathRoot(sourcePath);
                    string targetRoot = Path.GetPathRoot(targetPath);
                    // This is true only when the dragged path is itself a drive root, which can
                    // only be linked and not moved or copied.
                    bool isSameDrive = string.Equals(sourcePath, sourceRoot, StringComparison.OrdinalIgnoreCase);
                    bool isSameVolume = string.Equals(sourceRoot, targetRoot, StringComparison.OrdinalIgnoreCase);
                    // The effect is narrowed to one choice: link for a drive root, copy across
                    // volumes, otherwise move, each only if the source allows it.
                    if (isSameDrive && e.Effects.HasFlag(DragDropEffects.Link))
                        e.Effects = DragDropEffects.Link;
                    else if (!isSameVolume && e.Effects.HasFlag(DragDropEffects.Copy))
                        e.Effects = DragDropEffects.Copy;
                    else if (e.Effects.HasFlag(DragDropEffects.Move))
                        e.Effects = DragDropEffects.Move;
                }
            }
            catch (AccessViolationException)
            {
                e.Effects = DragDropEffects.None;
            }
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public void Drop(DragEventArgs e)
        {
            // A drop inside the same non-main box only reorders its items and never touches the
            // files.
            if (TryReorderDraggedItems(GetDropPoint(e)))
                return;

            ShellItemViewModel hoverItem = VisibleItems.Where(x => x.IsHovered).FirstOrDefault();
            // Between two desktop boxes the items are only moved in the layout, since both show
            // the same desktop folder.
            if (DraggingShellViewModel is DesktopShellViewModel source && this is DesktopShellViewModel targetDesktop && source != targetDesktop && hoverItem == null)
            {
                ShellItemViewModel[] moveItems = source.VisibleItems.Where(x => x.IsDragSource).ToArray();
                foreach (ShellItemViewModel moveItem in moveItems)
                {
                    source.ShellItems.Remove(moveItem);
                    targetDesktop.AddNewItem(moveItem);
                }
                targetDesktop.PlaceDraggedDesktopItems(e);
                return;
            }

            bool handled = true;
            try
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    var data = e.Data.GetData(DataFormats.FileDrop);
                    if (e.Data.GetData(DataFormats.FileDrop) is IEnumerable<string> fileArray && fileArray.Count() > 0)
                    {
                        IEnumerable<ShellItemViewModel> draggedFiles = VisibleItems.Where(x => x.IsDragSource);
                        // Dropping onto one of the dragged items themselves, or within the same
                        // box onto empty space, is left to the layout handling below.
                        if (!draggedFiles.Any() || !(hoverItem == null || hoverItem.IsDragSource))
                        {
                            if (hoverItem == null || hoverItem.IsFolder)
                            {
                                handled = false;
                                string destFileName = DirectoryPath;
                                if (hoverItem != null)
                                    destFileName = hoverItem.IsLink ? hoverItem.LinkTargetPath : hoverItem.FilePath;
                                else if (this is DesktopShellViewModel)
                                {
                                    var localPaths = new List<string>();
                                    var desktops = MainViewModel.Instance.DesktopShellViews;
                                    var desktopItems = desktops.SelectMany(x => x.ShellItems);
                                    foreach (string filePath in fileArray)
                                    {
                                        // Files from outside the desktop are copied, moved or
                                        // linked; desktop files only change box because they are
                                        // already there.
                                        if (!DesktopShellViewModel.IsDesktopFileItem(filePath))
                                        {
                                            IsDragDropping = true;
                                            localPaths.Add(filePath);
                                            continue;
                                        }
                                        var sourceItem = desktopItems.FirstOrDefault(x => string.Equals(x.FilePath, filePath, StringComparison.OrdinalIgnoreCase));
                                        if (sourceItem != null)
                                        {
                                            var sourceDesktop = desktops.FirstOrDefault(x => x.ShellItems.Contains(sourceItem));
                                            sourceDesktop.ShellItems.Remove(sourceItem);
                                            ((DesktopShellViewModel)this).AddNewItem(sourceItem);
                                        }
                                        else
                                            ((DesktopShellViewModel)this).AddNewItem(filePath);
                                    }
                                    // Only the outside files go on to the file operation below;
                                    // the desktop files were already moved between boxes.
                                    fileArray = localPaths;
                                }

                                switch (e.Effects)
                                {
                                    case DragDropEffects.Copy:
                                        ExplorerHelper.CopyFiles(fileArray, destFileName);
                                        break;
                                    case DragDropEffects.Move:
                                        ExplorerHelper.MoveFiles(fileArray, destFileName);
                                        break;
                                    case DragDropEffects.Link:
                                        ExplorerHelper.CreateShortcuts(fileArray, destFileName);
                                        break;
                                }
                            }
                            else if (hoverItem == ShellItemViewModel.RecycleBin)
                            {
                                handled = false;
                                ExplorerHelper.DeleteFiles(fileArray, true);
                            }
                            else if (hoverItem != null && hoverItem.IsExecute)
                            {
                                handled = false;
                                ExplorerHelper.Execute(hoverItem.FilePath, string.Join(" ", fileArray.Select(x => x.Contains(' ') ? ("\"" + x + "\"") : x)));
                            }
                        }
                    }
                }
            }
            catch (AccessViolationException)
            {
            }

            // A drop on empty space of the main box that did no file work is turned into free
            // placement of the dragged icons.
            if (handled && IsMainBox && hoverItem == null)
                PlaceDraggedDesktopItems(e);
        }

        public bool TryReorderDraggedItems(Point dropPoint)
        {
            // Only a non-main box that the drag started from reorders; the main box uses free
            // placement instead.
            if (IsMainBox || DraggingShellViewModel != this)
                return false;

            ShellItemViewModel[] draggedItems = VisibleItems.Where(item => item.IsDragSource).ToArray();
            if (draggedItems.Length == 0)
                return false;

            ShellItemViewModel hoverItem = VisibleItems.FirstOrDefault(item => item.IsHovered);
            // Hovering a folder, the Recycle Bin or an executable means a file action, so that
            // drop is not a reorder.
            if (hoverItem != null && !draggedItems.Contains(hoverItem) && (hoverItem.IsFolder || hoverItem == ShellItemViewModel.RecycleBin || hoverItem.IsExecute))
                return false;

            Move(draggedItems, GetVisibleItemInsertionIndex(GetDragVisualPoint(dropPoint, true)));
            return true;
        }

        protected IEnumerable<KeyValuePair<ShellItemViewModel, Rect>> GetVisibleItemRects()
        {
            ItemsControl shellControl = ShellViewControl;
            if (shellControl == null)
                yield break;

            Visual viewVisual = View;
            ShellItemViewModel[] visibleItems = VisibleItems.OrderBy(x => x.PositionIndex).ToArray();
            foreach (ShellItemViewModel item in visibleItems)
            {
                if (!(shellControl.ItemContainerGenerator.ContainerFromItem(item) is FrameworkElement container))
                    continue;

                Rect bounds = VisualTreeHelper.GetDescendantBounds(container);
                // A container with no drawn content still takes up its render size, so an empty
                // bounds is replaced by it.
                if (bounds.IsEmpty)
                    bounds = new Rect(new Point(0, 0), container.RenderSize);

                if (viewVisual != null && container != viewVisual)
                {
                    try
                    {
                        bounds = container.TransformToAncestor(viewVisual).TransformBounds(bounds);
                    }
                    catch (InvalidOperationException) { }
                }

                yield return new KeyValuePair<ShellItemViewModel, Rect>(item, bounds);
            }
        }

        protected Point GetMousePoint()
        {
            var point = System.Windows.Forms.Cursor.Position;
            if (View != null)
            {
                try { return View.PointFromScreen(new Point(point.X, point.Y)); }
                catch (InvalidOperationException) { }
            }
            // Without a usable view the screen position is made relative to the monitor under the
            // cursor.
            var screen = System.Windows.Forms.Screen.FromPoint(point);
            return new Point(point.X - screen.Bounds.X, point.Y - screen.Bounds.Y);
        }

        private int GetVisibleItemInsertionIndex(Point dropPoint)
        {
            Rect[] rects = GetVisibleItemRects().Select(entry => entry.Value).ToArray();
            return DragPlacementHelper.GetInsertionIndex(rects, dropPoint, IsListView);
        }

        public void DoDragDrop(FrameworkElement dropSource, Interop.SHDRAGIMAGE? dragImage = null, Vector? originOffsetPixels = null, Vector? centerOffsetPixels = null)
        {
            if (dropSource == null)
                throw new ArgumentNullException(nameof(dropSource));
            List<ShellItemViewModel> selectedItems = SelectedItems.ToList();
            if (selectedItems.Count == 0)
                return;

            DraggingShellViewModel = this;
            dragOriginOffsetPixels = originOffsetPixels;
            dragCenterOffsetPixels = centerOffsetPixels;
            selectedItems.ForEach(x => x.IsDragSource = true);
            try
            {
                DataObject data = ExplorerHelper.CreateFileDropDataObject(selectedItems.Where(x => x.FolderID == Guid.Empty).Select(x => x.FilePath));

                DragDropEffects effects = DragDropEffects.None;
                // Virtual folders cannot be copied or linked, so any selection that contains one
                // only offers move.
                if (selectedItems.Any(x => x.FolderID != Guid.Empty))
                    effects = DragDropEffects.Move;
                else
                {
                    if (selectedItems.All(x => x.CanCopy))
                        effects |= DragDropEffects.Copy;
                    if (selectedItems.All(x => x.CanMove))
                        effects |= DragDropEffects.Move;
                    if (selectedItems.All(x => x.CanLink))
                        effects |= DragDropEffects.Link;
                }
                ShellDragDrop.DoDragDrop(dropSource, data, effects, dragImage);
            }
            finally
            {
                // Drag state is cleared in finally, because DoDragDrop blocks until the drop ends
                // and may throw.
                selectedItems.ForEach(x => x.IsDragSource = false);
                dragOriginOffsetPixels = null;
                dragCenterOffsetPixels = null;
                DraggingShellViewModel = null;
            }
        }

        #endregion
    }
}
