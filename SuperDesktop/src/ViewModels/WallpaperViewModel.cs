/*
 * Drives the wallpaper browser. It loads the wallpaper database through WallpaperHelper, builds
 * the category list for the chosen wallpaper type, and fills two lists from it: StorageWallPapers
 * holds every matching item, and WallPapers holds the page actually shown, which starts with up to
 * 20 items and grows through AddPreviewsAsync. Type switches run one at a time under a semaphore
 * and restore the category last used for that type. Category, sort and search changes rebuild both
 * lists and release the previews of the visible items first. Imported custom wallpapers live in
 * App.Config.CustomWallpapers, and the config is saved after each accepted import or delete.
 */
using Netpower.AppBase;
using Netpower.Analysis.Models;
using Netpower.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using SuperDesktop.Enums;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.Mvvm;

namespace SuperDesktop.ViewModels
{
    public sealed class WallpaperViewModel : ViewModelBase
    {
        /// <summary>
        /// Becomes true at the end of the first SwitchTypeAsync that gets a database. Until then
        /// the SelectedCategoryIndex setter records nothing, and SwitchTypeAsync does not skip a
        /// repeat of the same type.
        /// </summary>
        private bool hasInitializedWallpaperType;
        /// <summary>
        /// Last category index used per wallpaper type, written by the SelectedCategoryIndex setter
        /// and by SwitchTypeAsync. It is read back when returning to a type, and only if it still
        /// falls inside the new category list.
        /// </summary>
        private readonly Dictionary<WallpaperType, int> selectedCategoryIndexByType = new Dictionary<WallpaperType, int>();
        /// <summary>
        /// Created with a count of 1, so overlapping SwitchTypeAsync calls wait for each other
        /// instead of rebuilding the categories at the same time.
        /// </summary>
        private readonly SemaphoreSlim switchTypeSemaphore;

        private WallpaperSortTypeModel _selectWallpaperSortTypeModel;
        public WallpaperSortTypeModel SelectWallpaperSortTypeModel
        {
            get { return _selectWallpaperSortTypeModel; }
            set
            {
                _selectWallpaperSortTypeModel = value;
                RaisePropertyChanged("SelectWallpaperSortTypeModel");
            }
        }

        public ObservableCollection<WallpaperSortTypeModel> SortTypeCollection { get; set; } = new ObservableCollection<WallpaperSortTypeModel>();

        private IEnumerable<string> categories;
        public IEnumerable<string> Categories
        {
            get => categories;
            set => Set(ref categories, value);
        }

        private int selectedCategoryIndex;
        public int SelectedCategoryIndex
        {
            get => selectedCategoryIndex;
            set
            {
                Set(ref selectedCategoryIndex, value);
                // Only non-negative indices are remembered, and only after the first type load and
                // outside the custom view. The -1 written while the categories are rebuilt or the
                // custom view opens therefore never overwrites the remembered index.
                if (value >= 0 && hasInitializedWallpaperType && !IsCustomWallpaperView)
                {
                    selectedCategoryIndexByType[WallpaperType] = value;
                }
            }
        }
        /// <summary>
        /// Full result of the current category, sort or search; WallPapers only ever shows a prefix
        /// of it, and AddPreviewsAsync and page preview loading both read from this list.
        /// </summary>
        private IEnumerable<WallpaperInfo> storagewallPapers;
        public IEnumerable<WallpaperInfo> StorageWallPapers
        {
            get => storagewallPapers;
            set => Set(ref storagewallPapers, value);
        }

        /// <summary>
        /// Visible items bound to the view; it is cleared and refilled in place, never replaced, so
        /// bindings keep the same collection.
        /// </summary>
        public ObservableCollection<WallpaperInfo> WallPapers { get; set; }

        private int operation;
        public int Operation
        {
            get => operation;
            set => Set(ref operation, value);
        }

        private IEnumerable<WallpaperInfo> bannerWallpapers;
        public IEnumerable<WallpaperInfo> BannerWallpapers
        {
            get => bannerWallpapers;
            set => Set(ref bannerWallpapers, value);
        }
        private IEnumerable<WallpaperInfo> rightsidewallpaper;
        public IEnumerable<WallpaperInfo> RightSideWallpaper
        {
            get => rightsidewallpaper;
            set => Set(ref rightsidewallpaper, value);
        }
        /// <summary>
        /// First of the five banner items when the dynamic type shows category index 0; null
        /// otherwise.
        /// </summary>
        private WallpaperInfo currentBannaerWallpaper;
        public WallpaperInfo CurrentBannerWallpaper
        {
            get => currentBannaerWallpaper;
            set => Set(ref currentBannaerWallpaper, value);
        }
        private bool isLoading;
        public bool IsLoading
        {
            get => isLoading;
            set => Set(ref isLoading, value);
        }

