namespace Windows.Win32.UI.Controls;

/// <summary>Visual feedback type.</summary>
public enum FEEDBACK_TYPE : int
{
}
