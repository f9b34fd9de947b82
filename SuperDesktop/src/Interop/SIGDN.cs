namespace SuperDesktop.Interop
{
    /// <summary>
    /// Form of the name IShellItem.GetDisplayName returns (SIGDN_*).
    /// </summary>
    public enum SIGDN : uint
    {
        NORMALDISPLAY = 0x00000000,
        FILESYSPATH = 0x80058000,
    }
}
