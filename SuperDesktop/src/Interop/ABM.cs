namespace SuperDesktop.Interop
{
    /// <summary>
    /// SHAppBarMessage messages (ABM_*).
    /// </summary>
    public enum ABM : uint
    {
        NEW = 0x00000000,
        REMOVE = 0x00000001,
    }
}
