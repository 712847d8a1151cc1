namespace NormeRex.Desktop.Notifications
{
    /// <summary>
    /// Lists the five notification kinds, each mapped to its own panel icon.
    /// </summary>
    public enum NotificationType
    {
        Information,
        Warning,
        Error,
        Note,
        Success
    }
}
