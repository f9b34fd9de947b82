/*
 * Shows wallpaper videos through two libVLC-backed VlcVideoSourceProvider instances, whose
 * VideoSource outputs are bound to Image parts of the template. One provider shows the current
 * item; the other feeds both the left and right "new" images. The template parts are looked up in
 * OnApplyTemplate, then the players are created and bound once the control has loaded, and
 * Unloaded disposes them. A change to File or PreviewFile goes to SwitchWallpaper. Without a grid
 * part it just plays the new file. With one, it plays old and new together, slides the grid left
 * or right depending on the two items' positions in WallPapers, and collapses the control when the
 * slide ends.
 */
using Microsoft.Extensions.Configuration;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Vlc.DotNet.Wpf;
using Vlc.DotNet.Core.Interops.Signatures;

namespace SuperDesktop.CustomControl
{
    public class VideoCarousel : UserControl
    {
        /// <summary>
        /// Treated as an ordered list: it is enumerated again for each index lookup (ToArray,
        /// ToList, Count), so its order must stay stable.
        /// </summary>
        public static readonly DependencyProperty WallPapersProperty = DependencyProperty.Register(
            "WallPapers", typeof(IEnumerable<WallpaperInfo>), typeof(VideoCarousel), new PropertyMetadata(default(IEnumerable<WallpaperInfo>)));

        /// <summary>
        /// Reacts only to non-null strings. If this fires before the players exist, SwitchWallpaper
        /// ends in its catch block, and InitializeElement replays File afterwards.
        /// </summary>
        public static readonly DependencyProperty FileProperty =
            DependencyProperty.Register("File", typeof(string), typeof(VideoCarousel), new PropertyMetadata(
                null, (o, args) =>
                {
                    if (o is VideoCarousel element
                        && args.NewValue is string value)
                        element.SwitchWallpaper(value);
                })
            );

        /// <summary>
        /// Needs both the old and the new value as strings, so the first assignment after null does
        /// not switch. The values are compared with each item's Preview.ToString().
        /// </summary>
        public static readonly DependencyProperty PreviewFileProperty =
            DependencyProperty.Register("PreviewFile", typeof(string), typeof(VideoCarousel), new PropertyMetadata(
                null, (o, args) =>
                {
                    if (o is VideoCarousel element
                        && args.NewValue is string value
                        && args.OldValue is string oldValue)
                        element.SwitchWallpaper(value, oldValue);
                })
            );

        public static readonly DependencyProperty IntervalProperty =
            DependencyProperty.Register("Interval", typeof(TimeSpan), typeof(VideoCarousel),
                new PropertyMetadata(TimeSpan.FromSeconds(2d)));

        /// <summary>
        /// Index into WallPapers that LoadPaper plays and that the tick handler advances and wraps
        /// to 0.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(VideoCarousel), new PropertyMetadata(0));

        public IEnumerable<WallpaperInfo> WallPapers
        {
            get => (IEnumerable<WallpaperInfo>)GetValue(WallPapersProperty);
            set => SetValue(WallPapersProperty, value);
        }

        public string File
        {
            get => (string)GetValue(FileProperty);
            set => SetValue(FileProperty, value);
        }

        public string PreviewFile
        {
            get => (string)GetValue(PreviewFileProperty);
            set => SetValue(PreviewFileProperty, value);
        }

