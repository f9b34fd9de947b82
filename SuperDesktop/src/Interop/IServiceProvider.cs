using System;
using System.Runtime.InteropServices;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// COM service provider (servprov.h): returns the service guidService as interface riid.
    /// </summary>
    [ComImport]
    [Guid("6D5140C1-7436-11CE-8034-00AA006009FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IServiceProvider
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        object QueryService([MarshalAs(UnmanagedType.LPStruct)] Guid guidService,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid);
    }
}
