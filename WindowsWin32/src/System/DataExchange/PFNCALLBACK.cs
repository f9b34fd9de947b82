using System.Runtime.InteropServices;

namespace Windows.Win32.System.DataExchange;

/// <summary>DDEML callback.</summary>
[UnmanagedFunctionPointer(CallingConvention.Winapi)]
public unsafe delegate HDDEDATA PFNCALLBACK(uint wType, uint wFmt, HCONV hConv, HSZ hsz1, HSZ hsz2, HDDEDATA hData, nuint dwData1, nuint dwData2);
