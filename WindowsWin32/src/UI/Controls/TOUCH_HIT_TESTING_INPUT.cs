using System.Drawing;
using Windows.Win32.Foundation;

namespace Windows.Win32.UI.Controls;

/// <summary>Touch contact area and candidate control.</summary>
public struct TOUCH_HIT_TESTING_INPUT
{
    public uint pointerId;
    public Point point;
    public RECT boundingBox;
    public RECT nonOccludedBoundingBox;
    public uint orientation;
}
