using System;

namespace NormeRex.Desktop.Notifications
{
    public interface INotificationService
    {
        NotificationOptions DefaultOptions { get; }

        void Show(
            string content,
            string header = "NormeRex",
            NotificationType type = NotificationType.Information,
            NotificationOptions overrideOptions = null);

        NotificationController ShowPuppet(
            string content,
            string header = "NormeRex",
            NotificationType type = NotificationType.Information,
            NotificationOptions overrideOptions = null,
            Func<PopupWindowBase> customWindowFactory = null);
    }
}
