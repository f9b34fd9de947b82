namespace Windows.Win32.Foundation;

/// <summary>Rectangle by its upper-left and lower-right corners.</summary>
public struct RECT
{
    public int left;
    public int top;
    public int right;
    public int bottom;
}
