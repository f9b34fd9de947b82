using LibVLCSharp.Shared;
using Torlavex.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SuperDesktop.Helpers
{
    /// <summary>
    /// Loads the bundled native VLC runtime once per process and builds LibVLC instances for
    /// wallpapers.
    /// </summary>
    internal static class LibVlcHelper
    {
        private static readonly object InitializeLock = new object();
        private static bool initialized;

        public static bool TryInitialize(out string errorMessage)
        {
            errorMessage = null;

            lock (InitializeLock)
            {
                // After one success, later calls return true at once; a failed attempt is retried
                // on the next call.
                if (initialized)
                    return true;

                var nativeDirectory = GetNativeDirectory();
                var libVlcPath = Path.Combine(nativeDirectory, "libvlc.dll");
                var libVlcCorePath = Path.Combine(nativeDirectory, "libvlccore.dll");
                // Both DLLs are checked first so a missing runtime gives a clear message instead
                // of a native load error.
                if (!File.Exists(libVlcPath) || !File.Exists(libVlcCorePath))
                {
                    errorMessage = BuildMissingNativeLibraryMessage(nativeDirectory);
                    return false;
                }

                try
                {
                    LibVLCSharp.Shared.Core.Initialize(nativeDirectory);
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
            var libVlcOptions = new List<string>();
            if (options != null)
                libVlcOptions.AddRange(options.Where(option => !string.IsNullOrWhiteSpace(option)));

            // An explicit --avcodec-hw option from the caller overrides the config setting.
            if (!libVlcOptions.Any(option => option.StartsWith("--avcodec-hw", StringComparison.OrdinalIgnoreCase)))
            {
                // A missing config means hardware decoding is off.
                var hardwareAcceleration = App.Config?.EnableDynamicWallpaperHardwareAcceleration ?? false ? "--avcodec-hw=any" : "--avcodec-hw=none";
                libVlcOptions.Add(hardwareAcceleration);
            }


            if (!libVlcOptions.Any(option => string.Equals(option, "--no-video-title-show", StringComparison.OrdinalIgnoreCase)))
                libVlcOptions.Add("--no-video-title-show");
            // Auto sleep adds --no-disable-screensaver so playback does not keep the screen saver
            // off.
            if (App.Config?.EnableDynamicWallpaperAutoSleep ?? false)
                libVlcOptions.Add("--no-disable-screensaver");

            TorlavexDev.Logger.Debug("Create LibVLC with options: " + string.Join(" ", libVlcOptions), "DynamicWallpaper");
            return new LibVLC(libVlcOptions.ToArray());
        }

        private static string GetNativeDirectory()
        {
            // The runtime folder must match the process bitness, e.g. a 64-bit process loads
            // libvlc\win-x64.
            var runtimeName = Environment.Is64BitProcess ? "win-x64" : "win-x86";
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libvlc", runtimeName);
        }

        private static string BuildMissingNativeLibraryMessage(string nativeDirectory)
        {
            var currentRuntime = Environment.Is64BitProcess ? "x64" : "x86";
            var suggestedRuntimeDirectory = Environment.Is64BitProcess ? "win-x86" : "win-x64";
            var suggestedNativeDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libvlc", suggestedRuntimeDirectory);

            // Only the x86 case gets a specific hint, when just the x64 folder exists; all other
            // cases get the generic message.
            if (!Environment.Is64BitProcess && Directory.Exists(suggestedNativeDirectory))
            {
                return "The process is running as x86, but the output folder only contains the x64 VLC runtime. " +
                       "Build as x64, or add libvlc\\win-x86 runtime files to the output folder.";
            }

            return $"Missing VLC runtime for the current {currentRuntime} process: {nativeDirectory}. " +
                   "Ensure libvlc.dll and libvlccore.dll exist in that directory.";
        }
    }
}
