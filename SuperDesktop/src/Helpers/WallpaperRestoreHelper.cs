/*
 * Captures and restores the system (Windows) desktop wallpaper around the program's own wallpaper
 * changes. A snapshot holds the wallpaper file path read with SPI_GETDESKWALLPAPER; restoring sets
 * it back with SPI_SETDESKWALLPAPER. The first capture of a run is also kept as the original system
 * wallpaper, which RestoreOriginalWallpapers puts back when the program's wallpaper stops.
 */
using System;
using System.IO;
using System.Text;
using Netpower.Common;
using SuperDesktop.Interop;
using SuperDesktop.Models;

namespace SuperDesktop.Helpers
{
    public enum WallpaperSnapshotRestoreResult
    {
        Restored,
        /// <summary>
        /// The snapshot is empty or its image file no longer exists; nothing was changed.
        /// </summary>
        SourceMissing,
        Failed,
    }

    public static class WallpaperRestoreHelper
    {
        private const uint SPI_SETDESKWALLPAPER = 0x0014;
        private const uint SPI_GETDESKWALLPAPER = 0x0073;
        private const int MAX_PATH = 260;

        private static readonly object sync = new object();
        private static SystemWallpaperSnapshot originalSnapshot;

        /// <summary>
        /// True from the first capture until RestoreOriginalWallpapers puts it back.
        /// </summary>
        public static bool HasOriginalSystemWallpaper
        {
            get { lock (sync) return originalSnapshot?.HasSnapshot == true; }
        }

        /// <summary>
        /// The current system wallpaper path; an empty snapshot (no Path) when it cannot be read.
        /// </summary>
        public static SystemWallpaperSnapshot CaptureCurrentSnapshot()
        {
            var snapshot = new SystemWallpaperSnapshot();
            try
            {
                var path = new StringBuilder(MAX_PATH);
                if (User32.SystemParametersInfo(SPI_GETDESKWALLPAPER, (uint)path.Capacity, path, 0))
                    snapshot.Path = path.ToString();
            }
            catch (Exception e)
            {
                NetpowerDev.Logger.Debug($"Read system wallpaper failed: {e.Message}", "Wallpaper");
            }
            lock (sync)
            {
                if (originalSnapshot == null && snapshot.HasSnapshot) originalSnapshot = snapshot;
            }
            return snapshot;
        }

        public static WallpaperSnapshotRestoreResult RestoreSnapshot(SystemWallpaperSnapshot snapshot)
        {
            var path = snapshot?.Path;
            if (path == null) return WallpaperSnapshotRestoreResult.SourceMissing;
            // An empty path is a desktop without an image, which can always be restored.
            if (path.Length > 0 && !File.Exists(path)) return WallpaperSnapshotRestoreResult.SourceMissing;
            try
            {
                return User32.SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, new StringBuilder(path), SPIF.UPDATEINIFILE | SPIF.SENDCHANGE)
                    ? WallpaperSnapshotRestoreResult.Restored
                    : WallpaperSnapshotRestoreResult.Failed;
            }
            catch (Exception e)
            {
                NetpowerDev.Logger.Debug($"Restore system wallpaper failed: {e.Message}", "Wallpaper");
                return WallpaperSnapshotRestoreResult.Failed;
            }
        }

        /// <summary>
        /// Puts the original system wallpaper back and forgets it, unless it cannot be set now.
        /// </summary>
        public static void RestoreOriginalWallpapers()
        {
            SystemWallpaperSnapshot snapshot;
            lock (sync) snapshot = originalSnapshot;
            if (snapshot == null) return;
            if (RestoreSnapshot(snapshot) == WallpaperSnapshotRestoreResult.Failed) return;
            lock (sync)
            {
                if (originalSnapshot == snapshot) originalSnapshot = null;
            }
        }
    }
}
