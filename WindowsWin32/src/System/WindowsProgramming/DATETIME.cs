namespace Windows.Win32.System.WindowsProgramming;

/// <summary>Date and time of an IME installation.</summary>
public struct DATETIME
{
    public ushort year;
    public ushort month;
    public ushort day;
    public ushort hour;
    public ushort min;
    public ushort sec;
}
