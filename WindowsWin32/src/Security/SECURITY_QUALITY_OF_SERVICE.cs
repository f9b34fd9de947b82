namespace Windows.Win32.Security;

/// <summary>Security quality of service.</summary>
public struct SECURITY_QUALITY_OF_SERVICE
{
    public uint Length;
    public int ImpersonationLevel;
    public byte ContextTrackingMode;
    public byte EffectiveOnly;
}
