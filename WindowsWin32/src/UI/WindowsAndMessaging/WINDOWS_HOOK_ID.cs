namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Hook procedure type (WH_*).</summary>
public enum WINDOWS_HOOK_ID : int
{
}
