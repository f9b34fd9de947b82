/*
 * Plays a looping, silent video through LibVLC as a desktop wallpaper, with one window per screen
 * name. GetHost creates a window, caches it in the static _hosts map, shows it, and passes its
 * native handle to the per-screen desktop helper's SendToBackground. Window_Loaded and
 * ChangedMediaFile both call CreatelibVLC, which builds the LibVLC instance and player only once
 * and attaches the player to the vv view. ChangedMediaFile parses a file and starts playback from
 * the parse callback, with a scale fitted to CurrentScreen. ReleaseWallpaper tears down the player
 * and LibVLC, and a later CreatelibVLC can rebuild them.
 */
using CamoryUI.Helpers;
using LibVLCSharp.Shared;
using Microsoft.VisualBasic.Logging;
using Netpower.Common;
using SuperDesktop.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using Window = System.Windows.Window;

namespace SuperDesktop.LibVlcRelated;
/// <summary>
/// LiveWallpaperRenderWindow.xaml 的交互逻辑
/// </summary>
public partial class LiveWallpaperRenderWindow : Window
{
    public LiveWallpaperRenderWindow(string screenName)
    {
        InitializeComponent();
    }
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // If CreatelibVLC could not build a player, the event wiring below throws and the
            // catch ends the handler quietly; ChangedMediaFile tries creation again later.
            CreatelibVLC();
            vv.MediaPlayer = _mediaPlayer;
            // Removing before adding keeps each handler attached once if Loaded runs again for the
            // same player.
            _mediaPlayer.PositionChanged -= _mediaPlayer_PositionChanged;
            _mediaPlayer.PositionChanged += _mediaPlayer_PositionChanged;

