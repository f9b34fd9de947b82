/*
 * Supplies localized UI strings for navigation, customization and wallpaper-category labels by
 * looking each one up through LanguageHelper.GetResourceValue under a fixed resource key, and
 * converts a category label received as text into the resource key used for that lookup.
 */
using Newtonsoft.Json;
using System;

namespace SuperDesktop.Helpers
{
    public class StaticTextLoader
    {
        /// <summary>
        /// Each property is expression-bodied, so every read performs a fresh resource lookup;
        /// nothing is cached in this class.
        /// </summary>
        public static string Home => LanguageHelper.GetResourceValue("L_FrontPage");
        public static string Newest => LanguageHelper.GetResourceValue("L_Latest");

        public static string Theme => LanguageHelper.GetResourceValue("L_Theme");
        public static string Mouse => LanguageHelper.GetResourceValue("L_Mouse");
        public static string TaskBar => LanguageHelper.GetResourceValue("L_Taskbar");

        public static string StartMenu => LanguageHelper.GetResourceValue("L_StartMenu");
        public static string DesktopIcons => LanguageHelper.GetResourceValue("L_DesktopIcon");

        public static string Anime => LanguageHelper.GetResourceValue("L_Anime");
        public static string Beauty => LanguageHelper.GetResourceValue("L_Beauty");
        public static string Scenery => LanguageHelper.GetResourceValue("L_Landscape");

        public static string Pets => LanguageHelper.GetResourceValue("L_CutePet");
        public static string SciFi => LanguageHelper.GetResourceValue("L_ScienceFiction");

        public static string Fresh => LanguageHelper.GetResourceValue("L_Fresh");
        public static string Funny => LanguageHelper.GetResourceValue("L_Hobby");
        public static string Others => LanguageHelper.GetResourceValue("L_Other");

        public static string Recommended => LanguageHelper.GetResourceValue("L_Recommend");

        public static string GetKey(string key)
        {
            // Matching is exact and case-sensitive. Any label not listed, including null or "ai"
            // in lower case, falls to the discard arm and throws InvalidOperationException, so
            // callers must pass only these labels. Several keys here, such as L_Game or L_AI, have
            // no matching property above.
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
                _ => throw new System.InvalidOperationException(),
            };
        }
    }
}
