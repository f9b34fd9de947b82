using System.Runtime.InteropServices;
using Windows.Win32.Foundation;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Hook procedure.</summary>
[UnmanagedFunctionPointer(CallingConvention.Winapi)]
public unsafe delegate LRESULT HOOKPROC(int code, WPARAM wParam, LPARAM lParam);
