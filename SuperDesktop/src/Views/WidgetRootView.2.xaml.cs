/*
 * Keeps a borderless widget host window at the bottom of the Z-order, hidden from Alt+Tab and
 * sized to the working area of all screens. WorkArea and display-settings changes re-run the
 * sizing on the dispatcher. Each sizing also shifts the widget canvas and notes so that widgets
 * positioned relative to the primary working area line up on screen. Closing is always cancelled,
 * and the saved widget layout is restored after the first render.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using SuperDesktop.Helpers;
using Netpower.Common;
using Screen = System.Windows.Forms.Screen;

namespace SuperDesktop.Views;

/// <summary>
/// WidgetRootView.xaml 的交互逻辑
/// </summary>
public sealed partial class WidgetRootView
{
    /// <summary>
    /// Folds a burst of display-settings events into one refresh, because later calls return while
    /// a refresh is in progress.
    /// </summary>
    private bool displaySettingsRefreshPending;

    public WidgetRootView()
    {
        InitializeComponent();
        WindowHelper.SetAltTabVisible(this, false);
        WindowHelper.SetAlwaysOnBottom(this);
        Loaded += (_, _) => UpdateWidgetCoordinateLayout();
        SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;
        SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
    }

    private void SystemParameters_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(SystemParameters.WorkArea))
            Dispatcher.BeginInvoke(new Action(UpdateWidgetRootBounds));
    }

    private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
    {
        // The event is queued onto the window's dispatcher before any window state changes.
        Dispatcher.BeginInvoke(new Action(RefreshAfterDisplaySettingsChanged));
    }

    private async void RefreshAfterDisplaySettingsChanged()
    {
        if (displaySettingsRefreshPending)
            return;

        displaySettingsRefreshPending = true;
        try
        {
            // Bounds are updated right away and again after the 500 ms wait and the app's own
            // handling.
            UpdateWidgetRootBounds();
            await Task.Delay(500);
            Program.CurrentApp.HandleWidgetDisplaySettingsChanged();
            UpdateWidgetRootBounds();
        }
        finally
        {
            displaySettingsRefreshPending = false;
        }
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        UpdateWidgetRootBounds();
    }

    private void UpdateWidgetRootBounds()
    {
        var virtualScreen = WindowHelper.GetAllScreensWorkingArea();
        WindowHelper.ResizeAndMoveWindowInVirtualScreen(this, virtualScreen);
        UpdateWidgetCoordinateLayout();
    }

    /// <summary>
    /// Widget 控件仍使用桌面文件坐标；统一平移根容器，避免 WorkArea 非零原点导致挂件错位。
    /// </summary>
    private void UpdateWidgetCoordinateLayout()
    {
        var virtualScreen = WindowHelper.GetAllScreensWorkingArea();
        // With no primary screen, the virtual area is used, which gives a zero offset.
        var primaryWorkingArea = Screen.PrimaryScreen?.WorkingArea ?? virtualScreen;
        var source = PresentationSource.FromVisual(this);
        // Before the window has a presentation source, device pixels are treated as DIPs.
        var deviceToDip = source?.CompositionTarget?.TransformFromDevice ?? Matrix.Identity;
        // A secondary screen to the left at x = -1920 and a primary at 0 give an offset of 1920
        // device pixels, or 1280 DIPs at 150% scaling.
        var primaryOrigin = deviceToDip.Transform(new Point(
            primaryWorkingArea.Left - virtualScreen.Left,
            primaryWorkingArea.Top - virtualScreen.Top));
        var transform = new TranslateTransform(primaryOrigin.X, primaryOrigin.Y);
        // A frozen transform can be shared by both elements below.
        if (transform.CanFreeze) transform.Freeze();
        widgetCanvas.RenderTransform = transform;
        notesItemsControl.RenderTransform = transform;
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        base.OnClosing(e);
        // Cancels every close, so the host window stays open until the process ends.
        e.Cancel = true; // 阻止窗口关闭
    }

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
            // A failed restore is logged rather than thrown, so rendering carries on without the
            // saved layout.
            NetpowerDev.Logger.Debug($"Restore widget layout failed: {ex}", "DesktopLayout");
        }
    }
}
