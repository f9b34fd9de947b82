using System;
using System.Runtime.InteropServices;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Windows.Win32;

/// <summary>Owns a accelerator table; releasing it calls DestroyAcceleratorTable.</summary>
public class DestroyAcceleratorTableSafeHandle : SafeHandle
{
    private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1L);
    public DestroyAcceleratorTableSafeHandle() : base(INVALID_HANDLE_VALUE, true) { }
    public DestroyAcceleratorTableSafeHandle(IntPtr preexistingHandle, bool ownsHandle = true) : base(INVALID_HANDLE_VALUE, ownsHandle) => SetHandle(preexistingHandle);
    public override bool IsInvalid => handle.ToInt64() == -1L || handle.ToInt64() == 0L;
    protected override bool ReleaseHandle() => Api.DestroyAcceleratorTable((HACCEL)handle);
}
