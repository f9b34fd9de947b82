/*
 * Places live wallpaper windows on the desktop's wallpaper layer, one helper per screen, and
 * repaints the system wallpaper after such a window goes away. Screens are named by their index in
 * Screen.AllScreens (GetCustomScreenName), the names WallpaperApi.Screens lists.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Netpower.Common;
using SuperDesktop.Helpers;
using SuperDesktop.Interop;

namespace SuperDesktop.LibVlcRelated;

public class WallpaperDesktopHelper
{
    private const string ScreenNamePrefix = "Screen";
    private const uint SPI_SETDESKWALLPAPER = 0x0014;
    private const uint SPI_GETDESKWALLPAPER = 0x0073;
    private const int MAX_PATH = 260;

    private static readonly Dictionary<string, WallpaperDesktopHelper> instances = new();

    private readonly string screenName;

    private WallpaperDesktopHelper(string screenName)
    {
        this.screenName = screenName;
    }

    public static WallpaperDesktopHelper GetInstance(string screenName)
    {
        lock (instances)
        {
            if (!instances.TryGetValue(screenName, out var helper))
                instances[screenName] = helper = new WallpaperDesktopHelper(screenName);
            return helper;
        }
    }

    public static string GetCustomScreenName(int index) => ScreenNamePrefix + index;

    /// <summary>
    /// The screen with this helper's name; the primary screen when the name matches none (for
    /// example after a monitor was removed).
    /// </summary>
    private Screen GetScreen()
    {
        var screens = Screen.AllScreens;
        for (int i = 0; i < screens.Length; i++)
        {
            if (GetCustomScreenName(i) == screenName) return screens[i];
        }
        return Screen.PrimaryScreen;
    }

    /// <summary>
    /// Makes the window a child of the desktop wallpaper layer on this helper's screen.
    /// </summary>
    public void SendToBackground(IntPtr handle)
    {
        if (handle == IntPtr.Zero) return;
        LayerHelper.TrySetWallpaperPerScreen(GetScreen(), handle);
    }

    /// <summary>
    /// Sets the system wallpaper to path, or with null sets the current one again, which repaints
    /// the desktop where a wallpaper window was.
    /// </summary>
    public static void RefreshWallpaper(string path)
    {
        try
        {
            if (path == null)
            {
                var current = new StringBuilder(MAX_PATH);
                if (!User32.SystemParametersInfo(SPI_GETDESKWALLPAPER, (uint)current.Capacity, current, 0)) return;
                path = current.ToString();
            }
            User32.SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, new StringBuilder(path), SPIF.UPDATEINIFILE);
        }
        catch (Exception e)
        {
            NetpowerDev.Logger.Debug($"Refresh wallpaper failed: {e.Message}", "Wallpaper");
        }
    }
}
