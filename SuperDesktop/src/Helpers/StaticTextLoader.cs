/*
 * Exposes localized labels for the fixed content categories and maps stored Chinese category names
 * to their resource keys. Each property calls LanguageHelper.GetResourceValue on every read and
 * caches nothing, so a label read after a language switch comes back in the new language. GetKey
 * takes category names stored as plain text, which older static content used, and returns the
 * resource key for them. Callers can then pass that key to LanguageHelper to get the localized
 * name.
 */
using System;

namespace SuperDesktop.Helpers
{
    /// <summary>
    /// 固定栏目文本加载器，使用 此加载器加载的栏目文本，旧版本静态内容的明文
    /// </summary>
    public class StaticTextLoader
    {
        /// <summary>
        /// 首页
        /// </summary>
        public static string Home
        {
            // No backing field, so the lookup runs again on each access and follows the language
            // active at that moment.
            get { return LanguageHelper.GetResourceValue("L_FrontPage"); }
        }
        /// <summary>
        /// 最新
        /// </summary>
        public static string Newest
        {
            get { return LanguageHelper.GetResourceValue("L_Latest"); }
        }
        /// <summary>
        /// 推荐
        /// </summary>
        public static string Recommended
        {
            get { return LanguageHelper.GetResourceValue("L_Recommend"); }
        }
        /// <summary>
        /// 主题
        /// </summary>
        public static string Theme
        {
            get { return LanguageHelper.GetResourceValue("L_Theme"); }
        }
        /// <summary>
        /// 鼠标
        /// </summary>
        public static string Mouse
        {
            get { return LanguageHelper.GetResourceValue("L_Mouse"); }
        }

        /// <summary>
        /// 任务栏
        /// </summary>
        public static string TaskBar
        {
            get { return LanguageHelper.GetResourceValue("L_Taskbar"); }
        }
        /// <summary>
        /// 开始菜单
        /// </summary>
        public static string StartMenu
        {
            get { return LanguageHelper.GetResourceValue("L_StartMenu"); }
        }

        /// <summary>
        /// 桌面图标
        /// </summary>
        public static string DesktopIcons
        {
            get { return LanguageHelper.GetResourceValue("L_DesktopIcon"); }
        }

        /// <summary>
        /// 动漫
        /// </summary>
        public static string Anime
        {
            get { return LanguageHelper.GetResourceValue("L_Anime"); }
        }
        /// <summary>
        /// 美女
        /// </summary>
        public static string Beauty
        {
            get { return LanguageHelper.GetResourceValue("L_Beauty"); }
        }
        /// <summary>
        /// 风景
        /// </summary>
        public static string Scenery
        {
            get { return LanguageHelper.GetResourceValue("L_Landscape"); }
        }
        /// <summary>
        /// 萌宠
        /// </summary>
        public static string Pets
        {
            get { return LanguageHelper.GetResourceValue("L_CutePet"); }
        }
        /// <summary>
        /// 科幻
        /// </summary>
        public static string SciFi
        {
            get { return LanguageHelper.GetResourceValue("L_ScienceFiction"); }
        }
        /// <summary>
        /// 清新
        /// </summary>
        public static string Fresh
        {
            get { return LanguageHelper.GetResourceValue("L_Fresh"); }
        }

        /// <summary>
        /// 趣味
        /// </summary>
        public static string Funny
        {
            // The key here is L_Hobby, the same key GetKey returns for "趣味", so both paths give
            // the same localized text.
            get { return LanguageHelper.GetResourceValue("L_Hobby"); }
        }

        /// <summary>
        /// 其他
        /// </summary>
        public static string Others
        {
            get { return LanguageHelper.GetResourceValue("L_Other"); }
        }




        /// <summary>
        /// 获取静态资源key的静态方法
        /// </summary>
        public static string GetKey(string key)
        {
            // Matching is exact and case-sensitive. Null or any name not listed throws
            // InvalidOperationException, so callers must pass only these names. Some keys here,
            // such as L_Game, L_Hottest and L_AI, have no matching property above. Some
            // properties, such as Home and Theme, have no entry here.
            return key switch
            {
                "动漫" => "L_Anime",
                "美女" => "L_Beauty",
                "风景" => "L_Landscape",
                "萌宠" => "L_CutePet",
                "科幻" => "L_ScienceFiction",
                "清新" => "L_Fresh",
                "趣味" => "L_Hobby",
                "其他" => "L_Other",
                "游戏" => "L_Game",
                "护眼" => "L_EyeProtection",
                "推荐" => "L_Recommend",
                "最热" => "L_Hottest",
                "最新" => "L_Latest",
                "动态" => "L_Dynamic",
                "静态" => "L_Static",
                "AI" => "L_AI",
                _ => throw new InvalidOperationException()
            };
        }
    }
}
