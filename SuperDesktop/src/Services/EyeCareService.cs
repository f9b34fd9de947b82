/*
 * Shows or hides one overlay window per screen according to the eye-care settings in App.Config.
 * Initialize subscribes to display changes and full-screen toggles and starts a 15-second
 * scheduler. Each of these, and any later Initialize call, re-evaluates through
 * UpdateCurrentState, which reads the config and calls Apply. Apply hides the overlays when the
 * feature is off, outside the scheduled window, or while another process's window fills its
 * screen; otherwise it shows them at the configured strength.
 */
using Microsoft.Win32;
using SuperDesktop.Helpers;
using SuperDesktop.Interop;
using SuperDesktop.Models;
using SuperDesktop.Views;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace SuperDesktop.Services
{
    public sealed class EyeCareService
    {
        public static EyeCareService Instance { get; } = new EyeCareService();

        private readonly EyeCareScheduler scheduler;
        private bool initialized;
        private readonly List<EyeCareOverlayWindow> overlayWindows = new List<EyeCareOverlayWindow>();

        private EyeCareService()
        {
            scheduler = new EyeCareScheduler(UpdateCurrentState);
        }

        public void Initialize()
        {
            // Later calls only refresh the state, so the handlers and the timer are attached once.
            if (initialized)
            {
                UpdateCurrentState();
                return;
            }

            initialized = true;
            EnsureConfig();
            SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
            ExplorerHelper.WindowFullScreenToggled += OnWindowFullScreenToggled;
            scheduler.Start();
            UpdateCurrentState();
        }

        public void Apply(EyeCareConfig config)
        {
            if (config == null)
            {
                Hide();
                return;
            }

            config.Normalize();
            if (!config.IsEnabled || !ShouldBeActive(config))
            {
                Hide();
                return;
            }

            if (config.ExitWhenFullScreen && IsForegroundWindowFullScreen())
            {
                Hide();
                return;
            }

            Show(config.Strength);
        }

        public void UpdateCurrentState()
        {
            Apply(EnsureConfig());
        }

        public void Hide()
        {
            // Closes a copy of the list and ignores close errors, so one failing window cannot
            // keep the rest from closing before the list is cleared.
            foreach (var window in overlayWindows.ToList())
            {
                try
                {
                    window.Close();
                }
                catch
                {
                }
            }
            overlayWindows.Clear();
        }

        private void Show(int strength)
        {
            var screens = Screen.AllScreens;
            // Overlays are matched to screens by index. When the screen count changes, all
            // overlays are rebuilt; otherwise each one is moved to its screen's current bounds and
            // given the new strength.
            if (overlayWindows.Count != screens.Length)
            {
                Hide();
                foreach (var screen in screens)
                {
                    var window = new EyeCareOverlayWindow(screen.Bounds, strength);
                    overlayWindows.Add(window);
                    window.Show();
                }
                return;
            }

            for (var i = 0; i < overlayWindows.Count; i++)
            {
                overlayWindows[i].UpdateBounds(screens[i].Bounds);
                overlayWindows[i].UpdateStrength(strength);
                if (!overlayWindows[i].IsVisible) overlayWindows[i].Show();
            }
        }

        private static EyeCareConfig EnsureConfig()
        {
            if (App.Config.EyeCare == null) App.Config.EyeCare = new EyeCareConfig();
            App.Config.EyeCare.Normalize();
            return App.Config.EyeCare;
        }

        private static bool ShouldBeActive(EyeCareConfig config)
        {
            if (config.Mode == EyeCareMode.Always) return true;
            var now = DateTime.Now;
            // Minutes since midnight. When start is after end, the window wraps past midnight:
            // with start 1320 and end 420 (22:00 to 07:00) it is active at 23:30 (1410) and 06:00
            // (360) but not at 12:00 (720). Equal start and end is never active.
            var currentMinute = now.Hour * 60 + now.Minute;
            if (config.StartMinute <= config.EndMinute)
                return currentMinute >= config.StartMinute && currentMinute < config.EndMinute;
            return currentMinute >= config.StartMinute || currentMinute < config.EndMinute;
        }

        private static bool IsForegroundWindowFullScreen()
        {
            try
            {
                var hwnd = User32.GetForegroundWindow();
                if (hwnd == IntPtr.Zero || hwnd == User32.GetDesktopWindow() || hwnd == User32.GetShellWindow()) return false;

                User32.GetWindowThreadProcessId(hwnd, out var processId);
                // Skips this process's own windows, so the overlays themselves never count as full
                // screen.
                if (processId == Process.GetCurrentProcess().Id) return false;
                if (!User32.IsWindowVisible(hwnd) || !User32.GetWindowRect(hwnd, out var rect)) return false;

                var screenBounds = Screen.FromHandle(hwnd).Bounds;
                var width = rect.right - rect.left;
                var height = rect.bottom - rect.top;
                // Counts as full screen when the window's position and size each match its
                // monitor's bounds within 2 pixels.
                return Math.Abs(rect.left - screenBounds.Left) <= 2 &&
                       Math.Abs(rect.top - screenBounds.Top) <= 2 &&
                       Math.Abs(width - screenBounds.Width) <= 2 &&
                       Math.Abs(height - screenBounds.Height) <= 2;
            }
            catch
            {
                return false;
            }
        }

        private void OnDisplaySettingsChanged(object sender, EventArgs e) => UpdateCurrentState();
        private void OnWindowFullScreenToggled(object sender, bool isFull) => UpdateCurrentState();
    }
}
