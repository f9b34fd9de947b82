/*
 * Shows wallpapers in a scrolling grid with category tabs, a search box and a five-entry banner
 * carousel. The first time the view becomes visible it asks the view model for dynamic or static
 * wallpapers, depending on the OS type. Later shows only reload after the wallpaper cache has been
 * cleared. A category change or a cache clear scrolls the grid back to the top and loads a page,
 * and scrolling past 90% loads the next page behind a reentrancy flag. While category 0 is
 * selected, a timer loop advances the banner until its token source is cancelled. Left clicks on a
 * tile apply the wallpaper through ArrangeWallpaperHelper, behind a debounce flag.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SuperDesktop.Models;
using SuperDesktop.Helpers;
using SuperDesktop.ViewModels;
using SuperDesktop.CustomControl;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using System.Collections.Generic;
using System.Globalization;
using Netpower.Models.App;

namespace SuperDesktop.Views;

/// <summary>
/// WallpaperView.xaml 的交互逻辑
/// </summary>
public sealed partial class WallpaperView : UserControl
{
    public static readonly DependencyProperty ScrollableHeightProperty =
        DependencyProperty.Register(nameof(ScrollableHeight), typeof(double), typeof(WallpaperView));

    /// <summary>
    /// True while the pointer is over the banner. The Left and Right keys switch banners only while
    /// it is set, and mouse leave clears it.
    /// </summary>
    public static readonly DependencyProperty IsBannerMouseOverProperty =
        DependencyProperty.Register(nameof(IsBannerMouseOver), typeof(bool), typeof(WallpaperView));

    /// <summary>
    /// Set before the awaited apply and cleared in a finally block, so a second mouse-up during an
    /// apply is ignored and a failure cannot leave clicks blocked.
    /// </summary>
    private bool isButtonDebounced = false;//防抖
    /// <summary>
    /// Set by a cache clear. It is consumed right away if the view is visible, otherwise on the
    /// next show.
    /// </summary>
    private bool refreshAfterCacheClear;
    /// <summary>
    /// Keeps page loads from overlapping when scroll events arrive faster than a page loads.
    /// </summary>
    private bool isLoadingNextWallpaperPage;

    /// <summary>
    /// Owned by the banner loop. Each StartScanner call replaces it, and category changes, cache
    /// clears and showing the view on category 0 cancel it.
    /// </summary>
    private CancellationTokenSource _cancellationToken;

    public WallpaperView()
    {
        InitializeComponent();
        // Captured by the handler below, so only the first time the view becomes visible triggers
        // the initial load.
        bool shown = false;
        IsVisibleChanged += async (sender, e) =>
        {
            if (IsVisible)
            {
                if (!shown)
                {
                    shown = true;
                    // On Win10OrLater the view starts on dynamic wallpapers, on any other OS on
                    // static ones.
                    await ViewModel.SwitchTypeAsync(App.Config.OsType == OsType.Win10OrLater ? WallpaperType.Dynamic : WallpaperType.Static);
                    UpdateLayout();
                    // The initial load already reflects the current cache, so any earlier clear
                    // request is dropped.
                    refreshAfterCacheClear = false;
                }
                else if (refreshAfterCacheClear)
                {
                    await RefreshAfterWallpaperCacheClearedAsync();
                }

                if (categoryList.SelectedIndex == 0)
                {
                    _cancellationToken?.Cancel(true);
                }
            }
        };

        Loaded += WallpaperView_Loaded;
    }

    private void WallpaperView_Loaded(object sender, RoutedEventArgs e)
    {
        // Only the CommunityEdition build swaps the back-to-top image by language. For culture
        // "fr-FR" the path ends in "BackTop_fr.svg", and if that resource is missing the English
        // image is used. zh-CN keeps the source set in the XAML.
        if (App.Config.DataServicesPlatform == PublishPlatform.CommunityEdition)
        {
            string resourcePath = "pack://application:,,,/SuperDesktop;component/Resources/Svgs/BackTop_" + CultureInfo.CurrentCulture.Name.ToLower().Split('-')[0] + ".svg";

            // 如果资源存在，则加载它；否则加载默认的英文资源
            if (CultureInfo.CurrentCulture.Name != "zh-CN")
            {
                if (CheckResourceExists(resourcePath))
                {
                    BackTo.Source = new Uri(resourcePath);
                }
                else
                {
                    BackTo.Source = new Uri("pack://application:,,,/SuperDesktop;component/Resources/Svgs/BackTop_en.svg");
                }
            }
        }
    }

    /// <summary>
    /// Opening the pack resource stream is the existence test. An IOException counts as missing,
    /// and other exceptions propagate.
    /// </summary>
    public bool CheckResourceExists(string resourcePath)
    {
        try
        {
            var resourceInfo = Application.GetResourceStream(new Uri(resourcePath));
            return resourceInfo != null && resourceInfo.Stream != null;
        }
        catch (IOException)
        {
            return false;
        }
    }

    /// <summary>
    /// Runs as async void until cancelled, advancing the banner while the view is visible and
    /// wallpapers are loaded. The default index of -1 makes the first SwitchBanner(1) land on entry
    /// 0. Cancellation ends the loop through the exception caught below.
    /// </summary>
    private async void StartScanner(int index = -1)
    {
        try
        {
            _cancellationToken = new CancellationTokenSource();
            bannerIndex = index;
            while (!_cancellationToken.IsCancellationRequested)
            {
                if (IsVisible && ViewModel.WallPapers != null)
                {
                    _cancellationToken.Token.ThrowIfCancellationRequested();
                    if (_cancellationToken.Token.IsCancellationRequested)
                    {
                        break;
                    }
                    SwitchBanner(1);
                }
                // The wait is 5 s when the dynamic button is checked and 3 s otherwise. Passing
                // the token lets a cancel end the wait at once.
                await Task.Delay(dynamicButton.IsChecked.Value ? 5000 : 3000, _cancellationToken.Token);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception)
        {
        }
    }
    private WallpaperViewModel ViewModel => (WallpaperViewModel) DataContext;

    /// <summary>
    /// Stops the carousel loop and releases carousel images and cached previews before the reload.
    /// The reload runs now, without being awaited, if the view is visible, and otherwise when it is
    /// next shown.
    /// </summary>
    public void ResetAfterWallpaperCacheCleared()
    {
        _cancellationToken?.Cancel(true);
        ReleaseCarouselImageSources();
        ViewModel.ReleaseCachedPreviews();

        refreshAfterCacheClear = true;
        if (IsVisible)
        {
            _ = RefreshAfterWallpaperCacheClearedAsync();
        }
    }

    private async Task RefreshAfterWallpaperCacheClearedAsync()
    {
        // The flag is cleared before awaiting, so a visibility change during the refresh does not
        // start a second one.
        refreshAfterCacheClear = false;
        await ViewModel.RefreshAfterCacheClearAsync();
        await ResetWallpaperListAfterSourceChangedAsync();
    }

    /// <summary>
    /// Scrolls to the top and hides the back-to-top button, then forces a layout pass before the
    /// first page of the new source is requested.
    /// </summary>
    private async Task ResetWallpaperListAfterSourceChangedAsync()
    {
        var viewer = lvWallpaperGrid.FindVisualChild<ScrollViewer>();
        viewer?.ScrollToTop();
        backTopButton.Visibility = Visibility.Hidden;
        UpdateLayout();
        await LoadNextWallpaperPageAsync();
    }

    private async Task LoadNextWallpaperPageAsync()
    {
        // A call made during a load returns at once. The finally block clears the flag even if
        // AddPreviewsAsync throws.
        if (isLoadingNextWallpaperPage) return;
        try
        {
            isLoadingNextWallpaperPage = true;
            await ViewModel.AddPreviewsAsync();
        }
        finally
        {
            isLoadingNextWallpaperPage = false;
        }
    }

    private void ReleaseCarouselImageSources()
    {
        // The same carousel can appear in both the visual and the logical tree. The set releases
        // each one once.
        var carousels = new HashSet<WallpaperCarousel>();
        foreach (var carousel in FindVisualChildren<WallpaperCarousel>(this))
        {
            carousels.Add(carousel);
        }
        foreach (var carousel in FindLogicalChildren<WallpaperCarousel>(this))
        {
            carousels.Add(carousel);
        }

        foreach (var carousel in carousels)
        {
            carousel.ReleaseImageSources();
        }
    }

    /// <summary>
    /// Recursive depth-first walk in which a match is yielded before its own descendants. A null
    /// parent yields nothing.
    /// </summary>
    private static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
    {
        if (parent == null) yield break;

        int count = VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < count; i++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(parent, i);
            if (child is T typedChild) yield return typedChild;
            foreach (T descendant in FindVisualChildren<T>(child)) yield return descendant;
        }
    }

    private static IEnumerable<T> FindLogicalChildren<T>(DependencyObject parent) where T : DependencyObject
    {
        if (parent == null) yield break;

        // Logical children can be plain objects, so the walk only recurses into DependencyObjects.
        foreach (object child in LogicalTreeHelper.GetChildren(parent))
        {
            if (child is T typedChild) yield return typedChild;
            if (child is DependencyObject dependencyChild)
            {
                foreach (T descendant in FindLogicalChildren<T>(dependencyChild)) yield return descendant;
            }
        }
    }

    public double ScrollableHeight
    {
        get => (double)GetValue(ScrollableHeightProperty);
        set => SetValue(ScrollableHeightProperty, value);
    }

    public bool IsBannerMouseOver
    {
        get => (bool)GetValue(IsBannerMouseOverProperty);
        set => SetValue(IsBannerMouseOverProperty, value);
    }

    /// <summary>
    /// Wraps within 0–4 to index the five banner entries.
    /// </summary>
    private int bannerIndex = 0;
    private void SwitchBanner(int delta)
    {
        if (!IsVisible || ViewModel.BannerWallpapers == null)
            return;

        // Operation carries the direction of the step, +1 or -1, to the view model.
        ViewModel.Operation = delta;
        bannerIndex += delta;
        // Stepping forward from 4 gives 5, which wraps to 0, and stepping back from 0 gives -1,
        // which wraps to 4.
        if (bannerIndex == 5)
            bannerIndex = 0;
        else if (bannerIndex == -1)
            bannerIndex = 4;

        // When the back-to-top button shows, the grid is scrolled down, so the banner is cleared
        // instead of advanced.
        if (backTopButton.IsVisible)
            ViewModel.CurrentBannerWallpaper = null;
        else
        {
            int index = bannerIndex;
            WallpaperInfo wallpaper = ViewModel.BannerWallpapers.ElementAt(index);
            // Both downloads start without being awaited, and the wallpaper is published right
            // away.
            wallpaper.DownloadPreviewAsync();
            wallpaper.DownloadAsync(async: true);

            if (bannerIndex == index)
            {
                ViewModel.CurrentBannerWallpaper = wallpaper;
                return;
            }
        }
    }

    private static DependencyProperty GetMarginProperty()
    {
        return MarginProperty;
    }

    private void BackTop(object sender, RoutedEventArgs e)
    {
        lvWallpaperGrid.FindVisualChild<ScrollViewer>().ScrollToTop();
        GeneralHelper.ReportButtonClickEvent("桌面壁纸", "回到顶部");
    }

    /// <summary>
    /// An index of -1 means no selection and is ignored. Selecting category 0 replaces any running
    /// banner loop with a new one.
    /// </summary>
    private async void CategoryList_SelectedChanged(object sender, SelectionChangedEventArgs e)
    {
        if (categoryList.SelectedIndex < 0)
            return;
        GeneralHelper.ReportButtonClickEvent("桌面壁纸", (string)categoryList.SelectedItem);

        await ViewModel.SwitchCategoryAsync(categoryList.SelectedIndex);
        await ResetWallpaperListAfterSourceChangedAsync();

        if (categoryList.SelectedIndex == 0)
        {
            _cancellationToken?.Cancel(true);
            StartScanner(-1);
        }
    }

    private async void WallpaperList_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
    {
        // Extent or viewport changes come from layout, not from the user scrolling, so only real
        // scrolls clear the preview cache.
        if (e.ExtentHeightChange != 0 || e.ViewportHeightChange != 0)
            return;
        WallpaperPreviewImageHelper.Clear();
        // Collecting, waiting for finalizers, then collecting again also reclaims objects that are
        // freed by finalizers.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
    }

    /// <summary>
    /// Left and Right step the banner only while the pointer is over it. Tab moves to the next
    /// category and Shift+Tab to the previous one.
    /// </summary>
    private void WallpaperList_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        double delta = 0;
        switch (e.Key)
        {
            case Key.Up:
                delta = -1;
                break;
            case Key.Down:
                delta = 1;
                break;
            case Key.PageUp:
                delta = -3;
                break;
            case Key.PageDown:
                delta = 3;
                break;
            case Key.Left:
                if (IsBannerMouseOver)
                    SwitchBanner(-1);
                break;
            case Key.Right:
                if (IsBannerMouseOver)
                    SwitchBanner(1);
                break;
            case Key.Tab:
                // The index is clamped to the tab range. With 6 tabs, Tab on index 5 stays at 5
                // and Shift+Tab on index 0 stays at 0.
                int cur = categoryList.SelectedIndex;
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    cur = Math.Max(0, cur - 1);
                else
                    cur = Math.Min(cur + 1, categoryList.Items.Count - 1);
                categoryList.SelectedIndex = cur;
                break;
            case Key.End:
                break;
            case Key.Home:
                break;
            default:
                break;
        }

        if (delta != 0)
        {
        }
    }

    private void WallpaperList_MouseLeave(object sender, MouseEventArgs e)
    {
        IsBannerMouseOver = false;
    }

    private void WallpaperList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
    }

    private void WallpaperList_PreviewMouseMove(object sender, MouseEventArgs e)
    {
    }

    /// <summary>
    /// Applies the clicked wallpaper; the add tile opens the import dialog. A non-VIP user gets
    /// the wallpaper as a preview with the preview countdown, a VIP keeps it.
    /// </summary>
    private async void WallpaperList_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
        if (isButtonDebounced)
            return;
        // Only left clicks whose source is bound to a real, non-placeholder WallpaperInfo go on to
        // the apply logic.
        if (e.ChangedButton != MouseButton.Left || (e.OriginalSource as FrameworkElement)?.DataContext is not WallpaperInfo wallpaper || wallpaper.IsPlaceholder)
            return;
        isButtonDebounced = true;
        try
        {
            if (wallpaper.IsAddCustomWallpaper)
            {
                ViewModel.ImportCustomWallpaperCommand.Execute(null);
                return;
            }
            bool isVip = App.IsCurrentUserVip();
            // If the app intercepts a non-VIP user here, nothing is applied.
            if (!isVip && Program.CurrentApp.TryInterceptPreviewModeVipDirectly())
                return;
            // The preview countdown starts only when the apply succeeded and the user is not VIP.
            if (await ArrangeWallpaperHelper.ApplyUserWallpaperAsync(wallpaper, isVip, false, ArrangeWallpaperHelper.BeginWallpaperOperation()) && !isVip)
                Program.CurrentApp.StartPreviewModeCountDown();
        }
        finally
        {
            isButtonDebounced = false;
        }
    }

    private void SearchBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Enter with non-blank text starts a search without awaiting it. Marking the key handled
        // stops further processing of the key.
        if (e.Key == Key.Enter && !string.IsNullOrWhiteSpace(searchBox.Text))
        {
            GeneralHelper.ReportButtonClickEvent("桌面壁纸", "搜索");
            ViewModel.ShowSearchResultsAsync(searchBox.Text);
            e.Handled = true;
        }
    }

    private void SearchBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        var isEmpty = string.IsNullOrWhiteSpace(searchBox.Text);
        // The hint text shows only while the box is empty or whitespace.
        searchTip.Visibility = isEmpty ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Returns true when any part of the item's container overlaps the list's visible area. An item
    /// with no generated container counts as not visible. A container whose top left maps to (0,
    /// 900) in a list 800 high starts below the view, so the result is false.
    /// </summary>
    private bool IsItemVisible(ListBox listView, object item)
    {
        if (listView.ItemContainerGenerator.ContainerFromItem(item) is not FrameworkElement container)
            return false;

        var topLeft = container.TransformToAncestor(listView).Transform(new Point(0d, 0d));

        var itemRect = new Rect(topLeft, container.RenderSize);
        var viewRect = new Rect(0d, 0d, listView.ActualWidth, listView.ActualHeight);
        return viewRect.IntersectsWith(itemRect);
    }

    /// <summary>
    /// Shows the back-to-top button past 400 px of scroll and loads the next page near the bottom.
    /// </summary>
    private async void lvWallpaperGrid_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
    {
        if (e.ExtentHeightChange != 0 || e.ViewportHeightChange != 0)
            return;
        // The fraction of the content scrolled through, or 0 when the content height is 0. An
        // offset of 900, a viewport of 600 and an extent of 1600 give 0.9375.
        double percent = (!(e.ExtentHeight == 0)) ? ((e.VerticalOffset + e.ViewportHeight) / e.ExtentHeight) : 0.0;

        if (e.VerticalOffset > 400 || e.ViewportHeight > int.MaxValue)
        {
            backTopButton.Visibility = Visibility.Visible;
        }
        else
        {
            backTopButton.Visibility = Visibility.Collapsed;
        }
        if (percent > 0.9)
        {
            // A page loads only while scrolling down, so scrolling up inside the last 10% does not
            // trigger one.
            if (e.VerticalChange > 0.0)
            {
                await LoadNextWallpaperPageAsync();
            }
        }
    }
}
