namespace Windows.Win32.UI.Input;

/// <summary>Raw input device data to get (RIDI_*).</summary>
public enum RAW_INPUT_DEVICE_INFO_COMMAND : uint
{
}
