namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Accelerator key.</summary>
public struct ACCEL
{
    public byte fVirt;
    public ushort key;
    public ushort cmd;
}
