namespace Windows.Win32.UI.Input;

/// <summary>Raw keyboard state.</summary>
public struct RAWKEYBOARD
{
    public ushort MakeCode;
    public ushort Flags;
    public ushort Reserved;
    public ushort VKey;
    public uint Message;
    public uint ExtraInformation;
}
