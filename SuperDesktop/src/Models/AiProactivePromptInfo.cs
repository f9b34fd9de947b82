/*
 * Builds the wording for one kind of proactive AI prompt. Create matches the prompt type to a
 * message and a button label, reads each through GetText, and hands them to the private
 * constructor. GetText uses the localized resource, or the built-in Chinese text if the resource
 * is missing. Properties have private setters, so an instance does not change after creation. A
 * type not covered by the switch yields null, which callers have to check for.
 */
using SuperDesktop.Helpers;
using System;

namespace SuperDesktop.Models
{
    /// <summary>
    /// AI 自主提示内容信息
    /// </summary>
    public sealed class AiProactivePromptInfo
    {
        /// <summary>
        /// 提示类型
        /// </summary>
        public AiProactivePromptType Type { get; private set; }

        /// <summary>
        /// AI 提示文案
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// 行动按钮文案
        /// </summary>
        public string ButtonText { get; private set; }

        /// <summary>
        /// Private, so every instance comes from Create with both texts already resolved.
        /// </summary>
        private AiProactivePromptInfo(AiProactivePromptType type, string message, string buttonText)
        {
            Type = type;
            Message = message;
            ButtonText = buttonText;
        }

        /// <summary>
        /// 根据提示类型创建提示内容，资源缺失时使用降级文案。
        /// </summary>
        /// <param name="type">提示类型</param>
        public static AiProactivePromptInfo Create(AiProactivePromptType type)
        {
            // Each case reads a resource key pair named after the type, one ending in Message and
            // one in Button, and each pair has its own fallback text.
            switch (type)
            {
                case AiProactivePromptType.FirstOpenGreeting:
                    return new AiProactivePromptInfo(type, GetText("AiPromptFirstOpenGreetingMessage", "你好呀，我是AI助手，有什么想要知道的可以问问我。"), GetText("AiPromptFirstOpenGreetingButton", "知道了"));
                case AiProactivePromptType.DesktopArrange:
                    return new AiProactivePromptInfo(type, GetText("AiPromptDesktopArrangeMessage", "桌面有点挤啦，要不要帮您一键整理得清爽一点？"), GetText("AiPromptDesktopArrangeButton", "试试整理"));
                case AiProactivePromptType.Wallpaper:
                    return new AiProactivePromptInfo(type, GetText("AiPromptWallpaperMessage", "这张壁纸陪您很久啦~ 要不要换个新的心情？"), GetText("AiPromptWallpaperButton", "换一张"));
                case AiProactivePromptType.FeatureDiscovery:
                    return new AiProactivePromptInfo(type, GetText("AiPromptFeatureDiscoveryMessage", "把待办事项放到桌面上，今天要做什么一眼就能看到。"), GetText("AiPromptFeatureDiscoveryButton", "试一试"));
                case AiProactivePromptType.EyeCare:
                    return new AiProactivePromptInfo(type, GetText("AiPromptEyeCareMessage", "长时间看屏幕有点累？开启护眼模式，让屏幕显示更柔和。"), GetText("AiPromptEyeCareButton", "开启护眼"));
                default:
                    // Any other enum value, including one added later, returns null rather than
                    // throwing.
                    return null;
            }
        }

        /// <summary>
        /// 读取本地化文案，资源缺失时返回降级文案。
        /// </summary>
        /// <param name="key">资源 key</param>
        /// <param name="fallback">降级文案</param>
        private static string GetText(string key, string fallback)
        {
            // Whitespace-only resources also count as missing: a key that resolves to "" or " "
            // gives the fallback text.
            string text = LanguageHelper.GetResourceValue(key);
            return string.IsNullOrWhiteSpace(text) ? fallback : text;
        }
    }
}
