namespace Windows.Win32
{
    /// <summary>
    /// Raw P/Invoke declarations whose names do not clash with a friendly wrapper in <see cref="Api"/>.
    /// </summary>
    public static partial class PInvoke
    {
    }
}
