/*
 * Fetches a version manifest from object storage and picks the entry for the configured
 * distribution channel. When that entry is newer than the running build, it shows a dialog with
 * the intervening release notes and, if the user accepts, opens that channel's store page. The
 * manifest's last-modified time is kept in a static field, so an unchanged manifest is evaluated
 * only once per process.
 */
using Aliyun.OSS;
using SuperDesktop.Models;
using SuperDesktop.Views;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Windows;

namespace SuperDesktop.Helpers
{
    public static class UpdateChecker
    {
        /// <summary>
        /// Starts at MinValue, so the first call always reads the manifest.
        /// </summary>
        static DateTime lastUpdateTimeUtc = DateTime.MinValue;

        /// <summary>
        /// async void means callers can neither await the check nor observe its failures, which is
        /// why the whole body sits inside one catch.
        /// </summary>
        public static async void CheckUpadte()
        {
            try
            {
            using var obj = await WallpaperHelper.dataSource.GetOssObject("windows-datas", "SuperDesktop/Version.json");
            if (obj == null) return;

            var time = obj.Metadata.LastModified;
            // An unchanged timestamp means this manifest was already handled, so the method
            // returns before reading the stream.
            if (time == lastUpdateTimeUtc) return;

            using var reader = new StreamReader(obj.ResponseStream, Encoding.UTF8);

            string json = await reader.ReadToEndAsync();

            var dataBase = Newtonsoft.Json.JsonConvert.DeserializeObject<VersionDataBase>(json);

            var cv = dataBase.Versions.FirstOrDefault(x => x.Channel == App.Config.DataServicesPlatform);
            // Recorded only after parsing succeeds but before the version comparison. A manifest
            // with no matching channel, or one whose dialog was dismissed, is therefore not shown
            // again in this process until the file changes. A parse failure leaves the old value,
            // so the next call retries.
            lastUpdateTimeUtc = time;
            if (cv != null)
            {
                var ver = new Version(System.Windows.Forms.Application.ProductVersion);
                if (cv.Version > ver)
                {
                    string info = null;

                    // Collects notes newer than the running version, up to and including the
                    // offered one, oldest first. For example, running 1.2.0 with 1.4.0 offered
                    // yields the 1.3.0 and 1.4.0 notes.
                    var infos = dataBase.Infos.Where(x => x.Version > ver && x.Version <= cv.Version)
                        .OrderBy(x => x.Version);
                    if (infos.Any())
                    {
                        // info starts null and string += treats null as empty. When no notes
                        // apply, info stays null and is passed to the dialog that way.
                        info += LanguageHelper.GetResourceValue("L_Ui_WhatIsNew");
                        foreach (var x in infos)
                        {
                            info += $"\r\n\r\n【{x.Version.ToString(3)}】\r\n{x.Info}";
                        }
                    }

                    // Invoke runs the dialog synchronously on the UI dispatcher, because the code
                    // after the awaits may run on another thread.
                    Program.CurrentApp.Dispatcher.Invoke(() =>
                    {
                        MsgBoxDialog dialog = new MsgBoxDialog()
                        {
                            OKText = LanguageHelper.GetResourceValue("L_Ui_GoNow"),
                            CancelText = LanguageHelper.GetResourceValue("L_Ui_RemindMeLater"),
                        };
                        if (dialog.ShowDialog(LanguageHelper.GetResourceValue("L_Ui_ANewVersionIsAvailableOpenThe"), info))
                        {
                            switch (cv.Channel)
                            {
                                case Netpower.Models.App.PublishPlatform.MicrosoftStorePack:
                                    ExplorerHelper.Execute("ms-windows-store://pdp/?productid=PRODUCT_ID");
                                    break;
                                case Netpower.Models.App.PublishPlatform.EvritraStore:
                                    ExplorerHelper.Execute("https://lestore.evritra.com/detail/EVRITRA_STORE_APP_ID");
                                    break;
                                case Netpower.Models.App.PublishPlatform.EvritraRd:
                                case Netpower.Models.App.PublishPlatform.EvritraStoreChinaPack:
                                    ExplorerHelper.Execute("https://lestore.evritra.com/detail/EVRITRA_CHINA_APP_ID");
                                    break;
                                case Netpower.Models.App.PublishPlatform.QQ:
                                    ExplorerHelper.Execute("https://pc.qq.com/detail/16/detail_QQ_APP_ID.html");
                                    break;
                                case Netpower.Models.App.PublishPlatform._360:
                                    ExplorerHelper.Execute("https://baoku.360.cn/soft/show/appid/BAOKU_APP_ID");
                                    break;
                                case Netpower.Models.App.PublishPlatform.BilibiliStore:
                                    break;
                                default:
                                    break;
                            }
                        }
                    });
                }
            }
            }
            catch (Exception ex)
            {
                // Network, parsing and version-format errors are only written to debug output; no
                // retry is scheduled.
                System.Diagnostics.Debug.WriteLine(ex);
            }
        }
    }
}
