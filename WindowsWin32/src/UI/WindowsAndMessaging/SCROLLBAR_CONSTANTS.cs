namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Scroll bar type (SB_*).</summary>
public enum SCROLLBAR_CONSTANTS : int
{
}
