/*
 * Sizes this bottom-most window, hidden from Alt+Tab, to the combined working area of all screens,
 * then shifts the widget canvas and notes layer so that their origin sits at the primary screen's
 * working area. Work-area changes trigger a direct resize. Display-setting changes trigger a
 * refresh that resizes, waits, lets the app react and resizes again, and extra events that arrive
 * during the wait are dropped. Close requests are cancelled, and saved widget layout is restored
 * after the first render.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows;
using Netpower.Common.NetpowerDev;
using System.Drawing;
using System.Windows.Forms;
using SuperDesktop.Helpers;

namespace SuperDesktop.Views;

/// <summary>
/// WidgetRootView.xaml 的交互逻辑
/// </summary>
public sealed partial class WidgetRootView
{
    /// <summary>
    /// True while RefreshAfterDisplaySettingsChanged is running, so a burst of display-change
    /// events produces one refresh instead of several that overlap. It is only read and written
    /// from dispatcher callbacks.
    /// </summary>
    private bool displaySettingsRefreshPending;

    #region Constructor
    public WidgetRootView()
    {
        InitializeComponent();
        SuperDesktop.Helpers.WindowHelper.SetAltTabVisible(this, false);
        WindowHelper.SetAlwaysOnBottom(this);
        Loaded += (_, _) => UpdateWidgetCoordinateLayout();
        SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;
        SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
    }
    #endregion

    #region Private Methods

    private void SystemParameters_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(SystemParameters.WorkArea))
        {
            // BeginInvoke queues the resize on this window's dispatcher, so it runs on the UI
            // thread after the work currently in progress.
            Dispatcher.BeginInvoke(new Action(UpdateWidgetRootBounds));
        }
    }

    private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
    {
        Dispatcher.BeginInvoke(new Action(RefreshAfterDisplaySettingsChanged));
    }

    /// <summary>
    /// Async void, run through the dispatcher. Calls that arrive during the 500 ms wait return at
    /// the guard and are not queued, so the second resize has to pick up the final bounds.
    /// </summary>
    private async void RefreshAfterDisplaySettingsChanged()
    {
        if (displaySettingsRefreshPending)
        {
            return;
        }

        displaySettingsRefreshPending = true;
        try
        {
            UpdateWidgetRootBounds();
            // The pause lets the new display configuration settle before the app repositions
            // widgets.
            await Task.Delay(500);
            // The bounds are refreshed again after the app handler runs, because the handler may
            // move or show widgets against the new screens.
            Program.CurrentApp.HandleWidgetDisplaySettingsChanged();
            UpdateWidgetRootBounds();
        }
        finally
        {
            // Reset in finally, so an exception from the handler does not leave the guard stuck
            // and block every later refresh.
            displaySettingsRefreshPending = false;
        }
    }

    /// <summary>
    /// Runs once the native window source exists and before the first render, so the window already
    /// covers all screens when content first appears.
    /// </summary>
    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        UpdateWidgetRootBounds();
    }

    private void UpdateWidgetRootBounds()
    {
        var bounds = WindowHelper.GetAllScreensWorkingArea();
        WindowHelper.ResizeAndMoveWindowInVirtualScreen(this, bounds);
        UpdateWidgetCoordinateLayout();
    }

    /// <summary>
    /// Converts the device-pixel offset of the primary working area within the all-screens
    /// rectangle into DIPs. Example: a screen at left -1920 gives an offset of 1920 px, which
    /// becomes 1280 DIPs at 150% scaling. Widget coordinates therefore stay relative to the primary
    /// screen.
    /// </summary>
    private void UpdateWidgetCoordinateLayout()
    {
        var windowBounds = WindowHelper.GetAllScreensWorkingArea();
        var primaryScreenBounds = Screen.PrimaryScreen?.WorkingArea ?? windowBounds;
        // Falls back to Identity when there is no presentation source yet, which means no DPI
        // scaling is applied.
        var dpiTransform = PresentationSource.FromVisual(this)?.CompositionTarget?.TransformFromDevice
            ?? Matrix.Identity;
        var workAreaOrigin = dpiTransform.Transform(new System.Windows.Point(
            primaryScreenBounds.Left - windowBounds.Left,
            primaryScreenBounds.Top - windowBounds.Top));

        // Frozen so that the one immutable transform can be shared by both elements.
        var transform = new TranslateTransform(workAreaOrigin.X, workAreaOrigin.Y);
        if (transform.CanFreeze)
        {
            transform.Freeze();
        }

        // Canvas widgets and notes get the same offset, which keeps them aligned with each other.
        widgetCanvas.RenderTransform = transform;
        notesItemsControl.RenderTransform = transform;
    }

    /// <summary>
    /// Every close attempt on this window is cancelled here, so the instance stays alive.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
        base.OnClosing(e);

        //Cancel the Close
        e.Cancel = true;
    }

    /// <summary>
    /// Restore errors are logged at debug level and swallowed, so a bad saved layout does not break
    /// startup.
    /// </summary>
    protected override void OnContentRendered(EventArgs e)
    {
        base.OnContentRendered(e);

        try
        {
            UpdateWidgetCoordinateLayout();
            Program.CurrentApp.RestoreWidgetLayoutAtStartup(this);
        }
        catch (Exception ex)
        {
            NetpowerDev.Logger.Debug($"Restore widget layout failed: {ex}", module: "DesktopLayout");
        }
    }
    #endregion
}
