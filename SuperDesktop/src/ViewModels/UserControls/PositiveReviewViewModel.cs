/*
 * Backs the store-review dialog that offers membership for a positive rating. Constructing it
 * marks the user as already asked. Each button logs a click, sets Result and fires CloseAction for
 * the hosting dialog. The review button first asks the Store for its in-app rating prompt and
 * falls back to the Store's review page, while the close button also shuts the app down.
 */
using System;
using System.Diagnostics;
using SuperDesktop.Interop;
using HandyControl.Tools.Extension;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.Mvvm;
using Windows.Services.Store;

namespace SuperDesktop.ViewModels.UserControls;

public class PositiveReviewViewModel : ViewModelBase, IDialogResultable<bool>
{
    /// <summary>
    /// 有点毒鸡汤
    /// </summary>
    public RelayCommand RoastCommand { get; }
    /// <summary>
    /// 份太鸡汤了
    /// </summary>
    public RelayCommand EncourageCommand { get; }

    public RelayCommand CloseCommand { get; }
    public bool Result { get; set; }

    public Action CloseAction { get; set; }

    public PositiveReviewViewModel()
    {
        RoastCommand = new RelayCommand(OnRoast);
        EncourageCommand = new RelayCommand(OnEncourage);
        CloseCommand = new RelayCommand(OnClose);
        // This is set at construction, so the prompt counts as shown even if the user dismisses it
        // at once.
        App.Config.IsScored = true;
        ConfigBackup.Instance.IsScoredBackup = App.Config.IsScored;
    }

    private void OnClose()
    {
        GeneralHelper.ReportButtonClickEvent("好评领会员页面", "关闭");
        Result = false;
        CloseAction?.Invoke();
        Program.CurrentApp.Shutdown();
    }

    private void OnRoast()
    {
        GeneralHelper.ReportButtonClickEvent("好评领会员页面", "关闭");
        Result = false;
        CloseAction?.Invoke();
    }

    private async void OnEncourage()
    {
        GeneralHelper.ReportButtonClickEvent("好评领会员页面", "去反馈");
        try
        {
            StoreContext context = StoreContext.GetDefault();
            // A desktop app must bind StoreContext to an owner window before Store UI can appear,
            // so the home view's window handle is used here.
            var hwnd = new System.Windows.Interop.WindowInteropHelper(Program.CurrentApp.homeView).Handle;
            ((IInitializeWithWindow)(object)context).Initialize(hwnd);
            StoreRateAndReviewResult result = await context.RequestRateAndReviewAppAsync();

             // Only the two error statuses fall back to the review page. A cancelled or completed
             // prompt does not, and Result is true either way.
             if (result.Status == StoreRateAndReviewStatus.Error || result.Status == StoreRateAndReviewStatus.NetworkError)
            {
                OpenUrl("ms-windows-store://review/?productid=YOUR_STORE_PRODUCT_ID");
            }
        }
        catch
        {
            OpenUrl("ms-windows-store://review/?productid=YOUR_STORE_PRODUCT_ID");
        }

        Result = true;
        CloseAction?.Invoke();
    }

    public static void OpenUrl(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return;
        }
        using Process process = new Process();
        // Shell execute, off by default on .NET, sends the ms-windows-store URI to its registered
        // handler.
        process.StartInfo = new ProcessStartInfo(url) { UseShellExecute = true };
        process.Start();
    }
}
