using System;
using System.Runtime.InteropServices;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// Shell property key (PROPERTYKEY): format id plus property id, as PSGetPropertyKeyFromName
    /// fills it and IShellItem2 reads it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PROPERTYKEY
    {
        public Guid fmtid;
        public uint pid;
    }
}
