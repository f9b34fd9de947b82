/*
 * Shows a small tip window in the bottom-right corner of the work area. It closes from its own
 * close button or when the shared wallpaper-tip view model raises CloseCommand, and it detaches
 * that handler once the window has closed.
 */
using System.Windows;

namespace SuperDesktop.Views;

/// <summary>
/// WallPaperTipWin.xaml 的交互逻辑
/// </summary>
public partial class WallPaperTipWin:Window
{
    public WallPaperTipWin()
    {
        InitializeComponent();

    }
    private void Close_Click(object sender, RoutedEventArgs e)
    {
        base.Close();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        System.Windows.Rect workArea = System.Windows.SystemParameters.WorkArea;
        // Subtracting the window's own size from the work area's right and bottom edges puts the
        // window flush against that corner.
        this.Left = workArea.Right - this.Width;
        this.Top = workArea.Bottom - this.Height;
        // Removing the handler before adding it keeps a single subscription if Loaded fires more
        // than once.
        ViewModels.ViewModelLocator.Instance.WallPaperTipViewModel.CloseCommand -= OnClosed;
        ViewModels.ViewModelLocator.Instance.WallPaperTipViewModel.CloseCommand += OnClosed;
    }

    private void OnClosed()
    {
        base.Close();
    }

    protected override void OnClosed(System.EventArgs e)
    {
        ViewModels.ViewModelLocator.Instance.WallPaperTipViewModel.CloseCommand -= OnClosed;
        base.OnClosed(e);
    }
}