        private string searchKeyword;

        public string SearchKeyword
        {
            get => searchKeyword;
            set => Set(ref searchKeyword, value);
        }

        private bool isSearchView;

        public bool IsSearchView
        {
            get => isSearchView;
            set => Set(ref isSearchView, value);
        }

        private bool isSearchEmpty;

        public bool IsSearchEmpty
        {
            get => isSearchEmpty;
            set => Set(ref isSearchEmpty, value);
        }

        /// <summary>
        /// Starts true, is hidden while a search is shown, and is restored by CancelSearch.
        /// </summary>
        private bool isVideoCarouselShow = true;

        public bool IsVideoCarouselShow
        {
            get => isVideoCarouselShow;
            set => Set(ref isVideoCarouselShow, value);
        }
        private WallpaperType wallpaperType;
        public WallpaperType WallpaperType
        {
            get => wallpaperType;
            set => Set(ref wallpaperType, value);
        }

        /// <summary>
        /// True while the imported wallpapers are shown. It stops paging in AddPreviewsAsync and
        /// index recording in the setter, and it disables the same-type shortcut in
        /// SwitchTypeAsync.
        /// </summary>
        private bool isCustomWallpaperView;
        public bool IsCustomWallpaperView
        {
            get => isCustomWallpaperView;
            set => Set(ref isCustomWallpaperView, value);
        }

        public RelayCommand<WallpaperType> SwitchTypeCommand { get; }
        public RelayCommand CancelSearchCommand { get; }
        public RelayCommand SortTypeChangedCommand { get; }
        public RelayCommand ShowCustomWallpaperCommand { get; }
        public RelayCommand ImportCustomWallpaperCommand { get; }
        public RelayCommand<WallpaperInfo> DeleteCustomWallpaperCommand { get; }

        public WallpaperViewModel()
        {
            switchTypeSemaphore = new SemaphoreSlim(1, 1);
            SwitchTypeCommand = new RelayCommand<WallpaperType>(async (WallpaperType type) => await SwitchTypeAsync(type));
            CancelSearchCommand = new RelayCommand(CancelSearch);
            SortTypeChangedCommand = new RelayCommand(OnSortTypeChanged);
            ShowCustomWallpaperCommand = new RelayCommand(ShowCustomWallpaper);
            ImportCustomWallpaperCommand = new RelayCommand(ImportCustomWallpaper);
            DeleteCustomWallpaperCommand = new RelayCommand<WallpaperInfo>(DeleteCustomWallpaper);


            // Three sort options in a fixed order; entry 0 is selected below as the default sort.
            SortTypeCollection.Add(new WallpaperSortTypeModel()
            {
                SortDesc = LanguageHelper.GetResourceValue("WallpaperSortDefault"),
                SortType = WallpaperSortType.Comprehensive,
                ImgPath = $"pack://application:,,,/SuperDesktop;component/Resources/Images/默认推荐@2x.png"
            });
            SortTypeCollection.Add(new WallpaperSortTypeModel()
            {
                SortDesc = LanguageHelper.GetResourceValue("WallpaperSortHot"),
                SortType = WallpaperSortType.Hot,
                ImgPath = $"pack://application:,,,/SuperDesktop;component/Resources/Images/火@2x.png"
            });
            SortTypeCollection.Add(new WallpaperSortTypeModel()
            {
                SortDesc = LanguageHelper.GetResourceValue("WallpaperSortRecent"),
                SortType = WallpaperSortType.CreatTime,
                ImgPath = $"pack://application:,,,/SuperDesktop;component/Resources/Images/最近上新@2x.png"
            });
            SelectWallpaperSortTypeModel = SortTypeCollection[0];
            // The tip view model is the shared instance from ViewModelLocator; removing the
            // handler before adding it keeps this instance subscribed once.
            ViewModelLocator.Instance.WallPaperTipViewModel.ManualSelectedCategoryChanged -= Manual_SelectedCategoryChanged;
            ViewModelLocator.Instance.WallPaperTipViewModel.ManualSelectedCategoryChanged += Manual_SelectedCategoryChanged;

            WallPapers = new ObservableCollection<WallpaperInfo>();
        }

