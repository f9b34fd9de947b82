namespace SuperDesktop.Interop
{
    /// <summary>
    /// SHFileOperation operations (FO_*).
    /// </summary>
    public enum FO : uint
    {
        MOVE = 0x0001,
        COPY = 0x0002,
        DELETE = 0x0003,
        RENAME = 0x0004,
    }
}
