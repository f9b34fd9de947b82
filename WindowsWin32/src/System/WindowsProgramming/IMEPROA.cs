using Windows.Win32.Foundation;

namespace Windows.Win32.System.WindowsProgramming;

/// <summary>IME information (ANSI).</summary>
public unsafe struct IMEPROA
{
    public HWND hWnd;
    public DATETIME InstDate;
    public uint wVersion;
    public fixed byte szDescription[50];
    public fixed byte szName[80];
    public fixed byte szOptions[30];
}
