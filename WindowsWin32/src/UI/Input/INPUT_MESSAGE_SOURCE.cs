namespace Windows.Win32.UI.Input;

/// <summary>Source of an input message.</summary>
public struct INPUT_MESSAGE_SOURCE
{
    public int deviceType;
    public int originId;
}
