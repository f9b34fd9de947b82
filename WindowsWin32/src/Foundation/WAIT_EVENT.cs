namespace Windows.Win32.Foundation;

/// <summary>Result of a wait function.</summary>
public enum WAIT_EVENT : uint
{
}
