using System.Runtime.InteropServices;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// OLE Automation IDispatch (oaidl.h). Only its IID is used (to ask for an automation object),
    /// so no method is declared.
    /// </summary>
    [ComImport]
    [Guid("00020400-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDispatch
    {
    }
}
