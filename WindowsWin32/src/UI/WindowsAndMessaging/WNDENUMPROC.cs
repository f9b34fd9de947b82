using System.Runtime.InteropServices;
using Windows.Win32.Foundation;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Callback for EnumWindows and EnumDesktopWindows; return false to stop.</summary>
[UnmanagedFunctionPointer(CallingConvention.Winapi)]
public unsafe delegate BOOL WNDENUMPROC(HWND param0, LPARAM param1);