        public TimeSpan Interval
        {
            get => (TimeSpan)GetValue(IntervalProperty);
            set => SetValue(IntervalProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>
        /// _videoSourceProvider feeds PART_VideoImage (the outgoing item); _newVideoSourceProvider
        /// feeds both new-image parts.
        /// </summary>
        private VlcVideoSourceProvider? _videoSourceProvider;

        private VlcVideoSourceProvider? _newVideoSourceProvider;

        private bool _isMediaElementInit = false;

        /// <summary>
        /// Each part is null when the template lacks it. A null _videoGrid makes SwitchWallpaper
        /// play without animation.
        /// </summary>
        private Image? _videoImage;
        private Image? _newVideoImageLeft;
        private Image? _newVideoImageRight;
        private Grid? _videoGrid;

        private DispatcherTimer _dispatcherTimer;

        /// <summary>
        /// Both storyboards are rebuilt by InitAnimation on each animated switch.
        /// </summary>
        Storyboard? nextAnimation;

        Storyboard? preAnimation;

        private const string ElementVideoView = "PART_VideoImage";
        private const string NewElementVideoViewLeft = "PART_NewVideoImage";
        private const string NewElementVideoViewRight = "PART_NewVideoImageRight";
        private const string ElementVideoGrid = "PART_VideoGrid";

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _videoImage = GetTemplateChild(ElementVideoView) as Image;
            _newVideoImageLeft = GetTemplateChild(NewElementVideoViewLeft) as Image;
            _newVideoImageRight = GetTemplateChild(NewElementVideoViewRight) as Image;
            _videoGrid = GetTemplateChild(ElementVideoGrid) as Grid;
        }

        public VideoCarousel()
        {
            CacheMode = new BitmapCache();
            Loaded += OnLoaded;

            // Stops the timer and disposes both providers, releasing their players.
            Unloaded += (sender, args) =>
            {
                _dispatcherTimer?.Stop();
                _dispatcherTimer = null;

                _videoSourceProvider?.Dispose();
                _newVideoSourceProvider?.Dispose();
            };
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            InitializeElement();
        }

        /// <summary>
        /// Skipped while the pointer is over the control. LoadPaper reads SelectedIndex before its
        /// first await, so it plays the old index even though the call is not awaited. With 3
        /// items, index 2 plays, becomes 3, equals Count and wraps to 0.
        /// </summary>
        private void DispatcherTimerOnTick(object? sender, EventArgs e)
        {
            if (IsMouseOver)
                return;
            LoadPaper();
            SelectedIndex++;
            if (SelectedIndex == WallPapers.Count())
                SelectedIndex = 0;
        }

        private async void InitializeElement()
        {
            // Runs the setup on the application dispatcher, and the await resumes after that
            // operation has finished.
            await Application.Current.Dispatcher.BeginInvoke(() =>
            {
                if (_isMediaElementInit == false)
                {
                    // The native libVLC files are loaded from libvlc/win-x64 beside the entry
                    // assembly.
                    var libPath = new DirectoryInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "libvlc","win-x64"));
                    _videoSourceProvider = new VlcVideoSourceProvider(this.Dispatcher);
                    _newVideoSourceProvider = new VlcVideoSourceProvider(this.Dispatcher);
                    // Silent playback, the input repeated 10 times, no title overlay, and hardware
                    // decoding on or off from configuration.
                    var vlcOptions = new List<string>
                    {
                        "--no-audio",
                        "--input-repeat=10",
                        (App.Config?.EnableDynamicWallpaperHardwareAcceleration ?? false) ? "--avcodec-hw=any" : "--avcodec-hw=none",
                        "--no-video-title-show"
                    };
                    // When auto sleep is enabled, VLC is told not to block the screensaver while
                    // playing.
                    if (App.Config?.EnableDynamicWallpaperAutoSleep ?? false)
                        vlcOptions.Add("--no-disable-screensaver");

                    _videoSourceProvider.CreatePlayer(libPath, vlcOptions.ToArray());
                    _videoSourceProvider.MediaPlayer.Rate = 1f;
                    _newVideoSourceProvider.CreatePlayer(libPath, vlcOptions.ToArray());
                    _newVideoSourceProvider.MediaPlayer.Rate = 1f;

                    if (_videoImage != null)
                    {
                        // Frames appear in the Image through this binding as the provider updates
                        // VideoSource.
                        _videoImage.SetBinding(Image.SourceProperty, new Binding("VideoSource")
                        {
                            Source = _videoSourceProvider
                        });
                    }

                    if (_newVideoImageLeft != null)
                    {
                        _newVideoImageLeft.SetBinding(Image.SourceProperty, new Binding("VideoSource")
                        {
                            Source = _newVideoSourceProvider
                        });
                    }

                    if (_newVideoImageRight != null)
                    {
                        _newVideoImageRight.SetBinding(Image.SourceProperty, new Binding("VideoSource")
                        {
                            Source = _newVideoSourceProvider
                        });
                    }

                    // Plays a File value that was set before the players were created.
                    if (File != null)
                        SwitchWallpaper(File);
                }
            });
        }

