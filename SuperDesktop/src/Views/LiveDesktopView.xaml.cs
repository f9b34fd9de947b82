/*
 * Hosts the live wallpaper: a window placed in the desktop wallpaper layer and hidden from
 * Alt-Tab, showing the configured wallpaper either as a looping video or as a still image.
 * ShowWallpaper picks which element to use and starts playback. While video shows, a 1.5-second
 * timer polls for maximized windows and ExplorerHelper reports full-screen changes, and both feed
 * AutoPauseOrPlay. Play and Pause also write App.Config.ManualPauseDynamicWallpaper. The automatic
 * paths check that flag first, so a pause made by the user is not undone by them.
 */
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace SuperDesktop.Views
{
    /// <summary>
    /// Interaction logic for LiveDesktopView.xaml
    /// </summary>
    public sealed partial class LiveDesktopView : Window
    {
        /// <summary>
        /// Mirrors the last Play or Pause call made here, not the media element's own state.
        /// </summary>
        public bool Isplaying { get; private set; }

        /// <summary>
        /// Last maximized-window result seen. The timer acts only when a new poll differs from it,
        /// so repeated polls with the same answer do not re-trigger play or pause.
        /// </summary>
        private bool existsMaximized = false;
        /// <summary>
        /// Last full-screen state reported by ExplorerHelper. It is only updated while full-screen
        /// pausing applies and the video is visible.
        /// </summary>
        private bool existsFull = false;

        private readonly DispatcherTimer timer;

        public LiveDesktopView()
        {
            InitializeComponent();
            Title = App.Config.ProductName + " - " + LanguageHelper.GetResourceValue("TabWallpaperHeader");
            WindowHelper.SetAltTabVisible(this, false);
            WindowHelper.EmbedToDesktopWallpaperLayer(this);

            timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1500) };
            timer.Tick += (sender, e) =>
            {
                // A hidden video element means a still image replaced it, so the timer stops
                // itself.
                if (!mediaElement.IsVisible)
                    timer.Stop();
                else
                {
                    // Skipped while the user has paused manually, so polling never resumes a user
                    // pause.
                    if (!App.Config.ManualPauseDynamicWallpaper && App.Config.AutoPauseWhenMaximized)
                    {
                        var exists = WindowHelper.IsAnyWindowMaximized();
                        if (exists != existsMaximized)
                        {
                            existsMaximized = exists;
                            AutoPauseOrPlay();
                        }
                    }
                }
            };

            // Each toggle re-evaluates both conditions, so the video stays paused after leaving
            // full screen if a maximized window was last seen.
            ExplorerHelper.WindowFullScreenToggled += (object sender, bool isFull) =>
            {
                if (!App.Config.ManualPauseDynamicWallpaper && App.Config.AutoPauseWhenFullScreen && mediaElement.IsVisible)
                {
                    existsFull = isFull;
                    AutoPauseOrPlay();
                }
            };

            // Rewinds and plays again on end, giving an endless loop. Play also clears the
            // manual-pause flag.
            mediaElement.MediaEnded += (object sender, RoutedEventArgs e) =>
            {
                mediaElement.Position = TimeSpan.Zero;
                Play();
            };
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Closing is always cancelled, so the window stays available for later ShowWallpaper
            // calls.
            e.Cancel = true;
        }

        public void ShowWallpaper()
        {
            var localPath = App.Config.Wallpaper?.LocalPath;
            // File.Exists returns false for a null path, so a missing wallpaper setting or file
            // leaves the current display unchanged.
            if (File.Exists(localPath))
            {
                Uri source = new Uri(localPath);
                if (App.Config.Wallpaper.Type == WallpaperType.Dynamic)
                {
                    mediaElement.BeginInit();
                    mediaElement.Source = source;
                    mediaElement.EndInit();
                    mediaElement.Visibility = Visibility.Visible;

                    image.Source = null;
                    image.Visibility = Visibility.Collapsed;

                    // Takes a fresh reading so the timer's change detection starts from the
                    // current state. Full-screen state is not consulted here.
                    existsMaximized = WindowHelper.IsAnyWindowMaximized();
                    if (App.Config.AutoPauseWhenMaximized && existsMaximized)
                        Pause(false);
                    else
                        Play();
                    timer.Start();
                }
                else
                {
                    image.BeginInit();
                    image.Source = new BitmapImage(source);
                    image.EndInit();
                    image.Visibility = Visibility.Visible;

                    // With the video cleared and collapsed, the timer and the full-screen handler
                    // ignore later events.
                    mediaElement.Source = null;
                    mediaElement.Visibility = Visibility.Collapsed;

                    timer.Stop();
                }
                // Show is only called when the window is not already visible.
                if (!IsVisible)
                {
                    Show();
                }
            }
        }

        private void AutoPauseOrPlay()
        {
            // Either active condition pauses, and the video plays only when both are clear.
            // Pause(false) marks the pause as automatic, so a later change can resume it.
            if ((App.Config.AutoPauseWhenMaximized && existsMaximized) ||
                (App.Config.AutoPauseWhenFullScreen && existsFull))
                Pause(false);
            else
                Play();
        }

        public void Play()
        {
            // Playing always clears the manual flag, so automatic pausing takes effect again.
            App.Config.ManualPauseDynamicWallpaper = false;
            mediaElement.Play();
            Isplaying = true;
        }

        public void Pause(bool manual)
        {
            // Passing true is what stops the timer and the full-screen handler from changing
            // playback.
            App.Config.ManualPauseDynamicWallpaper = manual;
            mediaElement.Pause();
            Isplaying = false;
        }
    }
}