            _mediaPlayer.Playing -= _mediaPlayer_Playing;
            _mediaPlayer.Playing += _mediaPlayer_Playing;
        }
        catch (Exception)
        {
        }
    }
    private readonly string _screenName;
    private IntPtr lastWallpaperHandle;
    /// <summary>
    /// Maps each screen name to its render window; GetHost fills it, and later calls reuse the
    /// stored window.
    /// </summary>
    public static readonly Dictionary<string, LiveWallpaperRenderWindow> _hosts = new Dictionary<string, LiveWallpaperRenderWindow>();
    public LibVLC _libVLC;
    public LibVLCSharp.Shared.MediaPlayer _mediaPlayer;
    /// <summary>
    /// Native handle fetched once by GetHandle and then reused; it stays null if reading failed, so
    /// a later call tries again.
    /// </summary>
    private IntPtr? _cacheHandle;
    private Media _currentMedia;
    private void _mediaPlayer_Playing(object sender, EventArgs e)
    {
    }

    private void _mediaPlayer_PositionChanged(object sender, MediaPlayerPositionChangedEventArgs e)
    {
       
    }

    public Screen CurrentScreen { get; set; }
    public IntPtr GetHandle()
    {
        if (!_cacheHandle.HasValue)
        {
            // Reading the handle goes through InvokeIfRequired, so it runs on the first open
            // WinForms form's thread when there is one.
            WallpaperApi.InvokeIfRequired(() =>
            {
                try
                {
                    _cacheHandle = new WindowInteropHelper(this).Handle;
                }
                catch (Exception ex)
                {
                    NetpowerDev.Logger.Debug($"Live wallpaper media parse failed: {ex.Message}", module: "DynamicWallpaper");
                }
            });
        }
        // IntPtr.Zero means the handle could not be read.
        return _cacheHandle.HasValue ? _cacheHandle.Value : IntPtr.Zero;
    }
    public static LiveWallpaperRenderWindow GetHost(string screen, bool autoCreate = true, int screenIndex = 0)
    {
        // With autoCreate false, an unknown screen yields null instead of a new window.
        if (!_hosts.ContainsKey(screen))
        {
            if (autoCreate)
            {
                var window = _hosts[screen] = new LiveWallpaperRenderWindow(screen);
                var desktopHelper = WallpaperDesktopHelper.GetInstance(screen);
                // Show must come before GetHandle so the native window exists; WindowInteropHelper
                // reports a zero handle before that, and the zero would be cached.
                window.Show();
                desktopHelper.SendToBackground(window.GetHandle());
            }
        }
        return _hosts.ContainsKey(screen) ? _hosts[screen] : null;
    }

    public void Stop()
    {
        _mediaPlayer.Stop();
    }

    public void Pause()
    {
        // The null-conditional call turns Pause into a no-op once ReleaseWallpaper has cleared the
        // player; failures are logged, not thrown.
        try
        {
            _mediaPlayer?.Pause();
        }
        catch (Exception ex)
        {
            NetpowerDev.Logger.Debug($"Live wallpaper pause failed: {ex.Message}", module: "DynamicWallpaper");
        }
    }

    public void Resume()
    {
        try
        {
            _mediaPlayer?.Play();
        }
        catch (Exception ex)
        {
            NetpowerDev.Logger.Debug($"Live wallpaper resume failed: {ex.Message}", module: "DynamicWallpaper");
        }
    }

    public void ReleaseWallpaper()
    {
        // Each step has its own try, so a failed stop or player dispose still lets LibVLC be
        // disposed. The player goes first because it was created from _libVLC. The finally blocks
        // null both fields so CreatelibVLC builds fresh instances.
        try
        {
            _mediaPlayer?.Stop();
        }
        catch (Exception ex)
        {
            NetpowerDev.Logger.Debug($"Live wallpaper stop failed: {ex.Message}", module: "DynamicWallpaper");
        }

        try
        {
            _mediaPlayer?.Dispose();
        }
        catch (Exception ex)
        {
            NetpowerDev.Logger.Debug($"Live wallpaper player dispose failed: {ex.Message}", module: "DynamicWallpaper");
        }
        finally
        {
            _mediaPlayer = null;
        }

        try
        {
            _libVLC?.Dispose();
        }
        catch (Exception ex)
        {
            NetpowerDev.Logger.Debug($"Live wallpaper LibVLC dispose failed: {ex.Message}", module: "DynamicWallpaper");
        }
        finally
        {
            _libVLC = null;
        }
    }

    public void CreatelibVLC()
    {
        try
        {
            // If the native LibVLC libraries cannot be initialized, the reason is logged and both
            // fields keep their old values, so callers check them for null.
            if (!LibVlcHelper.TryInitialize(out var vlcErrorMessage))
            {
                NetpowerDev.Logger.Debug($"Live wallpaper LibVLC init failed: {vlcErrorMessage}", module: "DynamicWallpaper");
                return;
            }

            // ??= keeps an existing instance. The options repeat the input up to 100000 times,
            // drop audio and hide the title overlay.
            _libVLC ??= LibVlcHelper.CreateWallpaperLibVlc(
                "--input-repeat=100000",
                "--no-audio",
                "--no-video-title-show");
            // A scale of 0 lets VLC fit the video to the view until ChangedMediaFile sets a
            // computed scale.
            _mediaPlayer ??= new LibVLCSharp.Shared.MediaPlayer(_libVLC)
            {
                Fullscreen = true,
                Scale = 0f
            };
        }
        catch (Exception ex)
        {
            NetpowerDev.Logger.Debug($"Live wallpaper LibVLC create failed: {ex.Message}", module: "DynamicWallpaper");
        }
    }

    public void ChangedMediaFile(string file)
    {
        CreatelibVLC();
        if (_libVLC == null || _mediaPlayer == null)
            return;
        // Reattaches when vv holds no player or a different one, as after ReleaseWallpaper
        // followed by re-creation.
        if (vv.MediaPlayer != _mediaPlayer)
            vv.MediaPlayer = _mediaPlayer;
        // file must be an absolute path or URI, because new Uri rejects relative strings with
        // UriFormatException.
        var media = new Media(_libVLC, new Uri(file));
        // The previous Media is disposed before it is replaced, so the window holds only one.
        _currentMedia?.Dispose();
        _currentMedia = media;
        // Playback is started only from this handler, once parsing reports Done; any other status
        // leaves the player untouched.
        media.ParsedChanged += (object? sender, MediaParsedChangedEventArgs args) =>
        {
            if (args.ParsedStatus == MediaParsedStatus.Done)
            {
                try
                {
                    var track = media.Tracks
                            .FirstOrDefault(track => track.TrackType == TrackType.Video);
                    // MediaTrack is a struct, so FirstOrDefault returns its default when there is
                    // no video track; the player then plays its existing media without switching
                    // to the new one.
                    if (track.Equals(default(MediaTrack)))
                    {
                        _mediaPlayer.Play();
                        return;
                    }
                    var width = track.Data.Video.Width;
                    var height = track.Data.Video.Height;
                    _mediaPlayer.Media = media;
                    // The scale is computed from the video size and CurrentScreen, and applied
                    // before Play.
                    var scale = ResolutionHelper.ScaleRatio(width, height, CurrentScreen, IntPtr.Zero);
                    _mediaPlayer.Scale = (float)scale;
                    _mediaPlayer.Play();
                }
                catch (Exception ex)
                {
                    NetpowerDev.Logger.Debug($"Live wallpaper media parse failed: {ex.Message}", module: "DynamicWallpaper");
                }
            }
        };
        // Parse runs without being awaited, so the result arrives only through the handler
        // attached above.
        media.Parse();
    }
}
