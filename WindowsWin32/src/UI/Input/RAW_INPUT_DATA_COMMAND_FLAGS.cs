namespace Windows.Win32.UI.Input;

/// <summary>Raw input data to get (RID_*).</summary>
public enum RAW_INPUT_DATA_COMMAND_FLAGS : uint
{
}
