using System.Drawing;
using Windows.Win32.Foundation;
using Windows.Win32.Graphics.Gdi;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Position, size, shape, content and translucency of a layered window.</summary>
public unsafe struct UPDATELAYEREDWINDOWINFO
{
    public uint cbSize;
    public HDC hdcDst;
    public Point* pptDst;
    public Size* psize;
    public HDC hdcSrc;
    public Point* pptSrc;
    public uint crKey;
    public BLENDFUNCTION* pblend;
    public uint dwFlags;
    public RECT* prcDirty;
}
