using System.Runtime.InteropServices;

namespace SuperDesktop.Interop
{
    /// <summary>
    /// propsys.dll functions used by the app (documented Win32 signatures). HRESULT-returning
    /// functions return the HRESULT; 0 is S_OK.
    /// </summary>
    public static class Propsys
    {
        [DllImport("propsys.dll", CharSet = CharSet.Unicode)]
        public static extern int PSGetPropertyKeyFromName(string pszName, out PROPERTYKEY ppropkey);
    }
}
