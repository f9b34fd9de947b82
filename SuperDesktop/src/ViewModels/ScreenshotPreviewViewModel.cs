/*
 * Holds the screenshot preview page's list of image paths, which RefreshScreenshotImagePaths
 * rebuilds from ScreenshotUrlReader; the list is excluded from JSON and the page name comes from
 * the skinned base view model.
 */
using System.Collections.ObjectModel;
using SuperDesktop.Helpers;
using Newtonsoft.Json;

namespace SuperDesktop.ViewModels
{
    /// <summary>
    /// 截图预览视图模型。
    /// </summary>
    public sealed class ScreenshotPreviewViewModel : SkinViewModelBase
    {
        /// <summary>
        /// 截图图片文件路径集合。
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<string> ScreenshotImagePaths { get; } =
            new ObservableCollection<string>();

        /// <summary>
        /// 初始化截图预览视图模型。
        /// </summary>
        public ScreenshotPreviewViewModel()
        {
            PageName = "截图预览";
        }

        /// <summary>
        /// 刷新截图图片文件路径。
        /// </summary>
        public void RefreshScreenshotImagePaths()
        {
            // Clearing first makes a refresh replace the list rather than append duplicates of
            // paths already shown.
            ScreenshotImagePaths.Clear();
            foreach (var path in ScreenshotUrlReader.GetScreenshotImagePaths())
                ScreenshotImagePaths.Add(path);
        }
    }
}
