using System.Runtime.InteropServices;
using Windows.Win32.Foundation;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Dialog box procedure.</summary>
[UnmanagedFunctionPointer(CallingConvention.Winapi)]
public unsafe delegate nint DLGPROC(HWND param0, uint param1, WPARAM param2, LPARAM param3);
