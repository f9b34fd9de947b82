namespace SuperDesktop.Interop
{
    /// <summary>
    /// Window show commands (SW_*).
    /// </summary>
    public enum SW : int
    {
        HIDE = 0,
        SHOWNORMAL = 1,
        SHOWMAXIMIZED = 3,
        SHOWMINNOACTIVE = 7,
    }
}
