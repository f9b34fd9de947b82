namespace SuperDesktop.Interop
{
    /// <summary>
    /// SHObjectProperties object types (SHOP_*).
    /// </summary>
    public enum SHOP : uint
    {
        FILEPATH = 0x00000002,
    }
}