        /// <summary>
        /// Moves the home view to page index 1. The cast throws if the home view's DataContext is
        /// not a HomeViewModel.
        /// </summary>
        private void Manual_SelectedCategoryChanged()
        {
            ((HomeViewModel)Program.CurrentApp.homeView.DataContext).SelectedPageIndex = 1;
        }
        /// <summary>
        /// Runs as async void from a command, so any exception after the first await is not seen by
        /// the caller.
        /// </summary>
        private async void OnSortTypeChanged()
        {
            if (SelectedCategoryIndex >= 0)
            {
                GeneralHelper.ReportButtonClickEvent("桌面壁纸", SelectWallpaperSortTypeModel.SortDesc);
                SDTrackHelper.ReportWallpaperSwitch(wallpaperType, SelectedCategoryIndex.ToString(),
                    SelectWallpaperSortTypeModel.SortDesc, "sort");
                // Indices 0 and 1 are the two fixed leading categories, whose order
                // SwitchCategoryAsync sets itself, so the chosen sort only reorders database
                // categories.
                if (SelectedCategoryIndex != 0 && SelectedCategoryIndex != 1)
                {
                    if (IsDesignMode) return;

                    ReleaseAllPreviews();

                    IsLoading = true;

                    var dataBase = await WallpaperHelper.GetDataBaseAsync();
                    if (dataBase != null)
                    {
                        // Database categories sit two places after the fixed entries: a selected
                        // index of 4 reads category 2.
                        var typeData = dataBase.WallpaperInfos.Where(x => x.Type == wallpaperType && x.Category == SelectedCategoryIndex - 2);
                        typeData = SortByType(typeData, SelectWallpaperSortTypeModel.SortType).ToList();

                        var sortData = typeData.ToList();
                        SetWallpaperSearchResult(sortData, false);
                        StorageWallPapers = sortData;
                        WallPapers.Clear();
                        foreach (var item in sortData)
                        {
                            WallPapers.Add(item);
                        }
                    }

                    // The loading flag clears before previews are fetched; the preview pass starts
                    // a new cancellation source and runs from item 0.
                    IsLoading = false;
                    await LoadNewPagePreviewsAsync(0);
                }
            }
        }

