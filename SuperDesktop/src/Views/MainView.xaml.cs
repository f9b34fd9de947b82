/*
 * Code-behind for the window embedded in the desktop icon layer, which hosts the arranged desktop
 * groups and notes of MainViewModel.Instance. It maps the screens' working areas into the window's
 * coordinates when the window loads, when the work area changes and when display settings change.
 * On first render it restores the saved arrangement and starts loading shell items once. Failures
 * in these paths are written to the arrange debug log rather than thrown.
 */
using SuperDesktop.Helpers;
using SuperDesktop.ViewModels;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace SuperDesktop.Views
{
    public sealed partial class MainView : Window
    {
        /// <summary>
        /// Guards the one-time shell item load in OnContentRendered.
        /// </summary>
        private bool initialDesktopItemsLoadStarted;
        /// <summary>
        /// True while a display-settings refresh runs, including its 500 ms wait. Further
        /// notifications during that time are dropped.
        /// </summary>
        private bool displaySettingsRefreshPending;

        /// <summary>
        /// When set before first render, the initial shell item load is skipped. The flag is read
        /// only in OnContentRendered.
        /// </summary>
        internal bool DeferInitialDesktopItemsLoad { get; set; }

        public MainView()
        {
            InitializeComponent();
            Title = App.Config.ProductName + " - " + LanguageHelper.GetResourceValue("TabSettleHeader");
            DataContext = MainViewModel.Instance;
            try
            {
                WindowHelper.SetAltTabVisible(this, false);
                // If layer setup fails, the failure is logged and construction continues.
                WindowHelper.EmbedToDesktopIconLayer(this);
            }
            catch (Exception ex)
            {
                DesktopShellViewModel.WriteArrangeDebugLog("MainView desktop layer init failed type=" + ex.GetType().FullName + ", message=" + ex.Message);
            }
            Loaded += MainView_Loaded;
            // Both are static events, so they are unsubscribed on Closed to stop them holding this
            // window.
            SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            Closed += (_, _) =>
            {
                SystemParameters.StaticPropertyChanged -= SystemParameters_StaticPropertyChanged;
                Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            };
        }

        private async void MainView_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshDesktopRootBoundsAndCoordinateLayout();
        }

        private void SystemParameters_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SystemParameters.WorkArea))
                Dispatcher.BeginInvoke((Action)RefreshDesktopRootBoundsAndCoordinateLayout);
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // SystemEvents can raise this off the UI thread, so the work is posted to this
            // window's dispatcher.
            Dispatcher.BeginInvoke((Action)RefreshAfterDisplaySettingsChanged);
        }

        private async void RefreshAfterDisplaySettingsChanged()
        {
            // A second notification arriving during the 500 ms wait returns here instead of
            // starting another refresh.
            if (displaySettingsRefreshPending)
                return;
            displaySettingsRefreshPending = true;
            try
            {
                // The cache is invalidated first so the layout pass reads fresh working areas. A
                // second pass follows after 500 ms and the app's own display-change handling.
                Program.CurrentApp.InvalidateArrangeTargetWorkingAreaCache();
                RefreshDesktopRootBoundsAndCoordinateLayout();
                await Task.Delay(500);
                Program.CurrentApp.HandleArrangeDisplaySettingsChanged();
                RefreshDesktopRootBoundsAndCoordinateLayout();
            }
            catch (Exception ex)
            {
                DesktopShellViewModel.WriteArrangeDebugLog("MainView display settings refresh failed type=" + ex.GetType().FullName + ", message=" + ex.Message);
            }
            finally
            {
                displaySettingsRefreshPending = false;
            }
        }

        internal void RefreshDesktopRootBoundsAndCoordinateLayout()
        {
            // Calls made before the window is loaded do nothing. MainView_Loaded runs the first
            // pass.
            if (!IsLoaded) return;
            try
            {
                WindowHelper.RefreshDesktopIconLayerWindow(this);
                UpdateDesktopCoordinateLayout();
            }
            catch (Exception ex)
            {
                DesktopShellViewModel.WriteArrangeDebugLog("MainView refresh desktop coordinate failed type=" + ex.GetType().FullName + ", message=" + ex.Message);
            }
        }

        internal void UpdateDesktopCoordinateLayout()
        {
            if (!IsLoaded) return;

            // Every rectangle is made relative to the top-left of the combined working area of all
            // screens, then converted from device pixels with TransformFromDevice (identity if
            // there is no presentation source). Example: with a monitor left of the primary, the
            // combined area starts at x = -1920. The primary at x = 0 becomes 1920 px, which is
            // 1280 units at 150% scaling.
            var arrangeArea = WindowHelper.GetAllScreensWorkingArea();
            var allScreensOffsetX = arrangeArea.Left;
            var allScreensOffsetY = arrangeArea.Top;
            var primaryArea = System.Windows.Forms.Screen.PrimaryScreen?.WorkingArea ?? arrangeArea;
            var desktopArea = Program.CurrentApp.GetArrangeTargetWorkingArea();
            var source = PresentationSource.FromVisual(this);
            var transform = source?.CompositionTarget?.TransformFromDevice ?? Matrix.Identity;
            var rootSize = transform.Transform(new Point(arrangeArea.Width, arrangeArea.Height));
            var primaryLocation = transform.Transform(new Point(primaryArea.Left - allScreensOffsetX, primaryArea.Top - allScreensOffsetY));
            var primarySize = transform.Transform(new Point(primaryArea.Width, primaryArea.Height));
            var relativeDesktopLocation = transform.Transform(new Point(desktopArea.Left - allScreensOffsetX, desktopArea.Top - allScreensOffsetY));
            var relativeDesktopSize = transform.Transform(new Point(desktopArea.Width, desktopArea.Height));

            mainBoxLayer.Margin = new Thickness(0, 0, 0, 0);
            // Sizes are clamped at zero, so a negative transformed value never reaches Width or
            // Height.
            mainBoxLayer.Width = Math.Max(0, rootSize.X);
            mainBoxLayer.Height = Math.Max(0, rootSize.Y);
            MainViewModel.Instance.MainBox.LayoutLeft = primaryLocation.X;
            MainViewModel.Instance.MainBox.LayoutTop = primaryLocation.Y;
            MainViewModel.Instance.MainBox.LayoutWidth = Math.Max(0, primarySize.X);
            MainViewModel.Instance.MainBox.LayoutHeight = Math.Max(0, primarySize.Y);
            // Each screen becomes a DesktopMonitor whose working area is in the same root
            // coordinates, keeping the screen's device name and primary flag.
            MainViewModel.Instance.MainBox.UpdateDesktopMonitors(System.Windows.Forms.Screen.AllScreens.Select(screen =>
            {
                var bounds = screen.WorkingArea;
                var location = transform.Transform(new Point(bounds.Left - allScreensOffsetX, bounds.Top - allScreensOffsetY));
                var size = transform.Transform(new Point(bounds.Width, bounds.Height));
                return new DesktopMonitor(screen.DeviceName, new Rect(location.X, location.Y, size.X, size.Y), screen.Primary);
            }).ToArray());

            // Groups and notes are shifted by the primary area's offset, so their own positions
            // count from the primary working area's corner, like the MainBox layout values above.
            // One frozen instance is shared by both controls.
            var desktopTransform = new TranslateTransform(primaryLocation.X, primaryLocation.Y);
            if (desktopTransform.CanFreeze) desktopTransform.Freeze();
            groupsItemsControl.RenderTransform = desktopTransform;
            notesItemsControl.RenderTransform = desktopTransform;

            // The loading overlay covers only the app's arrange target working area, not all
            // screens.
            loadingLayer.Margin = new Thickness(relativeDesktopLocation.X, relativeDesktopLocation.Y, 0, 0);
            loadingLayer.Width = Math.Max(0, relativeDesktopSize.X);
            loadingLayer.Height = Math.Max(0, relativeDesktopSize.Y);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Closing is always cancelled, so the window stays open.
            e.Cancel = true;
        }

        protected override async void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            try
            {
                UpdateDesktopCoordinateLayout();
                Program.CurrentApp.RestoreArrangeLayoutAtStartup(this);
                // The load runs once per window and only when not deferred. The flag is set before
                // the first await, so a second render during the load does not start another.
                if (!DeferInitialDesktopItemsLoad && !initialDesktopItemsLoadStarted)
                {
                    initialDesktopItemsLoadStarted = true;
                    // Yielding at Background priority lets pending rendering and input run before
                    // the load begins.
                    await Dispatcher.Yield(DispatcherPriority.Background);
                    await MainViewModel.Instance.LoadShellItemsAsync();
                }
            }
            catch (Exception ex)
            {
                DesktopShellViewModel.WriteArrangeDebugLog("MainView initial arrange load failed type=" + ex.GetType().FullName + ", message=" + ex.Message);
                GeneralHelper.ReportException(ex);
            }
            finally
            {
                // IsArranging is cleared even if the restore or the load fails.
                MainViewModel.Instance.IsArranging = false;
            }
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);

            // Losing activation ends rename mode on every visible item of every shell view.
            foreach (var item in MainViewModel.Instance.ShellViews.SelectMany(x => x.VisibleItems))
            {
                item.IsRenaming = false;
            }
        }
    }
}
