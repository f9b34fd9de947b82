using System;
using System.Runtime.InteropServices;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Windows.Win32;

/// <summary>Owns a hook; releasing it calls UnhookWindowsHookEx.</summary>
public class UnhookWindowsHookExSafeHandle : SafeHandle
{
    private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1L);
    public UnhookWindowsHookExSafeHandle() : base(INVALID_HANDLE_VALUE, true) { }
    public UnhookWindowsHookExSafeHandle(IntPtr preexistingHandle, bool ownsHandle = true) : base(INVALID_HANDLE_VALUE, ownsHandle) => SetHandle(preexistingHandle);
    public override bool IsInvalid => handle.ToInt64() == -1L || handle.ToInt64() == 0L;
    protected override bool ReleaseHandle() => Api.UnhookWindowsHookEx((HHOOK)handle);
}