        public async Task SwitchTypeAsync(WallpaperType type)
        {
            // Every path after this await leaves through the finally block, so the semaphore is
            // released even on the early returns.
            await switchTypeSemaphore.WaitAsync();

            try
            {

                // Skips a reload of the type already shown, but only after the first load and
                // outside the custom view, so leaving the custom view always reloads.
                if (IsDesignMode || (hasInitializedWallpaperType && !IsCustomWallpaperView && wallpaperType == type)) return;
                IsCustomWallpaperView = false;

                string name = type == WallpaperType.Dynamic ? "动态" : "静态";
                GeneralHelper.ReportButtonClickEvent("桌面壁纸", name);
                // Sent before the rebuild, so it carries the category index of the previous type;
                // the sort model may be null here.
                SDTrackHelper.ReportWallpaperSwitch(type, SelectedCategoryIndex.ToString(), SelectWallpaperSortTypeModel?.SortDesc, "type");

                WallpaperType = type;
                IsLoading = true;

                var dataBase = await WallpaperHelper.GetDataBaseAsync();
                // Without a database the type is already switched, but the categories and index
                // from before stay in place.
                if (dataBase == null)
                {
                    IsLoading = false;
                    return;
                }

                Categories = null;
                // The setter ignores -1, so clearing the selection here keeps the remembered index
                // of either type.
                SelectedCategoryIndex = -1;
                // Two fixed leading entries; database categories follow at index 2 onward,
                // matching the Category == index - 2 filter used when a category loads.
                List<string> list = new List<string>() { "最热", "最新" };

                switch (type)
                {
                    case WallpaperType.Static:
                        list.AddRange(dataBase.StaticCategories);
                        break;
                    case WallpaperType.Dynamic:
                        list.AddRange(dataBase.DynamicCategories);
                        break;
                }

                var translate = new List<string>();
                // A failed lookup logs and keeps the raw text, so the translated list keeps the
                // same length and order as the source list and the indices stay aligned.
                foreach (string item in list)
                {
                    try
                    {
                        translate.Add(LanguageHelper.GetResourceValue(StaticTextLoader.GetKey(item)));
                    }
                    catch (Exception ex)
                    {
                        NetpowerDev.Logger.Debug(ex.Message, "Debug");
                        translate.Add(item);
                    }
                }
                Categories = translate;

                int targetCategoryIndex = 0;
                // A remembered index is used only if it is inside the new list: a stored 7 with a
                // five-entry list falls back to the online config.
                bool hasRememberedCategory = selectedCategoryIndexByType.TryGetValue(type, out targetCategoryIndex)
                    && targetCategoryIndex >= 0
                    && targetCategoryIndex < translate.Count;

                if (!hasRememberedCategory)
                {
                    targetCategoryIndex = 0;
                    // Reads the online category choice without a cancellation token. A null config
                    // or a null index leaves index 0 silently, while an out-of-range index is
                    // logged before index 0 is used.
                    var onlineConfig = await WallpaperHelper.GetOnlineConfigAsync(CancellationToken.None);
                    var onlineCategoryIndex = onlineConfig?.GetCategoryIndex(type);
                    if (onlineCategoryIndex.HasValue && onlineCategoryIndex.Value >= 0 && onlineCategoryIndex.Value < translate.Count)
                    {
                        targetCategoryIndex = onlineCategoryIndex.Value;
                    }
                    else if (onlineCategoryIndex.HasValue)
                    {
                        NetpowerDev.Logger.Debug($"壁纸线上分类配置无效，类型：{type}，索引：{onlineCategoryIndex.Value}，回退到最热分类。", "WallpaperConfig");
                    }
                }

                // Set before the index below, so the setter also records the value; the explicit
                // dictionary write stores it whatever the setter does.
                hasInitializedWallpaperType = true;
                selectedCategoryIndexByType[type] = targetCategoryIndex;
                SelectedCategoryIndex = targetCategoryIndex;
            }
            finally
            {
                // Releases the single slot so the next queued type switch can run.
                switchTypeSemaphore.Release();
            }
        }

        /// <summary>
        /// Not guarded by the type-switch semaphore. It rebuilds the lists for the current type
        /// from a database read, ordered by the platform's hotness field.
        /// </summary>
        public async Task SwitchCategoryAsync(int index)
        {
            if (IsDesignMode) return;

            ReleaseAllPreviews();

            CurrentBannerWallpaper = null;
            IEnumerable<WallpaperInfo> TemporaryBanner = null;
            IsLoading = true;
            IsCustomWallpaperView = false;

            var dataBase = await WallpaperHelper.GetDataBaseAsync();
            if (dataBase != null)
            {
                // A deferred query; each branch below narrows or reorders it, and it is only run
                // by the ToList calls.
                var infos = HotSortByPlatform(dataBase.WallpaperInfos).Where(x => x.Type == wallpaperType);
                if (index == 0)
                {
                    // On the dynamic type, the five hottest items become the banner; each is
                    // flagged and its preview is awaited in turn before they are skipped from the
                    // main list.
                    if (WallpaperType == WallpaperType.Dynamic)
                    {
                        TemporaryBanner = infos.Take(5).ToList();
                        SetWallpaperSearchResult(TemporaryBanner, false);
                        CurrentBannerWallpaper = TemporaryBanner.FirstOrDefault();
                        foreach (WallpaperInfo info in TemporaryBanner)
                        {
                            info.IsBanner = true;
                            await info.DownloadPreviewAsync();
                        }

                        infos = infos.Skip(5);
                    }
                    // The next three items feed the right-hand column for both types. Example:
                    // with 30 dynamic items, 5 go to the banner, 3 to the side and 22 remain for
                    // the grid.
                    RightSideWallpaper = infos.Take(3).ToList();
                    SetWallpaperSearchResult(RightSideWallpaper, false);
                    await LoadRightSidePreviewsAsync();

                    infos = infos.Skip(3);
                }
                else if (index == 1)
                    infos = infos.OrderByDescending(x => x.CreateTime);
                else if (index >= 2)
                {
                    // A negative index matches none of these branches and leaves every item of the
                    // type in hotness order.
                    infos = infos.Where(x => x.Category == index - 2);
                    infos = SortByType(infos, SelectWallpaperSortTypeModel.SortType);
                }

                // Materialized once so StorageWallPapers and WallPapers hold the same instances,
                // which the GUID checks and preview releases rely on.
                var normalWallpapers = infos.ToList();
                SetWallpaperSearchResult(normalWallpapers, false);
                StorageWallPapers = normalWallpapers;

                WallPapers.Clear();
                // Only the first 20 are shown; AddPreviewsAsync appends more from
                // StorageWallPapers later.
                foreach (WallpaperInfo item in StorageWallPapers.Take(20))
                {
                    WallPapers.Add(item);
                }
            }

            // Awaited before the loading flag clears, so the indicator stays up until the first
            // page of previews is done or cancelled.
            await LoadNewPagePreviewsAsync(0);
            BannerWallpapers = TemporaryBanner;
            // Not awaited; banner previews load in the background, and their errors are caught and
            // logged inside.
            LoadBannerPreviewsAsync(TemporaryBanner);
            IsLoading = false;
        }

