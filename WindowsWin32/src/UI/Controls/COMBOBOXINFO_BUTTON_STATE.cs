namespace Windows.Win32.UI.Controls;

/// <summary>Combo box button state.</summary>
public enum COMBOBOXINFO_BUTTON_STATE : uint
{
}
