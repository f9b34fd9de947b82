namespace Windows.Win32.Graphics.Gdi;

/// <summary>Alpha blending control.</summary>
public struct BLENDFUNCTION
{
    public byte BlendOp;
    public byte BlendFlags;
    public byte SourceConstantAlpha;
    public byte AlphaFormat;
}
