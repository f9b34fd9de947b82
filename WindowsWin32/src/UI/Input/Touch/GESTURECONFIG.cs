namespace Windows.Win32.UI.Input.Touch;

/// <summary>Gesture messages to receive or block.</summary>
public struct GESTURECONFIG
{
    public uint dwID;
    public uint dwWant;
    public uint dwBlock;
}
