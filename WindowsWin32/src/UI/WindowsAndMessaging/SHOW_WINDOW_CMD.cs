namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>How a window is shown (SW_*).</summary>
public enum SHOW_WINDOW_CMD : int
{
    SW_HIDE = 0,
}
