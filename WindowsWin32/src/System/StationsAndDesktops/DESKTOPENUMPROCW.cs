using System.Runtime.InteropServices;
using Windows.Win32.Foundation;

namespace Windows.Win32.System.StationsAndDesktops;

/// <summary>Callback for EnumDesktops; return false to stop.</summary>
[UnmanagedFunctionPointer(CallingConvention.Winapi)]
public unsafe delegate BOOL DESKTOPENUMPROCW(PWSTR param0, LPARAM param1);
