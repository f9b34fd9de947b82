namespace Windows.Win32.Graphics.Gdi;

/// <summary>Device capability to query (GetDeviceCaps).</summary>
public enum GET_DEVICE_CAPS_INDEX : uint
{
}
