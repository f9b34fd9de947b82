/*
 * Stands in for VlcVideoSourceProvider of the Vlc.DotNet.Wpf library (not served here), over the
 * served LibVLCSharp. Only the members VideoCarousel uses: CreatePlayer builds a LibVLC player
 * whose frames are drawn through the video callbacks into VideoSource, a Bgr32 bitmap that Image
 * controls bind to; MediaPlayer plays, switches and reports playback and its state.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using LibVLCSharp.Shared;
using Vlc.DotNet.Core.Interops.Signatures;

namespace Vlc.DotNet.Wpf;

public sealed class VlcVideoSourceProvider : INotifyPropertyChanged, IDisposable
{
    private readonly Dispatcher _dispatcher;
    private readonly object _bufferLock = new object();
    private LibVLC? _libVlc;
    private LibVLCSharp.Shared.MediaPlayer? _player;
    private IntPtr _buffer;
    private int _width;
    private int _height;
    private int _pitch;
    private WriteableBitmap? _bitmap;
    private ImageSource? _videoSource;

    // Held in fields so the delegates handed to native code are not collected.
    private LibVLCSharp.Shared.MediaPlayer.LibVLCVideoFormatCb? _formatCb;
    private LibVLCSharp.Shared.MediaPlayer.LibVLCVideoCleanupCb? _cleanupCb;
    private LibVLCSharp.Shared.MediaPlayer.LibVLCVideoLockCb? _lockCb;
    private LibVLCSharp.Shared.MediaPlayer.LibVLCVideoDisplayCb? _displayCb;

    public VlcVideoSourceProvider(Dispatcher dispatcher)
    {
        _dispatcher = dispatcher;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public ImageSource? VideoSource
    {
        get => _videoSource;
        private set
        {
            _videoSource = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VideoSource)));
        }
    }

    public VlcMediaPlayer? MediaPlayer { get; private set; }

    /// <summary>
    /// libDirectory holds libvlc.dll and libvlccore.dll; options are LibVLC command-line options.
    /// </summary>
    public void CreatePlayer(DirectoryInfo libDirectory, params string[] options)
    {
        LibVLCSharp.Shared.Core.Initialize(libDirectory.FullName);
        _libVlc = new LibVLC(options);
        _player = new LibVLCSharp.Shared.MediaPlayer(_libVlc);
        _formatCb = OnFormat;
        _cleanupCb = OnCleanup;
        _lockCb = OnLock;
        _displayCb = OnDisplay;
        _player.SetVideoFormatCallbacks(_formatCb, _cleanupCb);
        _player.SetVideoCallbacks(_lockCb, null, _displayCb);
        MediaPlayer = new VlcMediaPlayer(_libVlc, _player);
    }

    private uint OnFormat(ref IntPtr opaque, IntPtr chroma, ref uint width, ref uint height, ref uint pitches, ref uint lines)
    {
        // RV32 is 32-bit BGRX, which is WPF's Bgr32.
        Marshal.WriteInt32(chroma, BitConverter.ToInt32(new[] { (byte)'R', (byte)'V', (byte)'3', (byte)'2' }, 0));
        pitches = width * 4;
        lines = height;
        lock (_bufferLock)
        {
            if (_buffer != IntPtr.Zero)
                Marshal.FreeHGlobal(_buffer);
            _width = (int)width;
            _height = (int)height;
            _pitch = (int)pitches;
            _buffer = Marshal.AllocHGlobal(_pitch * _height);
        }

        int w = (int)width, h = (int)height;
        _dispatcher.BeginInvoke(() =>
        {
            _bitmap = new WriteableBitmap(w, h, 96, 96, PixelFormats.Bgr32, null);
            VideoSource = _bitmap;
        });
        return 1;
    }

    private void OnCleanup(ref IntPtr opaque)
    {
        lock (_bufferLock)
        {
            if (_buffer != IntPtr.Zero)
                Marshal.FreeHGlobal(_buffer);
            _buffer = IntPtr.Zero;
        }
    }

    private IntPtr OnLock(IntPtr opaque, IntPtr planes)
    {
        Marshal.WriteIntPtr(planes, _buffer);
        return IntPtr.Zero;
    }

    private void OnDisplay(IntPtr opaque, IntPtr picture)
    {
        _dispatcher.BeginInvoke(() =>
        {
            lock (_bufferLock)
            {
                // A frame from before a size change is dropped until the new bitmap exists.
                if (_bitmap == null || _buffer == IntPtr.Zero || _bitmap.PixelWidth != _width || _bitmap.PixelHeight != _height)
                    return;
                _bitmap.WritePixels(new Int32Rect(0, 0, _width, _height), _buffer, _pitch * _height, _pitch);
            }
        });
    }

    public void Dispose()
    {
        _player?.Stop();
        _player?.Dispose();
        _player = null;
        _libVlc?.Dispose();
        _libVlc = null;
        MediaPlayer = null;
        OnCleanup(ref _buffer);
    }
}

/// <summary>
/// The player VlcVideoSourceProvider.MediaPlayer hands out.
/// </summary>
public sealed class VlcMediaPlayer
{
    private readonly LibVLC _libVlc;
    private readonly LibVLCSharp.Shared.MediaPlayer _player;

    internal VlcMediaPlayer(LibVLC libVlc, LibVLCSharp.Shared.MediaPlayer player)
    {
        _libVlc = libVlc;
        _player = player;
    }

    public float Rate
    {
        get => _player.Rate;
        set => _player.SetRate(value);
    }

    public void SetMedia(Uri uri)
    {
        using var media = new Media(_libVlc, uri);
        _player.Media = media;
    }

    public void Play(Uri uri)
    {
        SetMedia(uri);
        Play();
    }

    public void Play()
    {
        _player.Play();
    }

    public bool IsPlaying()
    {
        return _player.IsPlaying;
    }

    public MediaStates State => (MediaStates)_player.State;
}

