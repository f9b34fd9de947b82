/*
 * Loads the bundled VLC native runtime once per process and builds LibVLC instances and media
 * options for wallpaper playback. TryInitialize looks for libvlc.dll and libvlccore.dll under
 * libvlc\win-x64 or libvlc\win-x86, chosen by the process bitness, and returns a readable message
 * instead of throwing. LibVLCSharp needs Core.Initialize to have run before a LibVLC is built.
 * CreateWallpaperLibVlc and GetHardwareDecodeMediaOption read App.Config on each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LibVLCSharp.Shared;
using Netpower.Common;

namespace SuperDesktop.Helpers;

internal static class LibVlcHelper
{
    private static readonly object InitializeLock = new object();
    /// <summary>
    /// Guarded by InitializeLock and set only on success, so a failed attempt can be retried later.
    /// </summary>
    private static bool initialized;

    public static bool TryInitialize(out string errorMessage)
    {
        errorMessage = null;

        lock (InitializeLock)
        {
            if (initialized)
                return true;

            var nativeDirectory = GetNativeDirectory();
            var libVlc = Path.Combine(nativeDirectory, "libvlc.dll");
            var libVlcCore = Path.Combine(nativeDirectory, "libvlccore.dll");

            // Missing files are reported before loading, so the caller gets an
            // architecture-specific message rather than a loader exception.
            if (!File.Exists(libVlc) || !File.Exists(libVlcCore))
            {
                errorMessage = BuildMissingNativeLibraryMessage(nativeDirectory);
                return false;
            }

            try
            {
                Core.Initialize(nativeDirectory);
                initialized = true;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = "VLC runtime initialization failed: " + ex.Message;
                return false;
            }
        }
    }

    public static LibVLC CreateWallpaperLibVlc(params string[] options)
    {
        var arguments = new List<string>();

        if (options != null)
        {
            // Blank options are dropped before the defaults are added.
            arguments.AddRange(options.Where(option => !string.IsNullOrWhiteSpace(option)));
        }

        // An explicit --avcodec-hw option from the caller overrides the config setting; a missing
        // config means hardware decoding is off.
        if (!arguments.Any(option => option.StartsWith("--avcodec-hw", StringComparison.OrdinalIgnoreCase)))
        {
            arguments.Add(App.Config?.EnableDynamicWallpaperHardwareAcceleration ?? false ? "--avcodec-hw=any" : "--avcodec-hw=none");
        }

        // The match ignores case, so a caller-supplied form is not added twice.
        if (!arguments.Any(option => string.Equals(option, "--no-video-title-show", StringComparison.OrdinalIgnoreCase)))
        {
            arguments.Add("--no-video-title-show");
        }

        // Added only when auto-sleep is enabled. The option lets the screensaver run during
        // playback, and a null config counts as disabled.
        if (App.Config?.EnableDynamicWallpaperAutoSleep ?? false)
        {
            arguments.Add("--no-disable-screensaver");
        }

        NetpowerDev.Logger.Debug($"Create LibVLC with options: {string.Join(" ", arguments)}", "DynamicWallpaper");
        return new LibVLC(arguments.ToArray());
    }

    public static string GetHardwareDecodeMediaOption()
    {
        // Only an explicit false disables hardware decoding; a null config or an unset value gives
        // any.
        return App.Config?.EnableDynamicWallpaperHardwareAcceleration == false
            ? ":avcodec-hw=none"
            : ":avcodec-hw=any";
    }

    private static string GetNativeDirectory()
    {
        var architecture = Environment.Is64BitProcess ? "win-x64" : "win-x86";
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libvlc", architecture);
    }

    private static string BuildMissingNativeLibraryMessage(string nativeDirectory)
    {
        var currentArchitecture = Environment.Is64BitProcess ? "x64" : "x86";
        var otherArchitecture = Environment.Is64BitProcess ? "win-x86" : "win-x64";
        var otherDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libvlc", otherArchitecture);
        // The x86-specific hint appears only for a 32-bit process whose x64 folder exists; every
        // other case gets the generic message.
        if (!Environment.Is64BitProcess && Directory.Exists(otherDirectory))
        {
            return "The process is running as x86, but the output folder only contains the x64 VLC runtime. Build as x64, or add libvlc\\win-x86 runtime files to the output folder.";
        }

        return $"Missing VLC runtime for the current {currentArchitecture} process: {nativeDirectory}. Ensure libvlc.dll and libvlccore.dll exist in that directory.";
    }
}
