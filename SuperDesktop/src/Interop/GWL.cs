namespace SuperDesktop.Interop
{
    /// <summary>
    /// Window-long offsets for GetWindowLong/SetWindowLong (GWL_*).
    /// </summary>
    public enum GWL : int
    {
        STYLE = -16,
        EXSTYLE = -20,
    }
}