        private async Task LoadBannerPreviewsAsync(IEnumerable<WallpaperInfo> infos)
        {
            if (infos == null) return;

            try
            {
                // Downloads run one after another on a copy of the list; the first failure stops
                // the rest and is only logged.
                foreach (WallpaperInfo info in infos.ToList())
                {
                    await info.DownloadBannerPreviewAsync();
                }
            }
            catch (Exception ex)
            {
                NetpowerDev.Logger.Debug(ex.Message, "Debug");
            }
        }

        public static IEnumerable<WallpaperInfo> SortByType(IEnumerable<WallpaperInfo> models, WallpaperSortType sortType)
        {
            // Null or empty input is returned as is.
            if (models == null || models.Count() == 0) return models;
            try
            {
                switch (sortType)
                {
                    case WallpaperSortType.Comprehensive:
                        var recentFlags = models.Select(x => x.CreateTime >= DateTime.Now.AddDays(-7));
                        var flagCount = recentFlags.Count();
                        if (flagCount > 0)
                        {
                            // Comprehensive order: the six hottest first, then the rest created in
                            // the last 7 days, then everything else, each group in hotness order.
                            // Example: hottest A–F, and of G–J only H and J are recent, gives A–F,
                            // H, J, G, I.
                            models = HotSortByPlatform(models);
                            var firstSixItems = models.Take(6).ToList();
                            var last7Days = DateTime.Now.AddDays(-7);
                            // Except also drops repeated items, so a duplicate in the input
                            // appears once in the result.
                            var recentItems = models.Except(firstSixItems).Where(x => x.CreateTime >= last7Days).ToList();
                            var remainingItems = models.Except(firstSixItems).Except(recentItems).ToList();

                            var result = firstSixItems.Concat(recentItems).Concat(remainingItems).ToList();
                            return result;
                        }

                        return HotSortByPlatform(models);

                    case WallpaperSortType.Hot:
                        return HotSortByPlatform(models);
                    case WallpaperSortType.CreatTime:
                        return models.OrderByDescending(v => v.CreateTime);
                    default:
                        // Any other sort value orders by the plain Hot field, regardless of
                        // platform.
                        return models.OrderByDescending(v => v.Hot);
                }
            }
            catch (Exception)
            {
                return models;
            }
        }

        /// <summary>
        /// Picks the hotness field used by the configured data platform and returns a deferred
        /// ordering; an unlisted platform falls back to Hot.
        /// </summary>
        public static IEnumerable<WallpaperInfo> HotSortByPlatform(IEnumerable<WallpaperInfo> models)
        {
            switch (App.Config.DataServicesPlatform)
            {
                case Netpower.Models.App.PublishPlatform.WallPaperQL:
                case Netpower.Models.App.PublishPlatform.WallPaperQL_UNSTABLE:
                    return models.OrderByDescending(v => v.Hot_WQL);
                case Netpower.Models.App.PublishPlatform.QHSE:
                    return models.OrderByDescending(v => v.Hot_QHSEM);
                default:
                    return models.OrderByDescending(v => v.Hot);
            }
        }

