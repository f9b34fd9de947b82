/*
 * Plays FilePath silently and on a loop in a LibVLCSharp VideoView, and scales the picture so that
 * it covers the primary screen. Loaded creates the LibVLC instance and the MediaPlayer, and
 * Unloaded stops and disposes both, so the element can set itself up again if it is loaded again.
 * A FilePath set before the player is ready is played by OnLoaded once setup ends. When playback
 * starts, the Playing handler moves to the dispatcher, reads the video size and sets Scale from
 * ScaleRatio.
 */
using System;
using System.IO;
using System.Windows;
using LibVLCSharp.Shared;
using SuperDesktop.Helpers;
using LibVLCMediaPlayer = LibVLCSharp.Shared.MediaPlayer;
using VideoView = LibVLCSharp.WPF.VideoView;

namespace SuperDesktop.CustomControl
{
    public class VlcPlayElement : VideoView
    {
        /// <summary>
        /// Null until OnLoaded succeeds, and reset to null by OnUnloaded.
        /// </summary>
        LibVLC? _libVlc;
        public string FilePath
        {
            get => (string)GetValue(FilePathProperty);
            set => SetValue(FilePathProperty, value);
        }

        /// <summary>
        /// Only an existing file triggers Play, and Play itself returns early until the player
        /// exists.
        /// </summary>
        public static readonly DependencyProperty FilePathProperty =
            DependencyProperty.Register("FilePath", typeof(string), typeof(VlcPlayElement), new PropertyMetadata(null,
                (o, args) =>
                {
                    if (o is VlcPlayElement element
                        && args.NewValue is string value
                        && File.Exists(value))
                        element.Play(value);
                }));

        public VlcPlayElement()
        {
            Unloaded += OnUnloaded;
            Loaded += OnLoaded;
        }

        private void OnLoaded(object? sender, RoutedEventArgs e)
        {
            // Skips setup when Loaded fires again while the player from an earlier load still
            // exists.
            if (_libVlc != null && MediaPlayer != null)
                return;

            // On failure the error is reported and no player is created, so later Play and Pause
            // calls do nothing.
            if (!LibVlcHelper.TryInitialize(out var error))
            {
                GeneralHelper.ReportException(new InvalidOperationException(error));
                return;
            }

            _libVlc = LibVlcHelper.CreateWallpaperLibVlc("--input-repeat=100000", "--no-audio");
            // Volume 0 and no audio keep it silent; Scale 0 is libVLC's fit-to-window, which
            // MediaPlayerOnPlaying later replaces.
            MediaPlayer = new LibVLCMediaPlayer(_libVlc)
            {
                Volume = 0,
                Scale = 0f,
                Mute = false
            };
            MediaPlayer.Playing += MediaPlayerOnPlaying;
            if (!string.IsNullOrEmpty(FilePath))
                Play(FilePath);
        }

        private void MediaPlayerOnPlaying(object? sender, EventArgs e)
        {
            try
            {
                // The size is read and Scale is set on the element's dispatcher. Errors inside are
                // logged, and errors from queueing are ignored.
                Dispatcher.BeginInvoke(() =>
                {
                    uint width = 0, height = 0;
                    try
                    {
                        // Reads the size of video track 0; if it is unavailable, width and height
                        // stay 0 and ScaleRatio returns 1.
                        MediaPlayer?.Size(0, ref width, ref height);
                        var ratio = ScaleRatio(width, height);
                        if (MediaPlayer != null)
                            MediaPlayer.Scale = (float)ratio;
                    }
                    catch (Exception ex)
                    {
                        Netpower.Common.NetpowerDev.Logger.Debug($"Preview VLC layout failed: {ex.Message}", "DynamicWallpaper");
                    }
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Worked example at 150% (dpi 144) with a 1280x720 DIP screen: 1920x1080 pixels. A
        /// 1920x800 video gives wRatio 1.0 and hRatio 1.35, so 1.35 is used and the width extends
        /// past the screen.
        /// </summary>
        public double ScaleRatio(double width, double height)
        {
            uint dpi = Windows.Win32.Api.GetDpiForSystem();
            //处理Dpi缩放到100%时计算的尺寸与实际尺寸的误差，使画面铺满屏幕
            int screenWidth = (int)(SystemParameters.PrimaryScreenWidth * dpi / 96d);
            int screenHeight = (int)(SystemParameters.PrimaryScreenHeight * dpi / 96d);

            if (width <= 0 || height <= 0)
                return 1d;

            //计算宽度和高度的缩放比例
            double wRatio = screenWidth / width;
            double hRatio = screenHeight / height;
            //选择较大的缩放比例使得铺满屏幕
            double finalRatio = Math.Max(wRatio, hRatio);
            return finalRatio;
        }

        /// <summary>
        /// Missing files, setup not done, a false return and exceptions all leave playback
        /// unchanged; the last two are only logged.
        /// </summary>
        public void Play(string path)
        {
            if (_libVlc == null || MediaPlayer == null || !File.Exists(path))
                return;

            try
            {
                using var media = new Media(_libVlc, new Uri(path));
                if (!MediaPlayer.Play(media))
                    Netpower.Common.NetpowerDev.Logger.Debug($"Preview VLC play returned false: {path}", "DynamicWallpaper");
            }
            catch (Exception ex)
            {
                Netpower.Common.NetpowerDev.Logger.Debug($"Preview VLC play failed: {ex.Message}", "DynamicWallpaper");
            }
        }

        public void Pause()
        {
            try
            {
                MediaPlayer?.Pause();
            }
            catch (Exception ex)
            {
                Netpower.Common.NetpowerDev.Logger.Debug($"Preview VLC pause failed: {ex.Message}", "DynamicWallpaper");
            }
        }

        /// <summary>
        /// The handler is detached first, then the player is stopped and disposed, and LibVLC is
        /// disposed last. Each step has its own try so one failure does not skip the rest.
        /// </summary>
        private void OnUnloaded(object? sender, RoutedEventArgs e)
        {
            if (MediaPlayer != null)
            {
                MediaPlayer.Playing -= MediaPlayerOnPlaying;
                try
                {
                    MediaPlayer.Stop();
                }
                catch (Exception ex)
                {
                    Netpower.Common.NetpowerDev.Logger.Debug($"Preview VLC stop failed: {ex.Message}", "DynamicWallpaper");
                }
                try
                {
                    MediaPlayer.Dispose();
                }
                catch (Exception ex)
                {
                    Netpower.Common.NetpowerDev.Logger.Debug($"Preview VLC dispose failed: {ex.Message}", "DynamicWallpaper");
                }
                // Clearing both references lets OnLoaded build a new player if the element is
                // loaded again.
                MediaPlayer = null;
            }
            try
            {
                _libVlc?.Dispose();
            }
            catch (Exception ex)
            {
                Netpower.Common.NetpowerDev.Logger.Debug($"Preview LibVLC dispose failed: {ex.Message}", "DynamicWallpaper");
            }
            _libVlc = null;
        }
    }
}
