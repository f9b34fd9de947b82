/*
 * Helpers for the WebView2 browser controls. IsRuntimeInstalled tells whether the WebView2
 * runtime is on the machine, so callers can show a tip or fall back to another browser.
 * EnsureTempDataEnvAsync initializes a control with an environment whose user data folder is in
 * the temp folder: by default WebView2 keeps its data beside the executable, which may not be
 * writable. All controls share one environment, as WebView2 requires of one user data folder in
 * one process.
 */
using System.IO;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace SuperDesktop.Helpers
{
    public static class WebView2Helper
    {
        /// <summary>
        /// Browser data (cache, cookies) of all WebView2 controls.
        /// </summary>
        private static readonly string TempDataFolder = Path.Combine(Path.GetTempPath(), "SuperDesktop", "WebView2");

        /// <summary>
        /// Created on the first call of EnsureTempDataEnvAsync and reused by later ones.
        /// </summary>
        private static Task<CoreWebView2Environment> tempDataEnvTask;

        public static bool IsRuntimeInstalled()
        {
            try
            {
                // Null browserExecutableFolder looks for the installed Evergreen runtime.
                return !string.IsNullOrEmpty(CoreWebView2Environment.GetAvailableBrowserVersionString());
            }
            catch (WebView2RuntimeNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// After this completes, webView.CoreWebView2 is set.
        /// </summary>
        public static async Task EnsureTempDataEnvAsync(WebView2 webView)
        {
            tempDataEnvTask ??= CoreWebView2Environment.CreateAsync(null, TempDataFolder);
            CoreWebView2Environment environment = await tempDataEnvTask;
            await webView.EnsureCoreWebView2Async(environment);
        }
    }
}
