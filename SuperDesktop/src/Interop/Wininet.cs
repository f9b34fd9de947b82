using System.Runtime.InteropServices;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// wininet.dll functions used by the app (documented Win32 signatures).
    /// </summary>
    public static class Wininet
    {
        /// <summary>
        /// True when the machine has a connection; lpdwFlags receives the INTERNET_CONNECTION_* flags.
        /// </summary>
        [DllImport("wininet.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool InternetGetConnectedState(out int lpdwFlags, int dwReserved);
    }
}
