namespace Windows.Win32.Foundation;

/// <summary>Point with 16-bit coordinates.</summary>
public struct POINTS
{
    public short x;
    public short y;
}
