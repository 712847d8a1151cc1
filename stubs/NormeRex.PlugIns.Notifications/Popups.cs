// Stand-in for the maker's NormeRex.PlugIns.Notifications interfaces. They name NotificationType of
// NormeRex.Desktop.Notifications, so 001's project compiles this file into its own assembly.
using System;
using System.Threading.Tasks;
using NormeRex.Desktop.Notifications;

namespace NormeRex.PlugIns.Notifications
{
    /// <summary>Handles an event of a popup.</summary>
    public delegate void PopupEventHandler(IPopup sender);

    /// <summary>A popup window.</summary>
    public interface IPopup
    {
        /// <summary>Raised once the popup is on the screen.</summary>
        event PopupEventHandler Shown;

        /// <summary>Raised once the popup is closed.</summary>
        event PopupEventHandler Closed;

        void Show();

        void RequestClose();
    }

    /// <summary>Shows and closes a popup.</summary>
    public interface IPopupController
    {
        /// <summary>Shows the popup; the task ends once it is shown.</summary>
        Task Show();

        void Close();
    }

    /// <summary>Shows and closes a popup of type <typeparamref name="T" />.</summary>
    public interface IPopupController<out T> : IPopupController
        where T : IPopup
    {
        T Popup { get; }
    }

    /// <summary>Creates popup controllers.</summary>
    public interface IPopupControllerFactory
    {
        IPopupController<T> Create<T>(Func<T> popupFactory)
            where T : IPopup;
    }

    /// <summary>Manages a shown notification: its message, its type, and its end.</summary>
    public interface INotificationController : IDisposable
    {
        IPopup Popup { get; }

        void UpdateMessage(string content, string header = null);

        void ChangeType(NotificationType type);

        void Complete(string content = "", string header = null, NotificationType? type = null, bool skipDelay = false);
    }
}
