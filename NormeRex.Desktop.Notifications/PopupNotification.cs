using System;
using System.Collections.Concurrent;
using App.Notifications;
using NormeRex.PlugIns.Configuration;
using NormeRex.PlugIns.Notifications;

namespace NormeRex.Desktop.Notifications
{
    /// <summary>
    /// Provides a notification service (popup).
    /// </summary>
    public class PopupNotification : INotificationService, IDisposable, IControllerRegistry
    {
        private readonly IPrimitiveStorage _storage;

        private readonly ConcurrentDictionary<IDisposable, bool> _controllers = new ConcurrentDictionary<IDisposable, bool>();

        private readonly NotificationOptions _defaultOptions = new NotificationOptions();

        /// <summary>
        /// Initiates a new instance of <see cref="PopupNotification"/>.
        /// </summary>
        /// <param name="storage">The storage interface that can be used to retrieve configuration about this component.</param>
        public PopupNotification(IPrimitiveStorage storage)
        {
            _storage = storage ?? throw new ArgumentNullException(nameof(storage));
        }

        private ConcurrentDictionary<IDisposable, bool> Controllers => _controllers;

        private IPrimitiveStorage Storage => _storage;

        private bool IsSticky => Storage.Machine.GetBool("StickyNotification", false);

        /// <summary>
        /// Gets the default notification options.
        /// </summary>
        public NotificationOptions DefaultOptions => _defaultOptions;

        /// <summary>
        /// Create and display a notification.
        /// </summary>
        /// <param name="content">The content to display in the popup. The content can be text or binary (Like images).</param>
        /// <param name="header">The content to display in the header. The content can be text or binary (Like images).</param>
        /// <param name="type">The type of notification to display. Defaults to <see cref="NotificationType.Information"/>.</param>
        /// <param name="overrideOptions">Provides a mechanism to override the default notification options.</param>
        /// <returns>Returns an <see cref="IDisposable"/> that can be used to manage the lifetime of the underlying notification.</returns>
        public IDisposable Show(string content, string header = "NormeRex", NotificationType type = NotificationType.Information, NotificationOptions overrideOptions = null) => ShowInternal(content, header, type, overrideOptions, !IsSticky);

        /// <summary>
        /// Create and display a notification.
        /// </summary>
        /// <param name="content">The content to display in the popup. The content can be text or binary (Like images).</param>
        /// <param name="header">The content to display in the header. The content can be text or binary (Like images).</param>
        /// <param name="type">The type of notification to display. Defaults to <see cref="NotificationType.Information"/>.</param>
        /// <param name="overrideOptions">Provides a mechanism to override the default notification options.</param>
        /// <returns>Returns an <see cref="INotificationController"/> that can be used to manage the notification as well as its lifetime.</returns>
        public INotificationController ShowPuppet(string content, string header = "NormeRex", NotificationType type = NotificationType.Information, NotificationOptions overrideOptions = null) => ShowInternal(content, header, type, overrideOptions, false);

        INotificationController ShowInternal(string content, string header, NotificationType type, NotificationOptions options, bool autoClose)
        {
            options ??= DefaultOptions;

            var notification = new TimedNotification(this, header, content, type, options, autoClose);
            notification.Show().GetAwaiter().GetResult();
            return notification;
        }

        void IControllerRegistry.RegisterController(IDisposable manager) => _controllers.TryAdd(manager, false);

        void IControllerRegistry.UnregisterController(IDisposable manager) => _controllers.TryRemove(manager, out _);

        /// <summary>
        /// Release unmanaged resources.
        /// </summary>
        protected virtual void ReleaseUnmanagedResources()
        {
            lock (Controllers)
            {
                foreach (var key in _controllers.Keys)
                    key.Dispose();

                _controllers.Clear();
            }
        }

        /// <summary>
        /// Initiates a <see cref="Dispose"/> method on the underlying implementation.
        /// </summary>
        public void Dispose()
        {
            ReleaseUnmanagedResources();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destructs the <see cref="PopupNotification"/> instance in the event the implementation is not managed properly.
        /// </summary>
        ~PopupNotification()
        {
            ReleaseUnmanagedResources();
        }
    }
}