        /// <summary>
        /// Runs as async void. The keyword must not be null, because string.Contains throws on
        /// null; the name match is ordinal and case-sensitive.
        /// </summary>
        public async void ShowSearchResultsAsync(string keyword)
        {
            SearchKeyword = keyword;
            IsVideoCarouselShow = false;
            IsSearchView = true;

            ReleaseAllPreviews();
            CurrentBannerWallpaper = null;
            IsLoading = true;


            var dataBase = await WallpaperHelper.GetDataBaseAsync();

            WallPapers.Clear();
            // Searches only the current type and orders by the plain Hot field. A missing database
            // gives an empty list, so the empty-state flag is set.
            List<WallpaperInfo> result = dataBase?.WallpaperInfos
                .Where(x => x.Type == wallpaperType && x.Name != null && (x.Name.Contains(keyword) || x.WallpaperTags != null && x.WallpaperTags.Length > 0 && x.WallpaperTags.Contains(keyword)))
                .OrderByDescending(x => x.Hot).ToList() ?? new List<WallpaperInfo>();
            SetWallpaperSearchResult(result, true);
            StorageWallPapers = new ObservableCollection<WallpaperInfo>(result);
            IsSearchEmpty = StorageWallPapers == null || !StorageWallPapers.Any();
            var endIndex = 0;

            // WallPapers was just cleared, so the GUID check only skips repeats within the result.
            // The loop stops after 20 additions or once every result is shown.
            foreach (var item in StorageWallPapers)
            {
                if (!WallPapers.Any(v => v.GUID == item.GUID))
                {
                    WallPapers.Add(item);
                    endIndex ++;
                }

                if (endIndex >= 20 || WallPapers.Count == StorageWallPapers.Count())
                {
                    break;
                }
            }
            IsLoading = false;
            await LoadNewPagePreviewsAsync(0);
        }

        private async void CancelSearch()
        {
            GeneralHelper.ReportButtonClickEvent("桌面壁纸", "返回");
            SearchKeyword = string.Empty;
            IsVideoCarouselShow = true;
            IsSearchView = false;
            IsSearchEmpty = false;
            // Reloads the category kept in the backing field, which was left in place when the
            // search started.
            await SwitchCategoryAsync(selectedCategoryIndex);
        }

        /// <summary>
        /// Touches only the visible items and also clears their banner flag, so a later category
        /// load can choose new banner items.
        /// </summary>
        private void ReleaseAllPreviews()
        {
            if (WallPapers != null)
            {
                foreach (var item in WallPapers)
                {
                    item.IsBanner = false;
                    item.ReleasePreview();
                }
            }
        }

        /// <summary>
        /// Stops the running page preview loop, then frees previews in every list. The banner and
        /// side lists are dropped, but the item lists themselves stay in place for a later refresh.
        /// </summary>
        public void ReleaseCachedPreviews()
        {
            ctsLoadNewItems?.Cancel();
            ReleasePreviews(WallPapers);
            ReleasePreviews(StorageWallPapers);
            ReleasePreviews(BannerWallpapers);
            ReleasePreviews(RightSideWallpaper);
            CurrentBannerWallpaper?.ReleasePreview();

            CurrentBannerWallpaper = null;
            BannerWallpapers = null;
            RightSideWallpaper = null;
        }

        /// <summary>
        /// Reloads the current view after cached previews were dropped, using category 0 when no
        /// category is selected.
        /// </summary>
        public async Task RefreshAfterCacheClearAsync()
        {
            if (IsDesignMode) return;

            var index = SelectedCategoryIndex >= 0 ? SelectedCategoryIndex : 0;
            // Without categories no type has loaded yet. Setting the custom-view flag first
            // defeats the same-type shortcut in SwitchTypeAsync, which clears the flag again.
            // Windows 10 or later starts on the dynamic type.
            if (Categories == null || !Categories.Any())
            {
                IsCustomWallpaperView = true;
                await SwitchTypeAsync(App.Config.OsType == OsType.Win10OrLater ? WallpaperType.Dynamic : WallpaperType.Static);
                return;
            }

            await SwitchCategoryAsync(index);
        }

        private static void ReleasePreviews(IEnumerable<WallpaperInfo> infos)
        {
            if (infos == null) return;

            // Works on a copy of the list and skips null items.
            foreach (var item in infos.ToList())
            {
                item?.ReleasePreview();
            }
        }

        /// <summary>
        /// The flag is set on the shared instances, so it carries over to every list that holds
        /// them.
        /// </summary>
        private static void SetWallpaperSearchResult(IEnumerable<WallpaperInfo> infos, bool isSearchResult)
        {
            if (infos == null) return;

            foreach (var item in infos)
            {
                if (item != null) item.IsSearchResult = isSearchResult;
            }
        }

