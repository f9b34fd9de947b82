using System;
using System.Runtime.InteropServices;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// Drag image for IDragSourceHelper (SHDRAGIMAGE): bitmap size, cursor offset inside the
    /// bitmap, the bitmap handle and the color drawn transparent.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SHDRAGIMAGE
    {
        public SIZE sizeDragImage;
        public POINT ptOffset;
        public IntPtr hbmpDragImage;
        public uint crColorKey;
    }
}
