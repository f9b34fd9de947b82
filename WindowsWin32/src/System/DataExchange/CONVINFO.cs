using Windows.Win32.Foundation;

namespace Windows.Win32.System.DataExchange;

/// <summary>DDE conversation information.</summary>
public struct CONVINFO
{
    public uint cb;
    public nuint hUser;
    public HCONV hConvPartner;
    public HSZ hszSvcPartner;
    public HSZ hszServiceReq;
    public HSZ hszTopic;
    public HSZ hszItem;
    public uint wFmt;
    public uint wType;
    public uint wStatus;
    public uint wConvst;
    public uint wLastError;
    public HCONVLIST hConvList;
    public CONVCONTEXT ConvCtxt;
    public HWND hwnd;
    public HWND hwndPartner;
}
