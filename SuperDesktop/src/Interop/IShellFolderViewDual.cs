using System.Runtime.InteropServices;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// Automation object of a shell folder view (shldisp.h), dual interface. Only the first
    /// vtable member is declared; the rest follow it and are not used.
    /// </summary>
    [ComImport]
    [Guid("E7A1AF80-4D96-11CF-960C-0080C7F4EE85")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IShellFolderViewDual
    {
        /// <summary>
        /// The Shell automation object (the shell's IShellDispatch implementation).
        /// </summary>
        object Application
        {
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }
    }
}
