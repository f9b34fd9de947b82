namespace SuperDesktop.CustomControl
{
    /// <summary>
    /// Direction of the last carousel step: forward (Next) or back (Last).
    /// </summary>
    public enum CarouselType { Next, Last }
}
