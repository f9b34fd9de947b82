namespace SuperDesktop.Enums;

/// <summary>
/// Screen resolution classes in ascending order; ResolutionHelper compares them by number.
/// </summary>
public enum ResolutionType { _360P, _720P, _1080P, _2K, _4K }

/// <summary>
/// Which skin picture is meant: the preview or the full skin.
/// </summary>
public enum SkinEnum { SkinPreview, Skin }

/// <summary>
/// Sort orders of the wallpaper list.
/// </summary>
public enum WallpaperSortType { Comprehensive, Hot, CreatTime }
