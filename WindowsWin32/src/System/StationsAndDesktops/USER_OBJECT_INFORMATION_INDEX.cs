namespace Windows.Win32.System.StationsAndDesktops;

/// <summary>User object information to query (UOI_*).</summary>
public enum USER_OBJECT_INFORMATION_INDEX : int
{
}
