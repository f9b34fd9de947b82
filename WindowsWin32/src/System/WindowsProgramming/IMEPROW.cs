using Windows.Win32.Foundation;

namespace Windows.Win32.System.WindowsProgramming;

/// <summary>IME information (Unicode).</summary>
public unsafe struct IMEPROW
{
    public HWND hWnd;
    public DATETIME InstDate;
    public uint wVersion;
    public fixed char szDescription[50];
    public __char_80 szName;
    public __char_30 szOptions;
}
