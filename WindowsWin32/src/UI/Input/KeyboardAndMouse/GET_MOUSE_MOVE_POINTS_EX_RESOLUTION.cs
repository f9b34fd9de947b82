namespace Windows.Win32.UI.Input.KeyboardAndMouse;

/// <summary>Coordinate resolution (GMMP_*).</summary>
public enum GET_MOUSE_MOVE_POINTS_EX_RESOLUTION : uint
{
}
