namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>System cursor identifier (OCR_*).</summary>
public enum SYSTEM_CURSOR_ID : uint
{
}