        /// <summary>
        /// Cancels and replaces the shared source so only the newest page load keeps going. An
        /// older loop stops at its next token check; a download already running is allowed to
        /// finish.
        /// </summary>
        public async Task LoadNewPagePreviewsAsync(int startIndex)
        {
            ctsLoadNewItems.Cancel();

            ctsLoadNewItems.Dispose();
            ctsLoadNewItems = new CancellationTokenSource();
            await LoadNewPagePreviewsAsync(StorageWallPapers, startIndex, ctsLoadNewItems.Token);
        }

        /// <summary>
        /// RightSideWallpaper must be assigned first, since Count throws on null; previews load in
        /// order.
        /// </summary>
        public async Task LoadRightSidePreviewsAsync()
        {
            for (int index = 0; index <= RightSideWallpaper.Count() - 1; index++)
            {
                await RightSideWallpaper.ElementAt(index).DownloadPreviewAsync();
            }
        }

        private async Task LoadNewPagePreviewsAsync(IEnumerable<WallpaperInfo> infos, int startIndex, CancellationToken token)
        {
            if (infos == null) return;

            int count = infos.Count();
            // The end is inclusive, so up to 21 items load: start 0 with 50 items loads 0–20, 5
            // items load 0–4, and an empty list loads none.
            int endIndex = Math.Min(startIndex + 20, count - 1);
            for (int index = startIndex; index <= endIndex; index++)
            {
                if (token.IsCancellationRequested)
                {
                    break;
                }

                await infos.ElementAt(index).DownloadPreviewAsync();
            }
        }
        /// <summary>
        /// Each call walks StorageWallPapers from the start, skips items already shown by GUID and
        /// appends the next new ones. Example: with 50 stored items, a call adds up to 20.
        /// </summary>
        public async Task AddPreviewsAsync()
        {
            if (IsCustomWallpaperView || StorageWallPapers == null) return;

            int count = StorageWallPapers.Count();
            var endIndex = Math.Min(20, count - 1);
            var index = 0;
            foreach (var item in StorageWallPapers)
            {
                if (!WallPapers.Any(v => v.GUID == item.GUID))
                {
                    WallPapers.Add(item);
                    index ++;
                }

                if (index >= endIndex || WallPapers.Count == StorageWallPapers.Count())
                {
                    break;
                }
            }

            // Then fetches a preview for every visible item that has none, in order and without a
            // cancellation token.
            foreach (var item in WallPapers)
            {
                if (item.Preview == null)
                {
                    await item.DownloadPreviewAsync();
                }
            }
        }

        /// <summary>
        /// Created at construction, so LoadNewPagePreviewsAsync can always cancel it without a null
        /// check.
        /// </summary>
        private CancellationTokenSource ctsLoadNewItems = new CancellationTokenSource();

        private async void ShowCustomWallpaper()
        {
            AppManager.Current.Analysis.SendEvent(new CustomEventData()
            {
                EventName = "CustomWallpaper",
                Params = new CustomEventParams()
                {
                    ["Location"] = "ChooseCustomWallpaper"
                }
            });
            SDTrackHelper.ReportWallpaperUse(new WallpaperInfo() { Type = WallpaperType.Dynamic, IsCustomWallpaper = true, IsAddCustomWallpaper = true }, "custom入口", SDTrackHelper.CreateEventId());
            ReleaseAllPreviews();
            // The setter ignores -1, so entering the custom view keeps the remembered category of
            // the current type.
            SelectedCategoryIndex = -1;
            await ShowCustomWallpapersAsync();
        }

        private async Task ShowCustomWallpapersAsync()
        {
            IsCustomWallpaperView = true;
            IsLoading = true;
            CurrentBannerWallpaper = null;
            BannerWallpapers = null;
            RightSideWallpaper = null;

            // The config list is created on first use, and StorageWallPapers then points at that
            // same collection, so later imports into the config show up there as well.
            if (App.Config.CustomWallpapers == null) App.Config.CustomWallpapers = new ObservableCollection<WallpaperInfo>();
            StorageWallPapers = App.Config.CustomWallpapers;
            SetWallpaperSearchResult(StorageWallPapers, false);
            WallPapers.Clear();
            // Placeholder tile for adding a wallpaper. It has a fixed GUID, is not stored in the
            // config, and DeleteCustomWallpaper refuses it.
            WallPapers.Add(new WallpaperInfo()
            {
                Name = LanguageHelper.GetResourceValue("L_Ui_AddWallpaper"),
                GUID = "custom-add-wallpaper",
                IsAddCustomWallpaper = true,
                IsSearchResult = false,
                Type = WallpaperType.Dynamic
            });

            // Every custom wallpaper is shown at once with no 20-item page; AddPreviewsAsync does
            // nothing in this view.
            foreach (WallpaperInfo item in App.Config.CustomWallpapers)
            {
                WallPapers.Add(item);
            }

            foreach (WallpaperInfo item in App.Config.CustomWallpapers)
            {
                await item.DownloadPreviewAsync();
            }

            IsLoading = false;
        }

