/*
 * Holds online settings that Newtonsoft.Json fills from JSON: nullable category indexes for each
 * wallpaper kind, a default number of tidy days, and A/B test groups per channel.
 * DefaultDesktopTidyDays keeps 3 when the key is absent but becomes null if the JSON gives an
 * explicit null. ABTestGroup has no JsonProperty attributes, so its keys are matched by property
 * name.
 */
using Netpower.AppBase.v2;
using Netpower.Models.App;
using System.Collections.Generic;

namespace SuperDesktop.Models
{
    /// <summary>
    /// AB测试配置 / [2024-12-27] 在线参数响应方式: 动态映射
    /// </summary>
    public sealed class WallpaperOnlineConfig
    {
        /// <summary>
        /// 动态壁纸分类标识
        /// </summary>
        [Newtonsoft.Json.JsonProperty("dynamicCategoryIndex")]
        public int? DynamicCategoryIndex { get; set; }

        /// <summary>
        /// 静态壁纸分类标识
        /// </summary>
        [Newtonsoft.Json.JsonProperty("staticCategoryIndex")]
        public int? StaticCategoryIndex { get; set; }

        /// <summary>
        /// 获取壁纸分类标识
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public int? GetCategoryIndex(WallpaperType type)
        {
            // Every type other than Dynamic falls back to StaticCategoryIndex. The result is null
            // when the matching key was missing from the JSON.
            return type == WallpaperType.Dynamic ? DynamicCategoryIndex : StaticCategoryIndex;
        }
        /// <summary>
        /// 桌面默认整理天数
        /// </summary>
        [Newtonsoft.Json.JsonProperty("defaultDesktopTidyDays")]
        public int? DefaultDesktopTidyDays { get; set; } = 3;
    }

    /// <summary>
    /// AB测试环境分组配置
    /// </summary>
    public sealed class ABTestGroup
    {
        /// <summary>
        /// 分组配置名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 渠道范围: 空或Length=0时适用于所有渠道
        /// </summary>
        public PublishPlatform[] Channels { get; set; }
        /// <summary>
        /// 组名称和分流比例, 分组名称只能为 A B C D
        /// </summary>
        public Dictionary<string, double> Groups { get; set; }

    }
}
