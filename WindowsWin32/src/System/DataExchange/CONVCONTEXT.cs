using Windows.Win32.Security;

namespace Windows.Win32.System.DataExchange;

/// <summary>Language information for a DDE conversation.</summary>
public struct CONVCONTEXT
{
    public uint cb;
    public uint wFlags;
    public uint wCountryID;
    public int iCodePage;
    public uint dwLangID;
    public uint dwSecurity;
    public SECURITY_QUALITY_OF_SERVICE qos;
}
