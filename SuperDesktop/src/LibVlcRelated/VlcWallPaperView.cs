/*
 * One wallpaper window per screen, kept by App in _vlcWallPaperViews. RefreshScreen sizes it to
 * its screen and puts it on the desktop wallpaper layer; ShowWallpaper shows a static
 * App.Config.Wallpaper as a picture filling the screen and plays a dynamic one's file in a LibVLC
 * player, looping and silent. IsPlaying is the state of the last Play or Pause here, as
 * LiveDesktopView keeps it. Pause(manual) records whether the
 * user paused, PauseAutomatically leaves that flag alone so auto-pause can resume later.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LibVLCSharp.Shared;
using Netpower.Common;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using Forms = System.Windows.Forms;
using VideoView = LibVLCSharp.WPF.VideoView;

namespace SuperDesktop.LibVlcRelated;

public class VlcWallPaperView : Window
{
    private readonly VideoView videoView = new VideoView();
    private readonly System.Windows.Controls.Image image = new System.Windows.Controls.Image { Stretch = Stretch.UniformToFill };
    private LibVLC libVlc;
    private LibVLCSharp.Shared.MediaPlayer mediaPlayer;
    private string currentPath;
    private bool embedded;

    public VlcWallPaperView()
    {
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        ShowActivated = false;
        Background = Brushes.Black;
        Content = videoView;
    }

    public Forms.Screen Screen { get; set; }

    public bool IsPlaying { get; private set; }

    public bool IsShowingWallpaperPath(string path)
    {
        return !string.IsNullOrEmpty(path) && string.Equals(currentPath, path, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Moves the window onto screen and, with embed, onto the desktop wallpaper layer (done once
    /// per window). False when the window has no handle to attach.
    /// </summary>
    public bool RefreshScreen(Forms.Screen screen, bool embed)
    {
        Screen = screen;
        if (embed && !embedded)
        {
            WindowHelper.EmbedToDesktopWallpaperLayer(this);
            embedded = true;
        }

        var handle = new WindowInteropHelper(this).EnsureHandle();
        FitToScreen();
        return handle != IntPtr.Zero;
    }

    /// <summary>
    /// Fits the window to its screen's bounds, which are in pixels, in WPF units.
    /// </summary>
    public void FitToScreen()
    {
        if (Screen == null) return;
        var dpi = VisualTreeHelper.GetDpi(this);
        var bounds = Screen.Bounds;
        Left = bounds.Left / dpi.DpiScaleX;
        Top = bounds.Top / dpi.DpiScaleY;
        Width = bounds.Width / dpi.DpiScaleX;
        Height = bounds.Height / dpi.DpiScaleY;
    }

    /// <summary>
    /// Scales the video so it covers the whole screen; before the video size is known VLC fits it.
    /// </summary>
    public void RefreshVideoLayout()
    {
        if (mediaPlayer == null || Screen == null) return;
        uint width = 0, height = 0;
        if (!mediaPlayer.Size(0, ref width, ref height) || width == 0 || height == 0)
        {
            mediaPlayer.Scale = 0f;
            return;
        }
        mediaPlayer.Scale = (float)ResolutionHelper.ScaleRatio(width, height, Screen, IntPtr.Zero);
    }

    /// <summary>
    /// False when the file is missing or, for a dynamic wallpaper, LibVLC cannot start; the
    /// window then stays as it was. A static wallpaper needs no player.
    /// </summary>
    public bool ShowWallpaper()
    {
        var path = App.Config.Wallpaper?.LocalPath;
        if (!File.Exists(path)) return false;
        if (App.Config.Wallpaper.Type == WallpaperType.Static)
        {
            mediaPlayer?.Stop();
            IsPlaying = false;
            image.Source = BitmapFrame.Create(new Uri(path), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            Content = image;
            currentPath = path;
            if (!IsVisible) Show();
            return true;
        }
        if (!LibVlcHelper.TryInitialize(out var errorMessage))
        {
            NetpowerDev.Logger.Debug($"Wallpaper LibVLC init failed: {errorMessage}", "DynamicWallpaper");
            return false;
        }

        libVlc ??= LibVlcHelper.CreateWallpaperLibVlc("--input-repeat=100000", "--no-audio");
        mediaPlayer ??= new LibVLCSharp.Shared.MediaPlayer(libVlc);
        videoView.MediaPlayer = mediaPlayer;
        Content = videoView;

        using var media = new Media(libVlc, new Uri(path));
        media.AddOption(LibVlcHelper.GetHardwareDecodeMediaOption());
        mediaPlayer.Media = media;
        currentPath = path;
        if (!IsVisible) Show();
        mediaPlayer.Playing -= MediaPlayer_Playing;
        mediaPlayer.Playing += MediaPlayer_Playing;
        mediaPlayer.Play();
        IsPlaying = true;
        return true;
    }

    /// <summary>
    /// The video size is known only once playing, so the layout is refreshed then.
    /// </summary>
    private void MediaPlayer_Playing(object sender, EventArgs e)
    {
        Dispatcher.BeginInvoke(RefreshVideoLayout);
    }

    /// <summary>
    /// Clears the manual-pause flag, as every play does in LiveDesktopView.
    /// </summary>
    public void Play()
    {
        App.Config.ManualPauseDynamicWallpaper = false;
        mediaPlayer?.SetPause(false);
        IsPlaying = mediaPlayer != null;
    }

    public void Pause(bool manual)
    {
        App.Config.ManualPauseDynamicWallpaper = manual;
        PauseAutomatically();
    }

    public void PauseAutomatically()
    {
        mediaPlayer?.SetPause(true);
        IsPlaying = false;
    }

    /// <summary>
    /// Stops and frees the player and closes the window. The wallpaper layer redraws the desktop
    /// when the window hides; with refreshDesktop it is hidden first, so that redraw happens
    /// before the player is freed.
    /// </summary>
    public void CloseWallpaper(bool refreshDesktop)
    {
        if (refreshDesktop) Hide();
        IsPlaying = false;
        currentPath = null;
        try
        {
            mediaPlayer?.Stop();
            videoView.MediaPlayer = null;
            mediaPlayer?.Dispose();
            libVlc?.Dispose();
        }
        catch (Exception ex)
        {
            NetpowerDev.Logger.Debug($"Wallpaper player release failed: {ex.Message}", "DynamicWallpaper");
        }
        mediaPlayer = null;
        libVlc = null;
        Close();
    }
}
