/*
 * Tells App when the system state asks every dynamic wallpaper to pause: the session is locked,
 * the console or remote session is disconnected, or the machine is suspending. Start and Stop
 * subscribe to and leave the system events; StateChanged is raised on the dispatcher given, and
 * only when ShouldPause's inputs change. Describe gives the state for the log.
 */
using System;
using System.Windows.Threading;
using Microsoft.Win32;

namespace SuperDesktop.Helpers;

internal sealed class DynamicWallpaperSystemStateMonitor : IDisposable
{
    private readonly Dispatcher dispatcher;
    private bool started;
    private bool sessionLocked;
    private bool sessionDisconnected;
    private bool suspended;

    public DynamicWallpaperSystemStateMonitor(Dispatcher dispatcher)
    {
        this.dispatcher = dispatcher;
    }

    public event EventHandler StateChanged;

    public bool ShouldPause => sessionLocked || sessionDisconnected || suspended;

    /// <summary>
    /// Calling it again while started does nothing, so App may call it on every setting change.
    /// </summary>
    public void Start()
    {
        if (started) return;
        SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
        SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
        started = true;
    }

    /// <summary>
    /// Forgets the state seen, so a later Start begins from "no pause".
    /// </summary>
    public void Stop()
    {
        if (!started) return;
        SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;
        SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
        started = false;
        sessionLocked = false;
        sessionDisconnected = false;
        suspended = false;
    }

    public string Describe()
    {
        return $"started={started}, locked={sessionLocked}, disconnected={sessionDisconnected}, suspended={suspended}";
    }

    private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
    {
        switch (e.Reason)
        {
            case SessionSwitchReason.SessionLock:
                Set(ref sessionLocked, true);
                break;
            case SessionSwitchReason.SessionUnlock:
                Set(ref sessionLocked, false);
                break;
            case SessionSwitchReason.ConsoleDisconnect:
            case SessionSwitchReason.RemoteDisconnect:
                Set(ref sessionDisconnected, true);
                break;
            case SessionSwitchReason.ConsoleConnect:
            case SessionSwitchReason.RemoteConnect:
                Set(ref sessionDisconnected, false);
                break;
        }
    }

    private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
    {
        if (e.Mode == PowerModes.Suspend) Set(ref suspended, true);
        else if (e.Mode == PowerModes.Resume) Set(ref suspended, false);
    }

    /// <summary>
    /// System events come on their own thread, so the event is raised through the dispatcher.
    /// </summary>
    private void Set(ref bool field, bool value)
    {
        if (field == value) return;
        field = value;
        dispatcher.BeginInvoke(() => StateChanged?.Invoke(this, EventArgs.Empty));
    }

    public void Dispose()
    {
        Stop();
    }
}
