using System;
using System.Runtime.InteropServices;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// Explorer command (shobjidl_core.h). Methods keep the vtable order up to Invoke; GetIcon and
    /// GetCanonicalName only hold their slots. Item arrays are passed as raw pointers (zero for
    /// none).
    /// </summary>
    [ComImport]
    [Guid("A08CE4D0-FA25-44AB-B57C-C7B1C323E0B9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IExplorerCommand
    {
        void GetTitle(IntPtr psiItemArray, [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);

        void GetIcon(IntPtr psiItemArray, [MarshalAs(UnmanagedType.LPWStr)] out string ppszIcon);

        void GetToolTip(IntPtr psiItemArray, [MarshalAs(UnmanagedType.LPWStr)] out string ppszInfotip);

        void GetCanonicalName(out Guid pguidCommandName);

        void GetState(IntPtr psiItemArray, [MarshalAs(UnmanagedType.Bool)] bool fOkToBeSlow, out uint pCmdState);

        void Invoke(IntPtr psiItemArray, [MarshalAs(UnmanagedType.Interface)] object pbc);
    }

    /// <summary>
    /// Explorer command state (EXPCMDSTATE, ECS_*), as GetState reports it.
    /// </summary>
    [Flags]
    public enum State : uint
    {
        Enabled = 0x00,
        Disabled = 0x01,
        Hidden = 0x02,
    }
}
