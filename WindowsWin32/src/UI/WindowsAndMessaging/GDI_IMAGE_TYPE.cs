namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Image type (IMAGE_*).</summary>
public enum GDI_IMAGE_TYPE : uint
{
}
