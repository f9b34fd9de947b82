/*
 * Keeps one LiveWallpaperRenderWindow per screen name in a static concurrent map and sends a
 * wallpaper file to the window for the screen at a given index. InnerShowWallpaper reuses a
 * registered window, or gets one from GetHost, sets its screen and registers it, then loads the
 * file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Windows.System;
using System.Windows.Interop;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System.Windows.Media.TextFormatting;
using SuperDesktop.Helpers;

namespace SuperDesktop.LibVlcRelated;
internal class VideoRender
{
    public static readonly ConcurrentDictionary<string, LiveWallpaperRenderWindow> renderWindows = new ConcurrentDictionary<string, LiveWallpaperRenderWindow>();
    private CancellationTokenSource _showWallpaperCts = new CancellationTokenSource();
    public Task InnerShowWallpaper(string path, int screenIndex)
    {
        try
        {
            //最外层获取壁纸控件 适应多屏情况
            var screen = WallpaperApi.Screens[screenIndex];
            // WallpaperApi.Screens is an array indexed by screenIndex, so an index out of range
            // throws and is returned as a faulted task.
            var exists = renderWindows.TryGetValue(screen, out var window);
            if (exists)
            {
                window.ChangedMediaFile(path);
            }
            else
            {
                var renderWindow = LiveWallpaperRenderWindow.GetHost(screen);
                renderWindow.CurrentScreen = ResolutionHelper.AllScreens[screenIndex];
                // TryAdd leaves an existing entry in place when the key is already registered.
                renderWindows.TryAdd(screen, renderWindow);
                renderWindow.ChangedMediaFile(path);
            }
            // The work is synchronous, so callers get an already completed task with true,
            // or a faulted task after a failure.
            return Task.FromResult(true);
        }
        catch (Exception ex)
        {
            return Task.FromException<bool>(ex);
        }
    }
}
