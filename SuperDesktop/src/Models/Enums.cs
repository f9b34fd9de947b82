namespace SuperDesktop.Models;

public enum WallpaperType { Static, Dynamic }

/// <summary>
/// What set the current wallpaper.
/// </summary>
public enum WallpaperChangeSource { Unknown, User, Arrange }

public enum AiProactivePromptType { FirstOpenGreeting, DesktopArrange, Wallpaper, FeatureDiscovery, EyeCare, Widget = FeatureDiscovery }

/// <summary>
/// Kinds of arrange rules, in the order RuleTypeNameConverter lists them.
/// </summary>
public enum RuleType { Folder, Shortcut, Document, Image, Video, Audio, Compressed, Other, Extensons, Keywords }

public enum SortMode { DisplayName, FileSize, FileType, ModifiedTime }

public enum OsType { Win7, Win10OrLater }

public enum EyeCareMode { Always, Scheduled }

/// <summary>
/// Wallpaper video frame sizes in ascending order; WallpaperResolutionSelector compares them by number.
/// </summary>
public enum ResolutionSize { _360P, _720P, _1080P, _2K, _4K }

/// <summary>
/// Step of a popup's schedule: shown the first time, then every 7, 14 or 30 days.
/// </summary>
public enum PopupState { FirstTime, SevenDays, FourteenDays, ThirtyDays }

public enum LoginQrcodeState { }

public enum NetworkError { Normal, EvritraAuth, AliOssOverTime }
