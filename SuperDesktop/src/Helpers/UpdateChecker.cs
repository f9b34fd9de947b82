/*
 * Fetches a version list from an OSS bucket, decides whether the running build is out of date and
 * offers the user the matching store page. The object's LastModified time is kept in a static
 * field, so a repeat check on an unchanged file returns early. The JSON gives one version entry
 * per channel and a list of release notes. The entry for App.Config.DataServicesPlatform is
 * compared with Application.ProductVersion, and notes are gathered for every version in between.
 * The dialog and the store launch run on the app's dispatcher. The method is async void, so it
 * logs its own exceptions.
 */
using Aliyun.OSS;
using Netpower.Models;
using Newtonsoft.Json;
using SuperDesktop.Models;
using SuperDesktop.Views;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace SuperDesktop.Helpers
{
    public static class UpdateChecker
    {
        /// <summary>
        /// Holds the last processed modification time for the life of the process. The starting
        /// MinValue makes sure the first fetch is always handled.
        /// </summary>
        static DateTime lastUpdateTimeUtc = DateTime.MinValue;

        public static async void CheckUpadte()
        {
            try
            {
                // A null object means the file could not be fetched, and nothing else happens on this
                // check.
                using var obj = await WallpaperHelper.dataSource.GetOssObject("windows-datas", "SuperDesktop/Version.json");
                if (obj != null)
                {
                    var time = obj.Metadata.LastModified;
                    // 时间与上次相同时，表示文件未更改，跳过
                    if (time == lastUpdateTimeUtc) return;
                    using var reader = new StreamReader(obj.ResponseStream, Encoding.UTF8);
                    var json = await reader.ReadToEndAsync();
                    var dataBase = JsonConvert.DeserializeObject<VersionDataBase>(json);
                    // Takes the first entry for the configured channel. If there is none, no prompt is
                    // shown.
                    var cv = dataBase.Versions.FirstOrDefault(x => x.Channel == App.Config.DataServicesPlatform);
                    lastUpdateTimeUtc = time;
                    if (cv != null)
                    {
                        var ver = new Version(Application.ProductVersion);
                        if (cv.Version > ver)
                        {
                            // The note stays null when no release notes fall in range, and the dialog
                            // then gets a null detail text. Using += on a null string treats it as
                            // empty.
                            string note = null;
                            // The range is from just above the running version up to and including the
                            // target. For example, running 2.1.0 with target 2.3.0 and notes for
                            // 2.1.0, 2.2.0, 2.3.0 and 2.4.0 keeps only 2.2.0 and 2.3.0, in ascending
                            // order.
                            var infos = dataBase.Infos.Where(x => x.Version > ver && x.Version <= cv.Version).OrderBy(x => x.Version);
                            if (infos.Any())
                            {
                                note += LanguageHelper.GetResourceValue("L_Ui_WhatIsNew");
                                foreach (var info in infos)
                                {
                                    // ToString(3) prints major.minor.build. Each note starts after a
                                    // blank line with its version in brackets.
                                    note += "\r\n\r\n【" + info.Version.ToString(3) + "】\r\n" + info.Info;
                                }
                            }

                            // The await continuations may run off the UI thread, so the WPF dialog is
                            // created through the dispatcher. Invoke blocks until the user closes it.
                            Program.CurrentApp.Dispatcher.Invoke(() =>
                            {
                                MsgBoxDialog dialog = new MsgBoxDialog
                                {
                                    OKText = LanguageHelper.GetResourceValue("L_Ui_GoNow"),
                                    CancelText = LanguageHelper.GetResourceValue("L_Ui_RemindMeLater"),
                                };
                                // True means the user chose the "go now" button. Any other close does
                                // nothing.
                                bool result = dialog.ShowDialog(LanguageHelper.GetResourceValue("L_Ui_ANewVersionIsAvailableOpenThe"),note);
                                if (result)
                                {
                                    // cv.Channel equals the configured channel, because it was
                                    // selected by that value.
                                    switch (cv.Channel)
                                    {
                                        case Netpower.Models.App.PublishPlatform.MicrosoftStore:
                                            ExplorerHelper.Execute("ms-windows-store://pdp/?productid=YOUR_STORE_PRODUCT_ID", null);
                                            break;
                                        case Netpower.Models.App.PublishPlatform.EvritraStoreEn:
                                            ExplorerHelper.Execute("https://lestore.evritra.com/detail/YOUR_EVRITRA_APP_ID_EN", null);
                                            break;
                                        case Netpower.Models.App.PublishPlatform.EvritraStore:
                                        // Both of these channels open the same store page.
                                        case Netpower.Models.App.PublishPlatform.EvritraStore3rd:
                                            ExplorerHelper.Execute("https://lestore.evritra.com/detail/YOUR_EVRITRA_APP_ID", null);
                                            break;
                                        case Netpower.Models.App.PublishPlatform.TencentStore:
                                            ExplorerHelper.Execute("https://pc.qq.com/detail/16/detail_YOUR_TENCENT_APP_ID.html", null);
                                            break;
                                        case Netpower.Models.App.PublishPlatform.Qh360Store:
                                            ExplorerHelper.Execute("https://baoku.360.cn/soft/show/appid/YOUR_360_APP_ID", null);
                                            break;
                                        // Other channels have no store page, so a confirmed dialog
                                        // opens nothing.
                                        default:
                                            break;
                                    }
                                }
                            });
                    }

                }
            }
            }
            catch (Exception ex)
            {
                Netpower.Common.NetpowerDev.Logger.Debug(ex.Message);
            }
        }
    }
}
