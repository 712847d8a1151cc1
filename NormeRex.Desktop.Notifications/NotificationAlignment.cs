/*
 * Lists the four corner positions a notification can be aligned to.
 */
namespace NormeRex.Desktop.Notifications
{
    public enum NotificationAlignment
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}
