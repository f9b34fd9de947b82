/*
 * Runs wallpaper apply and restore work behind a single async gate, so only one transaction
 * changes App.Config and the live desktop at a time. Each transaction carries an operation number,
 * and awaits are followed by version checks: any later BeginWallpaperOperation makes it stale, and
 * InvalidatePendingOperations also stops its rollbacks. Before switching, the current state is
 * captured as an ArrangeWallpaperSnapshot, so a failed display or an exception can be undone
 * through RollbackAsync and RestoreStateAsync. Arrange and user applies differ in which backups
 * (ArrangeWallpaperBackup, WallpaperPreviewBackup) they record. Exit asks for a config save after
 * each transaction that entered the gate.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Netpower.Common;
using SuperDesktop.LibVlcRelated;
using SuperDesktop.Models;

namespace SuperDesktop.Helpers;

internal static class ArrangeWallpaperHelper
{
    /// <summary>
    /// Allows one holder at a time; EnterAsync waits up to 30 seconds for it and Exit releases it.
    /// </summary>
    private static readonly SemaphoreSlim applicationGate = new(1, 1);
    /// <summary>
    /// Raised by each new operation and by invalidation; an operation whose captured number no
    /// longer matches has been superseded and stops at its next check.
    /// </summary>
    private static int operationVersion;
    /// <summary>
    /// Raised only by InvalidatePendingOperations; unlike operationVersion it also aborts
    /// rollbacks, which skip the operation check.
    /// </summary>
    private static int cancellationVersion;
    /// <summary>
    /// Incremented after the gate is acquired and decremented before it is released, so with a
    /// one-slot gate it stays 0 or 1.
    /// </summary>
    private static int applyingCount;
    internal static bool IsApplying => Volatile.Read(ref applyingCount) > 0;

    /// <summary>
    /// Returns the number the caller must pass along; if it returns 7 and another call then returns
    /// 8, the work carrying 7 fails its next version check.
    /// </summary>
    internal static int BeginWallpaperOperation() => Interlocked.Increment(ref operationVersion);

    /// <summary>
    /// Bumps both counters so running or queued operations and any rollbacks they start all see a
    /// mismatch at their next check.
    /// </summary>
    internal static void InvalidatePendingOperations()
    {
        Interlocked.Increment(ref cancellationVersion);
        Interlocked.Increment(ref operationVersion);
    }

    /// <summary>
    /// Starts its own operation number and marks the apply as arrange-owned, so the captured
    /// previous state can become the arrange backup.
    /// </summary>
    internal static Task<bool> ApplyArrangeWallpaperAsync(WallpaperInfo wallpaper, bool enableOnStart = true)
        => wallpaper is null ? throw new ArgumentNullException(nameof(wallpaper))
        : ApplyAsync(wallpaper, enableOnStart, false, true, BeginWallpaperOperation());

    /// <summary>
    /// The caller supplies the number from BeginWallpaperOperation; preserveSource true leaves
    /// source, backups and slideshow GUID untouched, as for a preview.
    /// </summary>
    internal static Task<bool> ApplyUserWallpaperAsync(WallpaperInfo wallpaper, bool enableOnStart, bool preserveSource, int operation)
        => wallpaper is null ? throw new ArgumentNullException(nameof(wallpaper))
        : ApplyAsync(wallpaper, enableOnStart, preserveSource, false, operation);

    private static async Task<bool> ApplyAsync(
        WallpaperInfo wallpaper,
        bool enableOnStart,
        bool preserveSource,
        bool fromArrange,
        int operation)
    {
        // A gate timeout returns false without touching the wallpaper and without calling Exit.
        if (!await EnterAsync()) return false;
        ArrangeWallpaperSnapshot? previous = null;
        // Read after the gate is entered, so only invalidations during this transaction count.
        var cancellation = Volatile.Read(ref cancellationVersion);
        try
        {
            // The number may already be stale if a newer operation began while this one waited at
            // the gate.
            if (operation != Volatile.Read(ref operationVersion)) return false;
            // Keep the existing wallpaper visible while the replacement downloads.
            await wallpaper.DownloadAsync();
            // Checked again because the download can take long.
            if (operation != Volatile.Read(ref operationVersion)) return false;
            if (!File.Exists(wallpaper.LocalPath)) return false;

            // Captured only after the download succeeded, so a rollback returns to what was
            // showing right before the switch.
            previous = CaptureCurrentState();
            // With neither an applied app wallpaper nor a system image snapshot there is nothing
            // to roll back to, so the switch is refused.
            if (!previous.WasApplied && !previous.SystemWallpaper.HasSnapshot)
            {
                NetpowerDev.Logger.Debug("Current wallpaper could not be captured; leaving it unchanged.", "ArrangeWallpaper");
                return false;
            }

            WallpaperPreviewSnapshot? previewBackup = App.Config.WallpaperPreviewBackup;
            // Only a user apply that is neither a preview nor a startup apply records a preview
            // backup, and only when none is pending; an existing backup is kept so repeated
            // previews still return to the first state.
            if (!preserveSource && !enableOnStart && previewBackup is null)
            {
                previewBackup = new WallpaperPreviewSnapshot
                {
                    State = previous,
                    ArrangeBackup = App.Config.ArrangeWallpaperBackup
                };
            }
            var initialBackup = App.Config.ArrangeWallpaperBackup;
            // The existing arrange backup is reused only while arrange already owns the wallpaper;
            // otherwise the state just captured becomes the backup, so chained arrange applies
            // keep pointing to the pre-arrange desktop.
            if (fromArrange && (App.Config.WallpaperSource != WallpaperChangeSource.Arrange || initialBackup is null))
                initialBackup = previous;

            // Make runtime consumers aware of the target before the async video task
            // starts; every await still checks operation and cancellation versions.
            App.Config.Wallpaper = wallpaper;
            // First verify this exact wallpaper, then restore the previous display.
            if (!await Program.CurrentApp.ShowLiveDesktopViewAsync(false, false,
                    restartExistingWallpaper: true, updateAutoStart: false))
            {
                // RollbackAsync acts only if App.Config.Wallpaper is still this target.
                await RollbackAsync(previous, wallpaper, operation, cancellation);
                return false;
            }
            if (cancellation != Volatile.Read(ref cancellationVersion))
            {
                // After an invalidation only the runtime wallpaper reference is put back, and only
                // if nothing newer replaced it; displays and saved settings are left to the code
                // that invalidated.
                if (ReferenceEquals(App.Config.Wallpaper, wallpaper)) App.Config.Wallpaper = previous.Wallpaper;
                return false;
            }

            // With preserveSource only the startup flag is reset to the captured value; source,
            // backups and the slideshow GUID stay as they were.
            if (preserveSource)
            {
                // User preview must not change the owner implied by the saved startup preference.
                App.Config.AutoSetWallpaperOnStart = previous.AutoSetWallpaperOnStart;
            }
            else
            {
                // An unapplied preview always restores the previous configuration; only an
                // explicit apply may update the configured wallpaper and startup preference.
                App.Config.WallpaperSource = fromArrange
                    ? WallpaperChangeSource.Arrange
                    : WallpaperChangeSource.User;
                // A user apply drops the arrange backup because arrange no longer owns the
                // wallpaper.
                App.Config.ArrangeWallpaperBackup = fromArrange ? initialBackup : null;
                App.Config.AutoSetWallpaperOnStart = enableOnStart;
                // A startup apply is final and clears any pending preview backup; otherwise the
                // backup stays for RestoreUnconfirmedPreviewConfiguration or
                // ConfirmWallpaperPreview.
                App.Config.WallpaperPreviewBackup = enableOnStart ? null : previewBackup;
                if (enableOnStart)
                    ConfigBackup.Instance.GUID = wallpaper.GUID;
            }
            return true;
        }
        catch (Exception ex)
        {
            NetpowerDev.Logger.Debug($"Apply wallpaper state failed: {ex}", "ArrangeWallpaper");
            // previous is null when the failure came before the capture, when no configuration had
            // been changed yet, so no rollback is attempted.
            if (previous is not null) await RollbackSafelyAsync(previous, wallpaper, operation, cancellation);
            return false;
        }
        finally
        {
            // Runs for every path after the gate was entered, early returns included.
            Exit();
        }
    }

    /// <summary>
    /// Reverts an arrange-owned wallpaper to its backup; returns true also when nothing needs
    /// restoring (arrange is not the owner, or there is no backup).
    /// </summary>
    internal static async Task<bool> RestoreArrangeWallpaperAsync()
    {
        // Taken before waiting at the gate, so any apply still queued becomes stale.
        var operation = BeginWallpaperOperation();
        if (!await EnterAsync()) return false;
        ArrangeWallpaperSnapshot? current = null;
        var cancellation = Volatile.Read(ref cancellationVersion);
        try
        {
            if (operation != Volatile.Read(ref operationVersion)) return false;
            // Another owner holds the wallpaper; only the pending preview's copy of arrange state
            // is cleaned up.
            if (App.Config.WallpaperSource != WallpaperChangeSource.Arrange)
            {
                RemoveArrangeFromPendingPreview();
                return true;
            }
            var backup = App.Config.ArrangeWallpaperBackup;
            if (backup is null)
            {
                NetpowerDev.Logger.Debug(
                    "Arrange wallpaper has no trustworthy previous snapshot; preserving it.",
                    "ArrangeWallpaper");
                return true;
            }

            // Kept so a failed restore can return to the arrange wallpaper.
            current = CaptureCurrentState();
            if (!await RestoreStateAsync(backup, operation))
            {
                // Return the current desktop to its original realization if the restore
                // prerequisite fails after the outgoing video has been stopped.
                await RollbackAsync(current, App.Config.Wallpaper, operation, cancellation);
                return false;
            }
            // Ownership returns to the source recorded in the snapshot taken before arrange.
            App.Config.WallpaperSource = backup.Source;
            App.Config.ArrangeWallpaperBackup = null;
            // Preview stop means "show the previous", not "save the previous".  A pending
            // arrangement backup is updated in memory only; the stored snapshot remains the
            // configuration selected before this preview instead of being overwritten.
            var pending = App.Config.WallpaperPreviewBackup;
            // Compares the two snapshots as serialized JSON trees, so separately stored objects
            // with equal field values count as the same.
            if (pending?.State is not null &&
                Newtonsoft.Json.Linq.JToken.DeepEquals(
                    Newtonsoft.Json.Linq.JToken.FromObject(backup),
                    Newtonsoft.Json.Linq.JToken.FromObject(pending.State)))
            {
                // The restored wallpaper is also the configuration selected before preview.
                // Drop the outer preview marker; otherwise routine saves would rewrite the
                // same desktop as a second user preview.
                App.Config.WallpaperPreviewBackup = null;
            }
            else
            {
                // The pending preview is kept, but its arrange parts are replaced by what preceded
                // arrange.
                RemoveArrangeFromPendingPreview();
            }
            return true;
        }
        catch (Exception ex)
        {
            NetpowerDev.Logger.Debug($"Restore arrange wallpaper failed: {ex}", "ArrangeWallpaper");
            // Rolls back toward the arrange state captured before the restore attempt.
            if (current is not null) await RollbackSafelyAsync(current, App.Config.Wallpaper, operation, cancellation);
            return false;
        }
        finally
        {
            Exit();
        }
    }

    private static ArrangeWallpaperSnapshot CaptureCurrentState()
    {
        var systemWallpaper = WallpaperRestoreHelper.CaptureCurrentSnapshot();
        // A JSON clone, so later changes to App.Config.Wallpaper do not alter the snapshot.
        var wallpaper = CloneWallpaper(App.Config.Wallpaper);
        var localPath = App.Config.Wallpaper?.LocalPath;
        // && binds tighter than ||: a wallpaper with a nonblank GUID counts as applied if the live
        // view is showing, or startup apply is on with a known source, or the system snapshot
        // contains its local path. Startup on with source Unknown, no live view and no path match
        // gives false.
        var wasApplied = wallpaper is not null && !string.IsNullOrWhiteSpace(wallpaper.GUID) &&
            (Program.CurrentApp.IsLiveDesktopShowing || App.Config.AutoSetWallpaperOnStart &&
                App.Config.WallpaperSource != WallpaperChangeSource.Unknown ||
                systemWallpaper.ContainsPath(localPath));
        return new ArrangeWallpaperSnapshot
        {
            Wallpaper = wallpaper,
            AutoSetWallpaperOnStart = App.Config.AutoSetWallpaperOnStart,
            Source = App.Config.WallpaperSource,
            WasApplied = wasApplied,
            SystemWallpaper = systemWallpaper
        };
    }

    /// <summary>
    /// Deep copy through a Newtonsoft round trip; only members that serialize are carried over.
    /// </summary>
    private static WallpaperInfo? CloneWallpaper(WallpaperInfo? wallpaper)
        => wallpaper is null ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<WallpaperInfo>(
            Newtonsoft.Json.JsonConvert.SerializeObject(wallpaper));

    /// <summary>
    /// Undoes a preview that was never confirmed, putting back wallpaper, startup flag, source and
    /// arrange backup from WallpaperPreviewBackup; without a pending backup nothing changes.
    /// </summary>
    internal static void RestoreUnconfirmedPreviewConfiguration()
    {
        var previous = App.Config.WallpaperPreviewBackup;
        if (previous?.State is null) return;
        // An empty WallpaperInfo replaces null so the GUID read below does not dereference null.
        App.Config.Wallpaper = CloneWallpaper(previous.State.Wallpaper) ?? new WallpaperInfo();
        App.Config.AutoSetWallpaperOnStart = previous.State.AutoSetWallpaperOnStart;
        App.Config.WallpaperSource = previous.State.Source;
        App.Config.ArrangeWallpaperBackup = previous.ArrangeBackup;
        App.Config.WallpaperPreviewBackup = null;
        // The preview itself may have changed the slideshow pointer; the restored
        // configuration is authoritative and lazy playback will re-initialize it.
        ConfigBackup.Instance.GUID = App.Config.Wallpaper.GUID;
    }

    /// <summary>
    /// Keeps the previewed configuration by dropping the backup that would undo it.
    /// </summary>
    internal static void ConfirmWallpaperPreview() => App.Config.WallpaperPreviewBackup = null;

    /// <summary>
    /// Called when the user explicitly stops a changed or inherited wallpaper.  The stop
    /// should remove the desktop owner instead of restoring a captured system image.
    /// </summary>
    internal static void MarkWallpaperStopped()
    {
        // With both backups cleared and the source Unknown, a later RestoreArrangeWallpaperAsync
        // only tidies the pending preview and restores nothing.
        App.Config.WallpaperPreviewBackup = null;
        App.Config.ArrangeWallpaperBackup = null;
        App.Config.WallpaperSource = WallpaperChangeSource.Unknown;
    }

    private static void RemoveArrangeFromPendingPreview()
    {
        // Arrange backups are only an implementation detail of user previews; clear them
        // when the owner changes or the user stops the preview.
        var preview = App.Config.WallpaperPreviewBackup;
        // Acts only when the pending preview's saved owner is arrange.
        if (preview?.State?.Source != WallpaperChangeSource.Arrange)
            return;
        // With a nested arrange backup the preview now returns to the pre-arrange state; without
        // one it keeps the arrange wallpaper but no longer applies it on start or marks arrange as
        // owner.
        if (preview.ArrangeBackup is not null)
            preview.State = preview.ArrangeBackup;
        else
        {
            preview.State.AutoSetWallpaperOnStart = false;
            preview.State.Source = WallpaperChangeSource.Unknown;
        }
        preview.ArrangeBackup = null;
    }

    /// <summary>
    /// An app-applied snapshot is downloaded and shown again; otherwise the live view is stopped
    /// and the native system snapshot restored. rollback true skips the operation check so a
    /// superseded operation can still undo itself, while a cancellation always aborts before the
    /// startup flag and GUID are written.
    /// </summary>
    private static async Task<bool> RestoreStateAsync(ArrangeWallpaperSnapshot snapshot, int operation, bool rollback = false)
    {
        // Check before a potentially long download and before changing live configuration.
        var cancellation = Volatile.Read(ref cancellationVersion);
        if (snapshot.WasApplied && snapshot.Wallpaper is not null)
        {
            await snapshot.Wallpaper.DownloadAsync();
            if (cancellation != Volatile.Read(ref cancellationVersion)
                || !rollback && operation != Volatile.Read(ref operationVersion)
                || !File.Exists(snapshot.Wallpaper.LocalPath)) return false;
            // This runtime identity is only valid after the restore path found its media source.
            App.Config.Wallpaper = snapshot.Wallpaper;
            // Keep startup prerequisites active for the restored configuration.  A native
            // wallpaper snapshot can be valid while the app itself never captured VLC/HDMI.
            if (!await Program.CurrentApp.ShowLiveDesktopViewAsync(false, false,
                    restartExistingWallpaper: true, updateAutoStart: false)) return false;
        }
        else
        {
            if (!rollback && operation != Volatile.Read(ref operationVersion)) return false;
            // No prior owner may still be shown by HDMI/system WLP.
            Program.CurrentApp.StopLiveDesktopViewForRestore();
            var systemRestore = WallpaperRestoreHelper.RestoreSnapshot(snapshot.SystemWallpaper);
            // Only Failed aborts; SourceMissing is logged and the restore continues as a success.
            if (systemRestore == WallpaperSnapshotRestoreResult.Failed) return false;
            if (systemRestore == WallpaperSnapshotRestoreResult.SourceMissing)
            {
                NetpowerDev.Logger.Debug(
                    $"Arrange wallpaper backup image is missing; skip wallpaper restore and continue (rollback={rollback}).",
                    "ArrangeWallpaper");
            }
            // A failed preview can stop VLC/HDMI because the replacement asset or
            // prerequisite failed before the user ever confirmed the preview.
            App.Config.Wallpaper = CloneWallpaper(snapshot.Wallpaper) ?? new WallpaperInfo();
        }
        if (cancellation != Volatile.Read(ref cancellationVersion)) return false;
        App.Config.AutoSetWallpaperOnStart = snapshot.AutoSetWallpaperOnStart;
        // Null when the snapshot had no wallpaper.
        ConfigBackup.Instance.GUID = snapshot.Wallpaper?.GUID;
        return true;
    }

    /// <summary>
    /// attempted is the wallpaper the failing operation put into config; a mismatch means a newer
    /// transaction has already replaced it.
    /// </summary>
    private static async Task RollbackAsync(
        ArrangeWallpaperSnapshot previous,
        WallpaperInfo? attempted,
        int operation,
        int cancellation)
    {
        // A newer Apply/Restore owns the visible state; do not overwrite it.
        if (!ReferenceEquals(App.Config.Wallpaper, attempted)) return;
        if (cancellation != Volatile.Read(ref cancellationVersion))
        {
            // A real restore may already have reinitialized the displays.  Its newer
            // configuration is authoritative; rollback must not overwrite or invalidate it.
            App.Config.Wallpaper = previous.Wallpaper;
            return;
        }
        // rollback: true lets the undo run even after operationVersion moved on.
        if (!await RestoreStateAsync(previous, operation, rollback: true))
        {
            // The display could not be restored, yet the configuration is still reverted so the
            // saved choice matches the previous state, unless an invalidation arrived meanwhile.
            App.Config.Wallpaper = previous.Wallpaper;
            if (cancellation != Volatile.Read(ref cancellationVersion)) return;
            App.Config.AutoSetWallpaperOnStart = previous.AutoSetWallpaperOnStart;
            ConfigBackup.Instance.GUID = previous.Wallpaper?.GUID;
            NetpowerDev.Logger.Debug("Wallpaper display rollback failed; previous configuration retained.", "ArrangeWallpaper");
        }
    }

    /// <summary>
    /// Used from catch blocks, so an exception thrown by the rollback is logged instead of escaping
    /// the caller's handler.
    /// </summary>
    private static async Task RollbackSafelyAsync(
        ArrangeWallpaperSnapshot previous,
        WallpaperInfo? attempted,
        int operation,
        int cancellation)
    {
        try
        {
            await RollbackAsync(previous, attempted, operation, cancellation);
        }
        catch (Exception ex)
        {
            NetpowerDev.Logger.Debug($"Wallpaper rollback failed: {ex}", "ArrangeWallpaper");
        }
    }

    private static async Task<bool> EnterAsync()
    {
        if (!await applicationGate.WaitAsync(TimeSpan.FromSeconds(30)))
        {
            NetpowerDev.Logger.Debug("Waiting for the previous wallpaper operation timed out.", "ArrangeWallpaper");
            return false;
        }
        Interlocked.Increment(ref applyingCount);
        return true;
    }

    private static void Exit()
    {
        // Decremented before the release, so the next holder never sees the count at 2.
        Interlocked.Decrement(ref applyingCount);
        applicationGate.Release();
        // Persist state owned by the wallpaper module once the transaction finishes.
        Program.CurrentApp.RequestSaveConfig();
    }
}