        public async Task LoadPaper()
        {
            try
            {
                // A null WallPapers, an out-of-range index or a null path throws, and the catch
                // below discards the error, so nothing plays.
                var path = WallPapers?.ToArray()[SelectedIndex]?.LocalPath;
                _videoSourceProvider.MediaPlayer.Play(new Uri(path));

                // Polls every 100 ms until playback starts, or until the player reports an error
                // or the end of the media.
                while (IsStarting(_videoSourceProvider))
                {
                    await Task.Delay(100);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// True while the provider's player exists and has neither started playing nor reported an
        /// error or the end of the media.
        /// </summary>
        private static bool IsStarting(VlcVideoSourceProvider provider)
        {
            var player = provider.MediaPlayer;
            return player != null && !player.IsPlaying() && player.State != MediaStates.Error && player.State != MediaStates.Ended;
        }

        /// <summary>
        /// Both slides start from a left margin of -843: next moves a further 843 to -1686 and pre
        /// moves back to 0. Each lasts 0.3 s with an ease-in circle curve.
        /// </summary>
        private void InitAnimation()
        {
            nextAnimation = new Storyboard();
            var thicknessAnimation = new ThicknessAnimation()
            {
                From = new Thickness(-843, 0, 843, 0),
                To = new Thickness(-1686, 0, 1686, 0),
                EasingFunction = new CircleEase() { EasingMode = EasingMode.EaseIn },
                Duration = TimeSpan.FromSeconds(0.3),
            };
            Storyboard.SetTarget(thicknessAnimation, _videoGrid);
            Storyboard.SetTargetProperty(thicknessAnimation, new PropertyPath("(Grid.Margin)"));
            nextAnimation.Completed += NextAnimation_Completed;
            nextAnimation.Children.Add(thicknessAnimation);

            preAnimation = new Storyboard();
            var preThicknessAnimation = new ThicknessAnimation()
            {
                From = new Thickness(-843, 0, 843, 0),
                To = new Thickness(0, 0, 0, 0),
                EasingFunction = new CircleEase() { EasingMode = EasingMode.EaseIn },
                Duration = TimeSpan.FromSeconds(0.3),
            };
            Storyboard.SetTarget(preThicknessAnimation, _videoGrid);
            Storyboard.SetTargetProperty(preThicknessAnimation, new PropertyPath("(Grid.Margin)"));
            preAnimation.Completed += PreAnimation_Completed;
            preAnimation.Children.Add(preThicknessAnimation);
        }

        /// <summary>
        /// After either slide, the control collapses and leaves the newly shown content behind it.
        /// </summary>
        private void PreAnimation_Completed(object? sender, EventArgs e)
        {
            Visibility = System.Windows.Visibility.Collapsed;
        }

        private void NextAnimation_Completed(object? sender, EventArgs e)
        {
            Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// async void, and every exception, including those from null players, is swallowed.
        /// </summary>
        public async void SwitchWallpaper(string newPath, string path = null)
        {
            try
            {
                if (_videoGrid == null)
                {
                    // Without a grid part, only the new provider plays newPath, with no slide.
                    if (_newVideoSourceProvider.MediaPlayer != null)
                    {
                        _newVideoSourceProvider.MediaPlayer.SetMedia(new Uri(newPath));
                        _newVideoSourceProvider.MediaPlayer.Play();
                        while (IsStarting(_newVideoSourceProvider))
                        {
                            await Task.Delay(100);
                        }
                    }
                    return;
                }

                // An animated switch needs the previous path; without one, nothing happens.
                if (string.IsNullOrEmpty(path))
                    return;
                InitAnimation();
                Visibility = System.Windows.Visibility.Visible;
                if (_newVideoSourceProvider.MediaPlayer != null && _videoSourceProvider.MediaPlayer != null)
                {
                    _newVideoSourceProvider.MediaPlayer.SetMedia(new Uri(newPath));
                    _newVideoSourceProvider.MediaPlayer.Play();
                    _videoSourceProvider.MediaPlayer.SetMedia(new Uri(path));
                    _videoSourceProvider.MediaPlayer.Play();
                    // An item not found gives null, whose IndexOf is -1, so it counts as coming
                    // before every real item.
                    var newWallPaper = WallPapers.FirstOrDefault(w => w.Preview.ToString() == newPath);
                    var currentWallPaper = WallPapers.FirstOrDefault((w => w.Preview.ToString() == path));

                    // With 5 items: current 2 and new 1 runs pre; current 4 and new 0 wraps and
                    // runs next; current 1 and new 3 runs next; current 0 and new 4 wraps and runs
                    // pre; equal indices run next.
                    if (WallPapers.ToList().IndexOf(currentWallPaper) > WallPapers.ToList().IndexOf(newWallPaper))
                    {
                        // The last index and 0 are treated as the wrap points between the last and
                        // first item.
                        if (WallPapers.ToList().IndexOf(currentWallPaper) == WallPapers.Count() - 1 && WallPapers.ToList().IndexOf(newWallPaper) == 0)
                        {
                            nextAnimation.Begin();
                        }
                        else
                        {
                            preAnimation.Begin();
                        }
                    }
                    else
                    {
                        if (WallPapers.ToList().IndexOf(currentWallPaper) == 0 && WallPapers.ToList().IndexOf(newWallPaper) == WallPapers.Count() - 1)
                        {
                            preAnimation.Begin();
                        }
                        else
                        {
                            nextAnimation.Begin();
                        }
                    }
                    // Waits until both players report playing, or until one that has not started
                    // reports an error or the end of the media.
                    while (IsStarting(_newVideoSourceProvider) || IsStarting(_videoSourceProvider))
                    {
                        await Task.Delay(100);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
