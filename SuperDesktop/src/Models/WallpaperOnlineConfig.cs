/*
 * Reads the window settings for online wallpapers from JSON using camelCase names. Absent category
 * indexes stay null, and GetCategoryIndex picks one by wallpaper type. DefaultDesktopTidyDays
 * starts at 3 and keeps that value when the field is missing, but an explicit null overwrites it.
 */
using Newtonsoft.Json;

namespace SuperDesktop.Models
{
    /// <summary>
    /// 在线壁纸的窗口配置
    /// </summary>
    public sealed class WallpaperOnlineConfig
    {
        /// <summary>
        /// 动态壁纸媒体类型中的分类序号
        /// </summary>
        [JsonProperty("dynamicCategoryIndex")]
        public int? DynamicCategoryIndex { get; set; }

        /// <summary>
        /// 静态壁纸媒体类型中的分类序号
        /// </summary>
        [JsonProperty("staticCategoryIndex")]
        public int? StaticCategoryIndex { get; set; }

        /// <summary>
        /// 根据壁纸类型获取对应分类序号
        /// </summary>
        /// <param name="type">壁纸类型</param>
        public int? GetCategoryIndex(WallpaperType type)
        {
            // Only Dynamic selects the dynamic index; every other type value falls through to the
            // static one.
            return type == WallpaperType.Dynamic ? DynamicCategoryIndex : StaticCategoryIndex;
        }

        /// <summary>
        /// 设置默认的桌面整理时间，单位是天
        /// </summary>
        [JsonProperty("defaultDesktopTidyDays")]
        public int? DefaultDesktopTidyDays { get; set; } = 3;
    }
}
