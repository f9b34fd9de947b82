/*
 * A skin entry whose JSON uses the one-letter keys n, k, w and c.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SuperDesktop.Models
{
    /// <summary>
    /// 皮肤数据的本地JSON配置类
    /// </summary>
    public class SkinDataModel
    {
        /// <summary>
        /// 皮肤名称
        /// </summary>
        [JsonProperty("n")]
        public string Name { get; set; }

        /// <summary>
        /// 皮肤的Key(唯一标识)
        /// </summary>
        [JsonProperty("k")]
        public string Key { get; set; }

        /// <summary>
        /// 壁纸路径
        /// </summary>
        [JsonProperty("w")]
        public string Wallpaper { get; set; }

        /// <summary>
        /// 皮肤各种东西的数量
        /// </summary>
        [JsonProperty("c")]
        public List<string> SkinCount { get; set; }
    }
}
