namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Pointer input type (PT_*).</summary>
public enum POINTER_INPUT_TYPE : int
{
}
