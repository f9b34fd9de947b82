using Windows.Win32.Foundation;

namespace Windows.Win32.UI.Input.Touch;

/// <summary>Gesture information.</summary>
public struct GESTUREINFO
{
    public uint cbSize;
    public uint dwFlags;
    public uint dwID;
    public HWND hwndTarget;
    public POINTS ptsLocation;
    public uint dwInstanceID;
    public uint dwSequenceID;
    public ulong ullArguments;
    public uint cbExtraArgs;
}
