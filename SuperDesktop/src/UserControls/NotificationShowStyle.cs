namespace SuperDesktop.UserControls
{
    /// <summary>
    /// How a notification is shown. The score view models name this type through a using alias
    /// only and use none of its values, so none are declared.
    /// </summary>
    public enum NotificationShowStyle
    {
    }
}
