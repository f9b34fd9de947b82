namespace Windows.Win32.System.Threading;

/// <summary>GUI object type to count (GR_*).</summary>
public enum GET_GUI_RESOURCES_FLAGS : uint
{
}
