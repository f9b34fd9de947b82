/*
 * Shows a sliding carousel of wallpaper previews in a templated control. Assigning a non-empty
 * Wallpapers collection resets the index to 0 and marks the data ready. OnApplyTemplate fetches
 * the named parts and marks the template ready. Only when both flags are set does
 * TryLoadWallpaperToPlayer put the current preview into the foreground image. A DispatcherTimer
 * and the left and right buttons only move SelectedWallpaperIndex. The slide animation and image
 * swap run from the page list box's SelectionChanged event. The control also listens to the
 * selected WallpaperInfo's PropertyChanged, so a Preview that arrives later still replaces what is
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Netpower.Helpers;
using SuperDesktop.Interfaces;
using SuperDesktop.Models;
using SuperDesktop.Services;
using SuperDesktop.Views.Screens;

namespace SuperDesktop.CustomControl
{
    public class WallpaperCarousel : Control
    {
        #region 模板元素常量

        /// <summary>
        /// 底部 Dots 绑定的 ListBox 元素的名称
        /// </summary>
        private const string ElementListPage = "PART_ListPage";

        /// <summary>
        /// MediaElement 元素名称
        /// </summary>
        private const string ElementMediaElement = "PART_MediaElement";

        /// <summary>
        /// 左切换按钮
        /// </summary>
        private const string ElementLeftButton = "PART_LeftButton";

        /// <summary>
        /// 右切换按钮
        /// </summary>
        private const string ElementRightButton = "PART_RightButton";
        /// <summary>
        /// 前景图
        /// </summary>
        private const string ElementImgView = "PART_VideoImage";

        /// <summary>
        /// 背景图
        /// </summary>
        private const string ElementImgBackgroundView = "PART_BackgroundImage";

        /// <summary>
        /// Image网格
        /// </summary>
        private const string ElementImageGrid = "PART_ImageGrid";
        #endregion

        /// <summary>
        /// Template parts stay null until OnApplyTemplate runs.
        /// </summary>
        private Button _leftButton;
        private Button _rightButton;
        private ListBox _ListBoxPage;

        /// <summary>
        /// Foreground image holding the current preview; during a switch it slides in with the new
        /// picture.
        /// </summary>
        private Image _videoImage;

        /// <summary>
        /// Receives the previous preview during a switch so the outgoing picture can slide away
        /// behind the incoming one.
        /// </summary>
        private Image _backgroundImage;
        /// <summary>
        /// Null whenever auto-advance is not running; StartTimer creates a timer only when this is
        /// null.
        /// </summary>
        private DispatcherTimer _updateTimer;

        private Grid _imageGrid;
        private bool isTemplateApplyed;
        private bool isWallpaperInitialized;
        private volatile bool isWallpaperSwiping; // 标记当前是否正在进行壁纸切换
        private WallpaperInfo _selectedWallpaper; // 监听壁纸缓存变化

        /// <summary>
        /// Also requires that no switch is in progress, so a selection change that arrives while
        /// one is running is ignored rather than queued.
        /// </summary>
        private bool CanSwitchVideo => isTemplateApplyed && isWallpaperInitialized && !isWallpaperSwiping;

        private bool CanLoadWallpaperToPlayer => isTemplateApplyed && isWallpaperInitialized;

        #region 壁纸
        /// <summary>
        /// 壁纸
        /// </summary>
        public static readonly DependencyProperty WallpapersProperty =
            DependencyProperty.Register("Wallpapers",
                typeof(IEnumerable<WallpaperInfo>),
                typeof(WallpaperCarousel),
                new PropertyMetadata(null, OnWallpaperChanged));

        public IEnumerable<WallpaperInfo> Wallpapers
        {
            get { return (IEnumerable<WallpaperInfo>)GetValue(WallpapersProperty); }
            set { SetValue(WallpapersProperty, value); }
        }

        /// <summary>
        /// Reacts only to a non-null, non-empty collection; null or empty leaves the index and the
        /// initialized flag as they were. The index is set to 0 before the flag, so the load that
        /// follows reads the first wallpaper.
        /// </summary>
        private static void OnWallpaperChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                var list = (IEnumerable<WallpaperInfo>)e.NewValue;
                if (list.Any())
                {
                    var carousel = d as WallpaperCarousel;
                    carousel.SelectedWallpaperIndex = 0;
                    carousel.isWallpaperInitialized = true;
                    carousel.TryLoadWallpaperToPlayer();
                }
            }
        }
        #endregion

        #region 壁纸切换间隔时间
        /// <summary>
        /// The value is read only when a timer is created, so a later change takes effect the next
        /// time StartTimer builds a new timer.
        /// </summary>
        public static readonly DependencyProperty IntervalProperty =
            DependencyProperty.Register("Interval",
                typeof(TimeSpan),
                typeof(WallpaperCarousel),
                new PropertyMetadata(TimeSpan.FromSeconds(2)));
        public TimeSpan Interval
        {
            get => (TimeSpan)GetValue(IntervalProperty);
            set => SetValue(IntervalProperty, value);
        }
        #endregion

        #region 选中索引
        /// <summary>
        /// 选中的索引
        /// </summary>
        public static readonly DependencyProperty SelectedWallpaperIndexProperty =
            DependencyProperty.Register("SelectedWallpaperIndex",
                typeof(int),
                typeof(WallpaperCarousel),
                new PropertyMetadata(0));

        public int SelectedWallpaperIndex
        {
            get { return (int)GetValue(SelectedWallpaperIndexProperty); }
            set { SetValue(SelectedWallpaperIndexProperty, value); }
        }
        #endregion

        #region 轮播方向
        /// <summary>
        /// 轮播的方向
        /// </summary>
        public CarouselType CurrentCarouselType { get; set; }
        #endregion


        #region 切换同时切换下标
        public static readonly DependencyProperty TypeSubscriptProperty =
            DependencyProperty.Register("TypeSubscript",
                typeof(int),
                typeof(WallpaperCarousel),
                new PropertyMetadata(-1, TypeSubscriptChanged));
        public int TypeSubscript
        {
            get { return (int)GetValue(TypeSubscriptProperty); }
            set { SetValue(TypeSubscriptProperty, value); }
        }
        /// <summary>
        /// Any value other than -1 restarts a running timer so the full interval counts again from
        /// now. If no timer exists, for example before Loaded, nothing happens.
        /// </summary>
        private static void TypeSubscriptChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                var index = (int)e.NewValue;
                var carousel = d as WallpaperCarousel;

                if (index == -1)
                    return;

                if (carousel._updateTimer != null)
                {
                    carousel._updateTimer.Stop();
                    carousel._updateTimer = null;
                    carousel.StartTimer();
                }
            }
        }
        #endregion

        #region 私有字段
        private int _pageIndex = -1;
        #endregion
        public WallpaperCarousel()
        {
            Loaded += WallpaperCarousel_Loaded;
            Unloaded += WallpaperCarousel_Unloaded;
        }
        /// <summary>
        /// Stops auto-advance and drops the subscription to the selected wallpaper's
        /// PropertyChanged, so later Preview changes no longer touch this control.
        /// </summary>
        private void WallpaperCarousel_Unloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= WallpaperCarousel_Loaded;
            _updateTimer?.Stop();
            _updateTimer = null;
            SetSelectedWallpaper(null);
        }
        /// <summary>
        /// Both steps are safe to repeat: loading checks its readiness flags, and StartTimer
        /// returns at once if a timer already exists.
        /// </summary>
        private void WallpaperCarousel_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                TryLoadWallpaperToPlayer();
                //切换壁纸
                StartTimer();
            }
            catch (Exception)
            {
                TryLoadWallpaperToPlayer();
                StartTimer();
            }
        }
        ~WallpaperCarousel()
        {
        }
        #region 控件模板加载相关

        private void ButtonPrev_OnClick(object sender, RoutedEventArgs e) => MinusIndex();

        private void ButtonNext_OnClick(object sender, RoutedEventArgs e) => AddIndex();

        private void ListBoxPage_SelectionChanged(object sender, RoutedEventArgs e) => SwitchVideoToSelectedIndex();
        #endregion

        /// <summary>
        /// 应用模板时
        /// </summary>
        public override void OnApplyTemplate()
        {
            // PART_ListPage, PART_LeftButton and PART_RightButton are required, because handlers
            // are attached to them directly below. The image parts and the grid are used through
            // null checks or inside try blocks.
            base.OnApplyTemplate();
            //元素初始化
            _ListBoxPage = GetTemplateChild(ElementListPage) as ListBox;
            _leftButton = GetTemplateChild(ElementLeftButton) as Button;
            _rightButton = GetTemplateChild(ElementRightButton) as Button;
           
            _videoImage = GetTemplateChild(ElementImgView) as Image;
            _backgroundImage = GetTemplateChild(ElementImgBackgroundView) as Image;
            _imageGrid = GetTemplateChild(ElementImageGrid) as Grid;

            // Attaching a routed handler picks up SelectionChanged raised by the list box, which
            // is what triggers the animated switch.
            _ListBoxPage.AddHandler(Selector.SelectionChangedEvent, new RoutedEventHandler(ListBoxPage_SelectionChanged));
            _leftButton.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ButtonPrev_OnClick));
            _rightButton.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ButtonNext_OnClick));
 
            //模板应用完成后尝试加载壁纸到播放器
            isTemplateApplyed = true;
            // The flag is set first so this call can load if Wallpapers was already assigned
            // before the template arrived.
            TryLoadWallpaperToPlayer();
        }

        private void StartTimer()
        {
            if (_updateTimer != null) return;
            // Interval is captured here, once per timer instance.
            _updateTimer = new DispatcherTimer { Interval = Interval };
            _updateTimer.Tick += UpdateTimer_Tick;
            _updateTimer.Start();
        }

        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            // While the pointer is over the control, a tick is skipped rather than delayed, so
            // advancing resumes on the next tick after the mouse leaves.
            if (IsMouseOver) return;
            AddIndex();
        }

        /// <summary>
        /// 增加SelectedWallpaperIndex索引
        /// </summary>
        private void AddIndex()
        {
            if (Wallpapers == null || Wallpapers.Count() == 0) return;
            
            CurrentCarouselType = CarouselType.Next;

            // 新索引 = (当前索引 + 1 ) % 总数
            var newIndex = (SelectedWallpaperIndex + 1) % Wallpapers.Count();
            SetValue(SelectedWallpaperIndexProperty, newIndex);
        }

        /// <summary>
        /// 减小SelectedWallpaperIndex索引
        /// </summary>
        private void MinusIndex()
        {
            if (Wallpapers == null || Wallpapers.Count() == 0) return;
            
            CurrentCarouselType = CarouselType.Last;

            if (SelectedWallpaperIndex <= 0)
            {
                // 新索引 = 总数 - 1
                var newIndex = Wallpapers.Count() - 1;
                SetValue(SelectedWallpaperIndexProperty, newIndex);
            }
            else
            {
                // 新索引 = 当前索引 - 1
                var newIndex = SelectedWallpaperIndex - 1;
                SetValue(SelectedWallpaperIndexProperty, newIndex);
            }
           
        }

        /// <summary>
        /// Subscribes to the wallpaper at the current index even if it has no preview yet. The
        /// first wallpaper that has a preview is shown meanwhile, and the subscription lets the
        /// indexed wallpaper's own preview replace it once it arrives. ElementAtOrDefault gives
        /// null for an out-of-range index, which leads to clearing the images. Exceptions are
        /// swallowed.
        /// </summary>
        private void TryLoadWallpaperToPlayer()
        {
            if (CanLoadWallpaperToPlayer)
            {
                try
                {
                    // 加载当前壁纸到播放器
                    var wallpaper = Wallpapers.ElementAtOrDefault(SelectedWallpaperIndex);
                    SetSelectedWallpaper(wallpaper);

                    if (wallpaper?.Preview == null)
                        wallpaper = Wallpapers.FirstOrDefault(p => p.Preview != null);

                    if (wallpaper?.Preview != null && _videoImage != null)
                    {
                        _videoImage.Source = wallpaper.Preview;
                    }
                    else
                    {
                        ClearImageSources();
                    }

                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returning on the same reference keeps a handler from being attached twice. The previous
        /// wallpaper is always unsubscribed before the field changes.
        /// </summary>
        private void SetSelectedWallpaper(WallpaperInfo wallpaper)
        {
            if (ReferenceEquals(_selectedWallpaper, wallpaper)) return;

            if (_selectedWallpaper != null)
                _selectedWallpaper.PropertyChanged -= SelectedWallpaper_PropertyChanged;

            _selectedWallpaper = wallpaper;

            if (_selectedWallpaper != null)
                _selectedWallpaper.PropertyChanged += SelectedWallpaper_PropertyChanged;
        }

        /// <summary>
        /// Only Preview changes matter here, and they are ignored during a switch because the
        /// switch reads the preview itself. The update is posted to the control's Dispatcher so the
        /// Image is set on the UI thread whatever thread raised the event.
        /// </summary>
        private void SelectedWallpaper_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(WallpaperInfo.Preview) || isWallpaperSwiping)
                return;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Selection may have changed between posting and running, so a stale wallpaper's
                // update is dropped.
                if (!ReferenceEquals(sender, _selectedWallpaper) || _videoImage == null)
                    return;

                var preview = _selectedWallpaper?.Preview;
                if (preview != null)
                    _videoImage.Source = preview;
                else
                    ClearImageSources();
            }));
        }

        /// <summary>
        /// 释放大图片资源
        /// </summary>
        public void ReleaseImageSources()
        {
            SetSelectedWallpaper(null);
            isWallpaperInitialized = false;
            isWallpaperSwiping = false;
            ClearImageSources();
        }

        /// <summary>
        /// Transforms are reset too, so a half-finished slide offset does not remain on an emptied
        /// image.
        /// </summary>
        private void ClearImageSources()
        {
            if (_backgroundImage != null)
            {
                _backgroundImage.Source = null;
                _backgroundImage.RenderTransform = null;
            }
            if (_videoImage != null)
            {
                _videoImage.Source = null;
                _videoImage.RenderTransform = null;
            }
        }

        /// <summary>
        /// 切换选择项的视频
        /// </summary>
        public void SwitchVideoToSelectedIndex()
        {
            if (Wallpapers == null) return;
            
            // 检查是否可以执行壁纸切换
            if (CanSwitchVideo)
            {
                isWallpaperSwiping = true;
            }
            else
            {
                return;
            }

            try
            {
                var easing = new SineEase { EasingMode = EasingMode.EaseInOut };

                // Moving to the next wallpaper with a grid width of 800: the background goes from
                // 0 to -800, so the old picture leaves to the left, and the foreground goes from
                // 800 to 0, so the new picture enters from the right. For CarouselType.Last the
                // signs are swapped.
                var next = new DoubleAnimation(0, -_imageGrid.ActualWidth, TimeSpan.FromMilliseconds(500)) { EasingFunction = easing };
                var current = new DoubleAnimation(_imageGrid.ActualWidth, 0, TimeSpan.FromMilliseconds(500)) { EasingFunction = easing };

                if (CurrentCarouselType == CarouselType.Last)
                {
                    next = new DoubleAnimation(0, _imageGrid.ActualWidth, TimeSpan.FromMilliseconds(500)) { EasingFunction = easing };
                    current = new DoubleAnimation(-_imageGrid.ActualWidth, 0, TimeSpan.FromMilliseconds(500)) { EasingFunction = easing };
                }

                // Fresh transforms for every switch replace whatever transforms and animations the
                // previous switch left behind.
                var bgTransform = new TranslateTransform();
                var fgTransform = new TranslateTransform();

                _backgroundImage.RenderTransform = bgTransform;
                _videoImage.RenderTransform = fgTransform;

                bgTransform.BeginAnimation(TranslateTransform.XProperty, next);
                fgTransform.BeginAnimation(TranslateTransform.XProperty, current);

                var wallpaper = Wallpapers.ElementAtOrDefault(SelectedWallpaperIndex);
                SetSelectedWallpaper(wallpaper);

                var incomingPreview = wallpaper?.Preview;
                // With no preview, the slide still runs on the existing pictures and the sources
                // stay as they are. The new wallpaper is still subscribed, so its preview appears
                // through the PropertyChanged handler once it is set.
                if (incomingPreview == null)
                {
                    isWallpaperSwiping = false;
                    return;
                }
                // The outgoing picture moves to the background before the foreground takes the new
                // one, all in the same UI pass in which the animations started.
                _backgroundImage.Source = _videoImage.Source;
                _videoImage.Source = incomingPreview;
                isWallpaperSwiping = false;
            }
            catch (Exception)
            {
                isWallpaperSwiping = false;
            }
        }
    }
}
