/*
 * Data models for wallpaper snapshots, AI chat sessions and the AI helper's proactive prompts. The
 * snapshot types are plain serializable state, two of them nesting the arrange snapshot. The chat
 * types raise change notifications for bound views, and prompt info is created only through
 * Create.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Netpower.Analysis.Windows;
using SuperDesktop.Helpers;
using SuperDesktop.Mvvm;

namespace SuperDesktop.Models;

/// <summary>
/// 智能排列调整壁纸时保存的旧快照。
/// </summary>
public sealed class ArrangeWallpaperSnapshot
{
    public WallpaperInfo Wallpaper { get; set; }
    public bool AutoSetWallpaperOnStart { get; set; }
    public bool WasApplied { get; set; }
    public WallpaperChangeSource Source { get; set; }
    public SystemWallpaperSnapshot SystemWallpaper { get; set; }
}

/// <summary>
/// Pairs two snapshots of the same arrange type: a current State and a separate ArrangeBackup.
/// </summary>
public sealed class WallpaperPreviewSnapshot
{
    public ArrangeWallpaperSnapshot State { get; set; }
    public ArrangeWallpaperSnapshot ArrangeBackup { get; set; }
}

public sealed class SystemWallpaperSnapshot
{
    public string Path { get; set; }
    public Dictionary<string, string> MonitorWallpapers { get; set; }
    /// <summary>
    /// HasSnapshot is computed, so it is kept out of JSON. A non-null Path counts even when empty,
    /// and so does any monitor entry.
    /// </summary>
    [JsonIgnore]
    internal bool HasSnapshot => Path != null || (MonitorWallpapers?.Count ?? 0) > 0;
    /// <summary>
    /// Blank input never matches. Otherwise the path is compared case-insensitively with Path and
    /// with each per-monitor value, so "C:\W\A.JPG" matches an entry "c:\w\a.jpg".
    /// </summary>
    internal bool ContainsPath(string path) => !string.IsNullOrWhiteSpace(path) && (string.Equals(Path, path, StringComparison.OrdinalIgnoreCase) || (MonitorWallpapers?.Values.Any(value => string.Equals(value, path, StringComparison.OrdinalIgnoreCase)) ?? false));
}

public sealed class AiChatMessage : ViewModelBase
{
    private string content;

    public string Role { get; set; }
    /// <summary>
    /// The getter turns null into empty text, and setting raises a change so bound views update.
    /// </summary>
    public string Content { get => content ?? string.Empty; set => Set(nameof(Content), ref content, value); }
    public string RelatedQuestion { get; set; }
    public bool IsWelcome { get; set; }
}

public sealed class AiChatSession : ViewModelBase
{
    private string title;
    private DateTime updatedAt;

    public string Id { get; set; }
    /// <summary>
    /// Shows the localized new-conversation name until a message with role "user" exists, so a
    /// stored title stays hidden while only non-user messages are present.
    /// </summary>
    public string Title { get => string.IsNullOrWhiteSpace(title) || Messages == null || !Messages.Any(message => message != null && message.Role == "user") ? LanguageHelper.GetResourceValue("L_AiNewConversation") : title; set => Set(nameof(Title), ref title, value); }
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Also notifies UpdatedAtText, which is derived from this value.
    /// </summary>
    public DateTime UpdatedAt { get => updatedAt; set { Set(nameof(UpdatedAt), ref updatedAt, value); RaisePropertyChanged(nameof(UpdatedAtText)); } }
    /// <summary>
    /// Shows month-day and 24-hour time, without the year.
    /// </summary>
    public string UpdatedAtText => UpdatedAt.ToString("MM-dd HH:mm");
    public ObservableCollection<AiChatMessage> Messages { get; set; } = new();
}

public sealed class AiProactivePromptInfo
{
    public AiProactivePromptType Type { get; private set; }
    public string Message { get; private set; }
    public string ButtonText { get; private set; }

    /// <summary>
    /// The constructor is private, so instances come only from Create.
    /// </summary>
    private AiProactivePromptInfo(AiProactivePromptType type, string message, string buttonText)
    {
        Type = type;
        Message = message;
        ButtonText = buttonText;
    }

    public static AiProactivePromptInfo Create(AiProactivePromptType type)
    {
        // Each of the five types maps to a message key and a button key, with built-in Chinese
        // text if a key yields blank. Any other value returns null, which callers must handle.
        switch (type)
        {
            case AiProactivePromptType.FirstOpenGreeting: return new AiProactivePromptInfo(type, GetText("AiPromptFirstOpenGreetingMessage", "你好呀，我是AI助手，有什么想要知道的可以问问我。"), GetText("AiPromptFirstOpenGreetingButton", "知道了"));
            case AiProactivePromptType.DesktopArrange: return new AiProactivePromptInfo(type, GetText("AiPromptDesktopArrangeMessage", "桌面有点挤啦，要不要帮您一键整理得清爽一点？"), GetText("AiPromptDesktopArrangeButton", "试试整理"));
            case AiProactivePromptType.Wallpaper: return new AiProactivePromptInfo(type, GetText("AiPromptWallpaperMessage", "这张壁纸陪您很久啦~ 要不要换个新的心情？"), GetText("AiPromptWallpaperButton", "换一张"));
            case AiProactivePromptType.FeatureDiscovery: return new AiProactivePromptInfo(type, GetText("AiPromptFeatureDiscoveryMessage", "把待办事项放到桌面上，今天要做什么一眼就能看到。"), GetText("AiPromptFeatureDiscoveryButton", "试一试"));
            case AiProactivePromptType.EyeCare: return new AiProactivePromptInfo(type, GetText("AiPromptEyeCareMessage", "长时间看屏幕有点累？开启护眼模式，让屏幕显示更柔和。"), GetText("AiPromptEyeCareButton", "开启护眼"));
            default: return null;
        }
    }

    private static string GetText(string key, string fallback)
    {
        string value = LanguageHelper.GetResourceValue(key);
        // Falls back when the resource is null, empty or whitespace.
        return string.IsNullOrWhiteSpace(value) ? fallback : value;
    }
}
