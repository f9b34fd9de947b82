namespace Windows.Win32.UI.Controls;

/// <summary>Scroll bar parameters.</summary>
public struct SCROLLINFO
{
    public uint cbSize;
    public uint fMask;
    public int nMin;
    public int nMax;
    public uint nPage;
    public int nPos;
    public int nTrackPos;
}
