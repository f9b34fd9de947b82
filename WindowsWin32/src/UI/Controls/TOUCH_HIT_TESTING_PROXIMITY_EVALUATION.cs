using System.Drawing;

namespace Windows.Win32.UI.Controls;

/// <summary>Touch proximity score and adjusted point.</summary>
public struct TOUCH_HIT_TESTING_PROXIMITY_EVALUATION
{
    public ushort score;
    public Point adjustedPoint;
}
