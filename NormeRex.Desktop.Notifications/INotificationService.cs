/*
 * Declares two ways to show a notification with the same parameters, the header defaulting to
 * "NormeRex" and the type to Information: Show returns an IDisposable, while ShowPuppet returns a
 * controller.
 */
using System;
using NormeRex.PlugIns.Notifications;

namespace NormeRex.Desktop.Notifications
{
    public interface INotificationService
    {
        NotificationOptions DefaultOptions { get; }

        IDisposable Show(
            string content,
            string header = "NormeRex",
            NotificationType type = NotificationType.Information,
            NotificationOptions overrideOptions = null);

        INotificationController ShowPuppet(
            string content,
            string header = "NormeRex",
            NotificationType type = NotificationType.Information,
            NotificationOptions overrideOptions = null);
    }
}
