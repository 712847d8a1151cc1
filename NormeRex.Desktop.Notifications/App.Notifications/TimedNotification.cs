using System;
using NormeRex.Desktop.Notifications;
using NormeRex.PlugIns.Notifications;
using System.Timers;

#pragma warning disable CA2225 // Operator overloads have named alternates
#pragma warning disable CA2227 // Replace collection setter with method

namespace App.Notifications
{
    /// <summary>
    /// Use to spawn and send messages to <see cref="NotificationWindow"/>.
    /// In constructor provide parameters about <see cref="NotificationWindow"/> visualization
    /// See <see cref="ThreadedPopupController{T}.Popup"/>
    /// </summary>
    sealed class TimedNotification : ThreadedPopupController<NotificationWindow>, INotificationController, IDisposable
    {
        // as it would be nice to close popup with animation
        private const double NotificationHideDelayWithoutAnimationMinValueMs = 10;

        private string title;
        private string description;
        private NotificationType type;
        private bool autoHide;
        private readonly NotificationOptions options;
        private readonly Timer timer;
        private readonly IControllerRegistry notificationProducer;

        private bool isCompleting;
        private bool isCloseCountdown;

        internal TimedNotification(
            IControllerRegistry notificationProducer,
            string title,
            string content,
            NotificationType type,
            NotificationOptions options,
            bool autoHide = false
        )
            : base(() => new NotificationWindow())
        {
            if (notificationProducer == null)
            {
                throw new ArgumentNullException(nameof(notificationProducer));
            }

            this.notificationProducer = notificationProducer;
            // Registered here and unregistered in ReleasePopupThreads, that is, on Dispose or
            // finalization.
            this.notificationProducer.RegisterController(this);

            // Elapsed is raised on a thread-pool thread, not on the popup thread.
            timer = new Timer();
            timer.Elapsed += OnAutoHideTimerElapsed;
            // Floors the delay at 10 ms, since a timer interval must be positive. For example, a
            // zero FadeOutDelay gives 10 ms and a 3 s delay gives 3000 ms.
            timer.Interval =
                Math.Max(
                    options.FadeOutDelay.TotalMilliseconds,
                    NotificationHideDelayWithoutAnimationMinValueMs
                );

            this.title = title;
            this.description = content;
            this.type = type;
            this.options = options;
            this.autoHide = autoHide;
        }

        /// <summary>
        /// Notification producer used to create this notification controller.
        /// </summary>
        private IControllerRegistry NotificationProducer => notificationProducer;

        /// <summary>
        /// Completion has been initiated
        /// Prevents multiple Complete calls
        /// </summary>
        private bool IsCompleting
        {
            get => isCompleting;
            set => isCompleting = value;
        }
        /// <summary>
        /// Close count have been started.
        /// Prevents misuse when progress is done again and Complete called again
        /// </summary>
        private bool IsCloseCountdown
        {
            get => isCloseCountdown;
            set => isCloseCountdown = value;
        }

        IPopup INotificationController.Popup => Popup;

        private void BeginClosingCountdown()
        {
            // Starts the timer at most once per countdown. Complete clears the flag before showing
            // the popup again.
            if (IsCloseCountdown)
            {
                return;
            }

            IsCloseCountdown = true;
            timer.Start();
        }

        private void OnAutoHideTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Stops the timer so that it does not raise Elapsed again.
            timer.Stop();
            Popup.RequestClose();
        }

        protected override void OnPopupCreated()
        {
            base.OnPopupCreated();

            // Runs on the popup thread before Popup.Show, so the window first appears already
            // filled in.
            Popup.ShowNotification(title, description, type, options);
        }

        protected override void OnPopupDisplayed()
        {
            base.OnPopupDisplayed();

            if (autoHide)
            {
                // Runs after Popup.Show returns and before the dispatcher loop starts.
                BeginClosingCountdown();
            }
        }


        /// <summary>
        /// Allows interactivity after command execution.
        /// Useful for informing user, that smth has been done, because he pressed some button
        /// </summary>
        public void UpdateMessage(string content, string header = null)
        {
            // False when Popup is null (cleared on close) or already closed, so nothing is sent to
            // a closed window.
            if (Popup?.IsClosed == false)
            {
                Popup.UpdateContent(content, header);
            }
        }
        /// <summary>
        /// Uses to update notification type.
        /// </summary>
        public void ChangeType(NotificationType type)
        {
            if (Popup?.IsClosed == false)
            {
                Popup.UpdateType(type);
            }
        }

        /// <summary>
        /// Completes the notification with the given content.
        /// Shows the popup again if it is closed, then hides it after the fade-out delay, or at once when <paramref name="skipDelay"/> is set.
        /// </summary>
        public void Complete(
            string content = "",
            string header = null,
            NotificationType? type = null,
            bool skipDelay = false
        )
        {
            // IsCompleting is never reset, so only the first call has any effect.
            if (IsCompleting)
            {
                return;
            }

            IsCompleting = true;

            if (skipDelay)
            {
                // Also applies when the popup is shown again below, so it closes after 10 ms.
                timer.Interval = NotificationHideDelayWithoutAnimationMinValueMs;
            }

            // A null popup counts as closed. The popup is shown again with the final content, and
            // autoHide makes OnPopupDisplayed start the countdown.
            if (Popup?.IsClosed ?? true)
            {
                title = header ?? title;
                // Content replaces the description even when empty, while a null header keeps the
                // old title.
                description = content;
                this.type = type ?? this.type;
                autoHide = true;
                IsCloseCountdown = false;
                // The task is discarded, so Complete returns without waiting for the popup to
                // appear.
                _ = Show();
            }
            else
            {
                if (type.HasValue)
                {
                    ChangeType(type.Value);
                }

                UpdateMessage(content, header);

                BeginClosingCountdown();
            }
        }

        protected override void ReleasePopupThreads()
        {
            base.ReleasePopupThreads();

            timer?.Dispose();

            NotificationProducer.UnregisterController(this);
        }
    }
}
