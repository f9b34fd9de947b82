namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Button chosen in a message box (ID*).</summary>
public enum MESSAGEBOX_RESULT : int
{
}
