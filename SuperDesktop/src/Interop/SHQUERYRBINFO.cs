using System.Runtime.InteropServices;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// Recycle bin size and item count from SHQueryRecycleBin (SHQUERYRBINFO).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SHQUERYRBINFO
    {
        public uint cbSize;
        // i64Size keeps the native layout; callers read only the item count.
        private long i64Size;
        public long i64NumItems;
    }
}