        private async void ImportCustomWallpaper()
        {
            AppManager.Current.Analysis.SendEvent(new CustomEventData()
            {
                EventName = "CustomWallpaper",
                Params = new CustomEventParams()
                {
                    ["Location"] = "ImportCustomWallpaper"
                }
            });
            SDTrackHelper.ReportWallpaperUse(new WallpaperInfo() { Type = WallpaperType.Dynamic, IsCustomWallpaper = true, IsAddCustomWallpaper = true }, "custom_import", SDTrackHelper.CreateEventId());

            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = LanguageHelper.GetResourceValue("L_Ui_AddWallpaper"),
                Filter = $"{LanguageHelper.GetResourceValue("L_Ui_ImagesOrVideos")}|*.jpg;*.jpeg;*.png;*.bmp;*.mp4;*.mov;*.mkv;*.avi;*.webm;*.wmv|" +
                         $"{LanguageHelper.GetResourceValue("Picture")}|*.jpg;*.jpeg;*.png;*.bmp|" +
                         $"{LanguageHelper.GetResourceValue("Video")}|*.mp4;*.mov;*.mkv;*.avi;*.webm;*.wmv",
                CheckFileExists = true,
                Multiselect = false
            };

            // A cancelled dialog ends here with no config save.
            if (dialog.ShowDialog() != true) return;

            string filePath = dialog.FileName;
            bool isImage = WallpaperInfo.IsImageFile(filePath);
            bool isVideo = WallpaperInfo.IsVideoFile(filePath);

            // The file name is re-checked after the dialog, and any other type is dropped
            // silently.
            if (!isImage && !isVideo) return;

            // Videos become dynamic wallpapers and anything else static. Category -1 is never
            // matched by the Category == index - 2 filter, since category loading uses indices
            // from 2 upward.
            var info = new WallpaperInfo()
            {
                Name = Path.GetFileNameWithoutExtension(filePath),
                Type = isVideo ? WallpaperType.Dynamic : WallpaperType.Static,
                GUID = "custom-" + Guid.NewGuid().ToString("N"),
                Category = -1,
                Extension = Path.GetExtension(filePath),
                LocalFilePath = filePath,
                IsCustomWallpaper = true,
                IsSearchResult = false,
                CreateTime = DateTime.Now
            };

            if (App.Config.CustomWallpapers == null) App.Config.CustomWallpapers = new ObservableCollection<WallpaperInfo>();
            App.Config.CustomWallpapers.Add(info);

            // When the custom view is open, the item goes straight after the existing tiles and
            // its preview loads; otherwise it appears on the next visit.
            if (IsCustomWallpaperView)
            {
                WallPapers.Add(info);
                StorageWallPapers = App.Config.CustomWallpapers;
                await info.DownloadPreviewAsync();
            }

            Program.CurrentApp.publicSaveConfig();
        }

        private void DeleteCustomWallpaper(WallpaperInfo wallpaper)
        {
            // Ignores null, non-custom items and the add placeholder.
            if (wallpaper == null || !wallpaper.IsCustomWallpaper || wallpaper.IsAddCustomWallpaper) return;

            App.Config.CustomWallpapers?.Remove(wallpaper);
            WallPapers.Remove(wallpaper);
            wallpaper.ReleasePreview();

            // If the deleted item is the wallpaper in use (GUIDs compared case-insensitively), the
            // config wallpaper is reset to an empty entry and the backup GUID is cleared.
            if (string.Equals(App.Config.Wallpaper?.GUID, wallpaper.GUID, StringComparison.OrdinalIgnoreCase))
            {
                App.Config.Wallpaper = new WallpaperInfo();
                ConfigBackup.Instance.GUID = null;
            }

            Program.CurrentApp.publicSaveConfig();
        }
    }
}
