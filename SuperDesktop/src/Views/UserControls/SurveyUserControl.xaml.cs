/*
 * Hosts the survey dialog with its own view model. While loaded, it follows the host window's size
 * to clamp the dialog width and the height of the scrolling body. On unload it unsubscribes and
 * tells the view model that the dialog closed, and Escape runs the close command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SuperDesktop.ViewModels.UserControls;

namespace SuperDesktop.Views.UserControls;

public partial class SurveyUserControl : UserControl
{
    /// <summary>
    /// Captured on load and released on unload, so the SizeChanged subscription lasts only while
    /// the control is in a window.
    /// </summary>
    private Window hostWindow;

    public SurveyUserControl()
    {
        InitializeComponent();
        DataContext = new SurveyUserControlViewModel();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        hostWindow = Window.GetWindow(this);
        if (hostWindow != null)
            hostWindow.SizeChanged += OnHostSizeChanged;

        UpdateDialogBounds();
        Focus();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (hostWindow != null)
            hostWindow.SizeChanged -= OnHostSizeChanged;

        // The view model is notified after the host is released, so close handling runs on every
        // unload.
        hostWindow = null;
        (DataContext as SurveyUserControlViewModel)?.OnDialogClosed();
    }

    private void OnHostSizeChanged(object sender, SizeChangedEventArgs e) => UpdateDialogBounds();

    private void UpdateDialogBounds()
    {
        // Falls back to the work area when there is no host or it has not been measured yet
        // (ActualWidth 0).
        var availableWidth = hostWindow?.ActualWidth > 0
            ? hostWindow.ActualWidth
            : SystemParameters.WorkArea.Width;
        var availableHeight = hostWindow?.ActualHeight > 0
            ? hostWindow.ActualHeight
            : SystemParameters.WorkArea.Height;

        // Example: a host 1000 wide on a 1920 work area gives 1000 - 32 = 968; a 250-wide host
        // gives 218, raised to the floor of 280. Height works the same way: 600 gives 490, with a
        // floor of 160.
        MaxWidth = Math.Max(280, Math.Min(availableWidth, SystemParameters.WorkArea.Width) - 32);
        SurveyBodyScrollViewer.MaxHeight = Math.Max(160, Math.Min(availableHeight, SystemParameters.WorkArea.Height) - 110);
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        base.OnPreviewKeyDown(e);
        // Escape goes through the view model's CloseCommand and is marked handled so it does not
        // travel further.
        if (e.Key == Key.Escape && DataContext is SurveyUserControlViewModel viewModel)
        {
            viewModel.CloseCommand.Execute(null);
            e.Handled = true;
        }
    }
}
