/*
 * Describes one skin in a group and loads its preview image. DownloadSkin uses the preview index
 * if one is set, otherwise Subscript, and finds or downloads the picture through ArrangeSkin. It
 * then decodes the picture on the UI dispatcher into PreviewImageSource for binding. Changing
 * PreviewSubscript clears the old image, and a load that finishes after the index has changed is
 * discarded.
 */
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using SuperDesktop.Enums;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SuperDesktop.Helpers;

namespace SuperDesktop.Models
{
    public sealed class GroupSkin : ViewModelBase
    {
        public string ArrangeName { get; set; }
        public string GroupName { get; set; }
        public string ArrangeKey { get; set; }
        public int Subscript { get; set; }

        /// <summary>
        /// 预览图索引(当前预览的)
        /// </summary>
        private int previewSubscript;
        /// <summary>
        /// 预览图索引(当前预览的)
        /// </summary>
        [JsonIgnore]
        public int PreviewSubscript
        {
            get => previewSubscript;
            set
            {
                if (previewSubscript == value) return;
                previewSubscript = value;
                // Clearing here keeps the previous picture from showing while the new one loads;
                // PreviewSubscript itself raises no notification.
                PreviewImageSource = null;
            }
        }
        /// <summary>
        /// 预览图
        /// </summary>
        [JsonIgnore]
        public ImageSource Preview { get; set; }
        /// <summary>
        /// 皮肤
        /// </summary>
        [JsonIgnore]
        public ControlTemplate Skin { get; set; }

        /// <summary>
        /// 应用预览图
        /// </summary>
        private ImageSource _previewImageSource;

        /// <summary>
        /// 应用预览图
        /// </summary>
        [JsonIgnore]
        public ImageSource PreviewImageSource
        {
            get { return _previewImageSource; }
            set
            {
                _previewImageSource = value;
                RaisePropertyChanged("PreviewImageSource");
            }
        }

        public async Task DownloadSkin()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();

            // 0 counts as no preview chosen: PreviewSubscript 0 with Subscript 4 loads picture 4,
            // while PreviewSubscript 2 loads picture 2.
            int subscript = PreviewSubscript > 0 ? PreviewSubscript : Subscript;
            string path = ArrangeSkin.GetSkinPicturesLocalPath(ArrangeSkin.skinDataModel.FirstOrDefault(x => string.Equals(ArrangeKey, x.Key)), SkinEnum.Skin, ArrangeKey, subscript);
            if (!File.Exists(path))
            {
                path = await ArrangeSkin.DownloadSkinsPicturesAsync(ArrangeSkin.skinDataModel.FirstOrDefault(x => string.Equals(ArrangeKey, x.Key)), SkinEnum.Skin, ArrangeKey, subscript);
                // An empty path means the download produced no file; the method returns quietly
                // and PreviewImageSource keeps whatever it held.
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }
            }

            stopwatch.Stop();
            Netpower.Common.NetpowerDev.Logger.Debug(stopwatch.ElapsedMilliseconds,"Debug");

            PreviewImageHelper.Execute(() =>
            {
                try
                {
                    System.Windows.Application.Current.Dispatcher?.Invoke(new Action(() =>
                    {
                        // Recomputes the index on the UI thread; if another preview was chosen in
                        // the meantime, this older result is dropped so it cannot overwrite the
                        // newer one.
                        if ((PreviewSubscript > 0 ? PreviewSubscript : Subscript) != subscript) return;
                        using (FileStream fs = new FileStream(path, FileMode.Open))
                        {
                            var bt = new BitmapImage();

                            bt.BeginInit();
                            // OnLoad decodes the whole image during EndInit, so the using block
                            // can close the file stream right afterwards.
                            bt.CacheOption = BitmapCacheOption.OnLoad;
                            bt.CreateOptions = BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile;
                            bt.StreamSource = fs;
                            bt.EndInit();
                            // Freezing makes the bitmap immutable and usable from any thread.
                            bt.Freeze();
                            PreviewImageSource = bt;
                            RaisePropertyChanged(nameof(PreviewImageSource));
                        }
                    }));
                }
                catch (Exception exception)
                {
                    // Exceptions thrown inside the dispatcher call, such as a missing or locked
                    // file, reach this catch and are only logged.
                    Netpower.Common.NetpowerDev.Logger.Debug(exception.Message, "Debug");
                }
            });
        }
    }
}
