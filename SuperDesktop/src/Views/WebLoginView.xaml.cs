/*
 * Hosts a web login page inside a rounded border, using WebView2 or the WinForms WebBrowser. The
 * choice is made the first time the view becomes visible after Loaded. WebView2 is used when
 * compatibility mode is off and its runtime is installed. The view's visibility is bound to the
 * view model's Visible property. Both browsers cancel navigation to the success URL and follow the
 * view model's LoginUrl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using Microsoft.Web.WebView2.Wpf;
using SuperDesktop.Helpers;
using SuperDesktop.Interop;
using SuperDesktop.ViewModels;
using WebBrowser = System.Windows.Forms.WebBrowser;

namespace SuperDesktop.Views;

/// <summary>
/// WebLoginView.xaml 的交互逻辑
/// </summary>
public sealed partial class WebLoginView
{
    private WebLoginViewModel ViewModel => (WebLoginViewModel)DataContext;
    public WebLoginView()
    {
        InitializeComponent();
        // Only Loaded sets this flag, and the first visible change clears it. The browser is
        // therefore created once, after the visibility binding exists.
        bool isFirstShow = false;
        Loaded += (sender, e) =>
        {
            System.Windows.Data.Binding binding = new System.Windows.Data.Binding("Visible")
            {
                Source = ViewModel,
                Converter = new System.Windows.Controls.BooleanToVisibilityConverter()
            };
            SetBinding(VisibilityProperty, binding);
            isFirstShow = true;
        };
        IsVisibleChanged += (sender, e) =>
        {
            if (IsVisible & isFirstShow)
            {
                isFirstShow = false;
                if (!App.Config.WebCompatibilityMode && WebView2Helper.IsRuntimeInstalled())
                {
                    AddWebView2();
                }
                else
                {
                    AddWebBrowser();
                }
            }
        };
    }

    private async void AddWebView2()
    {
        WebView2 webView2 = new WebView2();
        border.Child = webView2;
        // The environment must be ready before CoreWebView2 is touched on the next line.
        await WebView2Helper.EnsureTempDataEnvAsync(webView2);
        webView2.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
        // At 150% display scaling, TransformFromDevice.M22 is about 0.667, so the page is zoomed
        // by that factor.
        webView2.ZoomFactor = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.M22;
        SetCornerRadius(webView2, 8);
        webView2.NavigationStarting += (sender, e) =>
        {
            Uri uri = new Uri(e.Uri);
            if (uri.OriginalString.Contains(ViewModel.SuccessUrl))
            {
                // 这里不能立即执行关闭操作，因为QH360SDK的登录状态还未被刷新，只是浏览器页面已经具备登录状态，
                // 这样会导致用户执行其他操作后跳出再次进入无需再次登录的情况。
                // 等到QH360SDK的登录状态被刷新后会自动关闭该界面。
                e.Cancel = true;
            }
        };
        // A null LoginUrl shows a blank page instead of failing to navigate.
        webView2.SetBinding(WebView2.SourceProperty, new System.Windows.Data.Binding(nameof(ViewModel.LoginUrl))
        {
            Source = ViewModel,
            Mode = BindingMode.OneWay,
            TargetNullValue = "about:blank"
        });
    }

    private void AddWebBrowser()
    {
        WindowsFormsHost host = new WindowsFormsHost();
        border.Child = host;
        WebBrowser browser = new WebBrowser()
        {
            Dock = DockStyle.Fill,
            AllowWebBrowserDrop = false,
            IsWebBrowserContextMenuEnabled = false,
            ScriptErrorsSuppressed = true,
        };
        host.Child = browser;
        // Forces a layout pass so the host has a real size before the corner region is computed
        // from it.
        UpdateLayout();
        SetCornerRadius(host, 8);
        browser.Navigating += (sender, e) =>
        {
            if (e.Url.OriginalString.Contains(ViewModel.SuccessUrl))
            {
                // 这里不能立即执行关闭操作，因为QH360SDK的登录状态还未被刷新，只是浏览器页面已经具备登录状态，
                // 这样会导致用户执行其他操作后跳出再次进入无需再次登录的情况。
                // 等到QH360SDK的登录状态被刷新后会自动关闭该界面。
                e.Cancel = true;
            }
        };
        browser.Navigated += (sender, e) =>
        {
            // TransformToDevice.M22 is the display scale, so 150% scaling gives "zoom:150%;".
            int zoom = (int)(PresentationSource.FromVisual(host).CompositionTarget.TransformToDevice.M22 * 100);
            browser.Document.Body.Style = string.Format("zoom:{0}%;", zoom);

            if (e.Url.OriginalString.Contains(ViewModel.SuccessUrl))
            {
                // After the success page loads, the browser's authentication cache is cleared.
                browser.Document.ExecCommand("ClearAuthenticationCache", false, null);
            }
        };
        // WebBrowser has no bindable source, so it follows LoginUrl changes through
        // PropertyChanged and skips a disposed browser.
        ViewModel.PropertyChanged += (sender, e) =>
        {
            if (e.PropertyName == nameof(ViewModel.LoginUrl))
            {
                if (browser is not null && !browser.IsDisposed)
                    browser.Navigate(ViewModel.LoginUrl);
            }
        };
        if (ViewModel.LoginUrl is not null)
            browser.Navigate(ViewModel.LoginUrl);
    }

    /// <summary>
    /// Clips the host's window to a rounded rectangle in device pixels. A 400×300 host at 125%
    /// scaling becomes a 500×375 region. By the Win32 rule, the system owns the region once
    /// SetWindowRgn succeeds, so the code deletes it only when the call fails.
    /// </summary>
    private static void SetCornerRadius(HwndHost host, int cornerRadius)
    {
        var transform = PresentationSource.FromVisual(host).CompositionTarget.TransformToDevice;
        int width = (int)(host.ActualWidth * transform.M11);
        int height = (int)(host.ActualHeight * transform.M22);
        nint hRgn = Gdi32.CreateRoundRectRgn(0, 0, width, height, cornerRadius, cornerRadius);
        if (User32.SetWindowRgn(host.Handle, hRgn, true) == 0)
            Gdi32.DeleteObject(hRgn);
    }
}
