namespace Windows.Win32.UI.Input.KeyboardAndMouse;

/// <summary>Simulated hardware input message.</summary>
public struct HARDWAREINPUT
{
    public uint uMsg;
    public ushort wParamL;
    public ushort wParamH;
}
