using System.Drawing;
using Windows.Win32.Foundation;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Show state and restored, minimized and maximized positions of a window.</summary>
public struct WINDOWPLACEMENT
{
    public uint length;
    public uint flags;
    public SHOW_WINDOW_CMD showCmd;
    public Point ptMinPosition;
    public Point ptMaxPosition;
    public RECT rcNormalPosition;
}
