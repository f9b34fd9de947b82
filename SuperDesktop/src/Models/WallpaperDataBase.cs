/*
 * The online wallpaper catalogue as its JSON gives it: every wallpaper, and the category names of
 * the static and dynamic lists. WallpaperInfo.Category indexes into the list of its type.
 */
using System.Collections.Generic;

namespace SuperDesktop.Models
{
    /// <summary>
    /// 在线壁纸数据库
    /// </summary>
    public class WallpaperDataBase
    {
        public List<WallpaperInfo> WallpaperInfos { get; set; } = new List<WallpaperInfo>();

        /// <summary>
        /// 静态壁纸的分类名称，序号即 WallpaperInfo.Category
        /// </summary>
        public List<string> StaticCategories { get; set; } = new List<string>();

        /// <summary>
        /// 动态壁纸的分类名称，序号即 WallpaperInfo.Category
        /// </summary>
        public List<string> DynamicCategories { get; set; } = new List<string>();
    }
}
