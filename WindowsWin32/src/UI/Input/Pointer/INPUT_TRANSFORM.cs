namespace Windows.Win32.UI.Input.Pointer;

/// <summary>4x4 transformation matrix, row by row (_11 to _44).</summary>
public struct INPUT_TRANSFORM
{
    public __float_16 m;
}
