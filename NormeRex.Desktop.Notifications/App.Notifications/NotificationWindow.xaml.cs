namespace App.Notifications
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using NormeRex.Desktop.Notifications;
    using NormeRex.PlugIns.Notifications;

    /// <summary>
    /// Implements a notification popup.
    /// </summary>
    internal partial class NotificationWindow : Window, IPopup, IDisposable
    {
        // The additional offset from screen edges to content window edges, in pixels.
        private const double Offset = 8;

        // A table of busy positions on screen, for the notification windows.
        private static readonly Dictionary<NotificationAlignment, List<int>> _positionsBusy =
            new Dictionary<NotificationAlignment, List<int>>();

        // The display position of this window on the screen.
        private int _position;

        // The alignment used to position this window relative to a screen edge.
        private NotificationAlignment _alignment;

        // An animation played as this window closes.
        private Storyboard _closeAnimation;

        // A collection of tasks representing external subscribers to the popup close event.
        private readonly ConcurrentBag<TaskCompletionSource<bool>> _closeEventSubscribers =
            new ConcurrentBag<TaskCompletionSource<bool>>();

        // Implements the IsClosing property.
        private bool _isClosing;

        // Implements the IsClosed property.
        private bool _isClosed;

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationWindow"/> class.
        /// </summary>
        public NotificationWindow()
        {
            this.InitializeComponent();
            // base.Closed is Window's event. The Closed declared in this class is the IPopup
            // event, which CompleteClose raises separately.
            base.Closed += this.NotificationWindow_OnClosed;
        }

        /// <summary>
        /// Gets a collection storing external subscribers as tasks to the popup close event.
        /// </summary>
        private ConcurrentBag<TaskCompletionSource<bool>> CloseEventSubscribers =>
            this._closeEventSubscribers;

        /// <summary>
        /// Gets a value indicating whether the close process has been started on this
        /// window session.
        /// </summary>
        private bool IsClosing
        {
            get => this._isClosing;
            set => this._isClosing = value;
        }

        /// <summary>
        /// Gets a value indicating whether the window session is closed or ready
        /// to be classed as closed.
        /// </summary>
        public bool IsClosed
        {
            get => this._isClosed;
            private set => this._isClosed = value;
        }

        /// <summary>
        /// An event receiving notification that the notification window is
        /// newly shown on the screen.
        /// </summary>
        public event PopupEventHandler? Shown;

        /// <summary>
        /// Performs the client callbacks following this popup window being shown on
        /// the screen.
        /// </summary>
        private void OnShownEventReceivers() => this.Shown?.Invoke(this);

        /// <summary>
        /// An event receiving notification that the notification popup is closed.
        /// </summary>
        public event PopupEventHandler? Closed;

        /// <summary>
        /// Performs the client callbacks following this popup window being closed.
        /// </summary>
        private void OnClosedEventReceivers() => this.Closed?.Invoke(this);

        /// <summary>
        /// Shows a notification popup with custom title and message text and
        /// custom title and body appearance.
        /// </summary>
        /// <param name="notificationTitleText">The message title text to show in the notification.</param>
        /// <param name="notificationMessageText">The message body text to show in the notification.</param>
        /// <param name="type">The notification type.</param>
        /// <param name="options">The notification appearance options.</param>
        public void ShowNotification(
            string notificationTitleText,
            string notificationMessageText,
            NotificationType type,
            NotificationOptions options)
        {
            // Positioning reserves a screen slot, so every shown popup must reach CompleteClose to
            // free it.
            this.SetContentTextContent(notificationTitleText, notificationMessageText);
            this.SetStyle(type);
            this.PositionWindow(options.Alignment);

            this.closeButtonPanel.Visibility =
                options.HasCloseButton ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Sets the message content text using the specified values.
        /// </summary>
        /// <param name="notificationTitleText">The notification title text to set.</param>
        /// <param name="notificationMessageText">The notification message text to set.</param>
        private void SetContentTextContent(
            string notificationTitleText, string notificationMessageText)
        {
            // An empty title keeps the current one. The message is always replaced, even with
            // null.
            if (!string.IsNullOrEmpty(notificationTitleText))
            {
                this.titleText.Text = notificationTitleText;
            }

            this.messageText.Text = notificationMessageText;
        }

        /// <summary>
        /// Sets the notification message appearance using the specified values.
        /// </summary>
        /// <param name="type">The notification background color to set.</param>
        private void SetStyle(NotificationType type)
        {
            // Error and any other type keep a white background.
            var color =
                type == NotificationType.Information ? Color.FromRgb(168, 216, 254) :
                type == NotificationType.Success ? Color.FromRgb(254, 254, 168) :
                type == NotificationType.Warning ? Color.FromRgb(254, 178, 168) :
                Colors.White;
            this.backgroundBorder.Background = new SolidColorBrush(color);
        }

        /// <summary>
        /// Positions the notification on the screen using the specified values.
        /// </summary>
        /// <param name="alignment">The notification alignment to set.</param>
        private void PositionWindow(NotificationAlignment alignment)
        {
            // Calculate the target window position on the screen.
            this._alignment = alignment;

            // _positionsBusy is static and unlocked and is shared by every popup, so it must only
            // be used from one thread.
            if (!_positionsBusy.ContainsKey(alignment))
            {
                _positionsBusy[alignment] = new List<int>();
            }

            // Takes the first free slot of 0 to 14. When all 15 are taken, FirstOrDefault yields 0
            // and the popup stacks on slot 0.
            var position = Enumerable.Range(0, 15).FirstOrDefault(
                slot => !_positionsBusy[alignment].Contains(slot));

            // A slot whose offset passes the work area height falls back to 0. With Height 100 and
            // Offset 8, slot 3 starts 324 px from the edge.
            if (position * (this.Height + Offset) > SystemParameters.WorkArea.Height)
            {
                position = 0;
            }

            // A slot may appear in the list more than once. Remove in CompleteClose drops one
            // entry, so the count stays right.
            _positionsBusy[alignment].Add(position);
            this._position = position;

            switch (alignment)
            {
                // Unknown alignments still take a slot but keep the position set in XAML.
                default:
                    break;

                case NotificationAlignment.TopLeft:
                    // For slot 3 with Height 100, Top = work area top + 300 + 8 * 4 = top + 332,
                    // leaving an 8 px gap above each popup.
                    this.Top = SystemParameters.WorkArea.Top + position * this.Height + Offset * (position + 1);
                    this.Left = SystemParameters.WorkArea.Left + Offset;
                    break;

                case NotificationAlignment.TopRight:
                    this.Top = SystemParameters.WorkArea.Top + position * this.Height + Offset * (position + 1);
                    this.Left = SystemParameters.WorkArea.Right - this.Width - Offset;
                    break;

                case NotificationAlignment.BottomLeft:
                    // Slot 0 sits Height + Offset above the bottom. For slot 3 with Height 100,
                    // Top = Bottom - 108 * 4 = Bottom - 432.
                    this.Top = SystemParameters.WorkArea.Bottom -
                               (this.Height + Offset) * (position + 1);
                    this.Left = SystemParameters.WorkArea.Left + Offset;
                    break;

                case NotificationAlignment.BottomRight:
                    this.Top = SystemParameters.WorkArea.Bottom -
                               (this.Height + Offset) * (position + 1);
                    this.Left = SystemParameters.WorkArea.Right - this.Width - Offset;
                    break;
            }
        }

        /// <summary>
        /// Closes this window session, animating the close process as appropriate.
        /// </summary>
        public async void RequestClose()
        {
            // async void: exceptions surface on the dispatcher, not to the caller.
            await this.RequestCloseAsync();
        }

        /// <summary>
        /// Closes this window session via an awaitable request, animating the close process
        /// as appropriate.
        /// </summary>
        public async Task RequestCloseAsync()
        {
            // Repeat requests return at once, without waiting for the close.
            if (this.IsClosed || this.IsClosing)
            {
                return;
            }

            this.IsClosing = true;

            // While the mouse is over the popup, the fade is deferred; MainGrid_OnMouseLeave
            // starts it later because IsClosing is set. IsMouseOver is read on the UI thread.
            if (!(bool)this.InvokeCore(new Func<bool>(() => this.IsMouseOver))!)
            {
                await this.CloseAnimateAsync();
            }

            // Handle the popup close event.
            await this.CloseEvent();
        }

        /// <summary>
        /// Install and return a new popup close event task.
        /// </summary>
        private Task CloseEvent()
        {
            // Install a close event task object for this instance.
            var closeEventTask = new TaskCompletionSource<bool>();
            // Only subscribers present when Window.Closed fires are completed then. Later ones
            // wait for Dispose.
            this.CloseEventSubscribers.Add(closeEventTask);

            // Return the external close event task.
            return closeEventTask.Task;
        }

        /// <summary>
        /// Begins the popup close animation, on the UI thread.
        /// </summary>
        private Task CloseAnimateAsync()
        {
            // May run more than once, from the close button and from mouse leave. Each run adds a
            // Completed handler, and CompleteClose ignores all calls but the first.
            var closeAnimateTask = this.InvokeCoreAsync(() =>
            {
                // Start the popup close animation.
                this._closeAnimation = this.TryGetCloseAnimation();

                if (this._closeAnimation != null)
                {
                    this._closeAnimation.Completed += (_, _) => this.CompleteClose();
                    this._closeAnimation.Begin();
                }
                else
                {
                    // Without the storyboard, the window closes at once.
                    this.CompleteClose();
                }
            });

            return closeAnimateTask;
        }

        /// <summary>
        /// Attempts to access the close animation storyboard, on the UI thread.
        /// </summary>
        private Storyboard? TryGetCloseAnimation() =>
            this.Resources["WindowFadeOutStoryboard"] as Storyboard;

        /// <summary>
        /// Frees the screen position, closes the window and notifies the close subscribers.
        /// </summary>
        private void CompleteClose()
        {
            if (this.IsClosed)
            {
                return;
            }

            // Set first so close handlers that fire later return at once.
            this.IsClosed = true;

            // Freed before Close so the next popup shown can take the slot.
            var _ = _positionsBusy[this._alignment].Remove(this._position);

            // Close raises Window.Closed, which completes pending close tasks before the IPopup
            // Closed event is raised.
            this.Close();
            this.OnClosedEventReceivers();
        }

        /// <summary>
        /// Runs when the window has been loaded, on the UI thread.
        /// </summary>
        private void NotificationWindow_OnLoaded(
            object sender, RoutedEventArgs e)
        {
            // The handle exists by Loaded, so the no-activate style is set here, before Shown
            // subscribers run.
            NativeWindowMethods.MakeWindowNoActivate(this);

            this.OnShownEventReceivers();
        }

        /// <summary>
        /// Runs when the window has been closed, on the UI thread.
        /// </summary>
        private void NotificationWindow_OnClosed(object? sender, EventArgs e)
        {
            // Signal all external contexts that the close event has been received.
            this.RunCloseEventSubscriptionsAsync();
        }

        /// <summary>
        /// Runs the close event subscriptions, signaling close event completion.
        /// </summary>
        private void RunCloseEventSubscriptionsAsync()
        {
            // This runs synchronously despite its name, and continuations may run inline here.
            // Each subscriber is taken once, so SetResult never hits a completed source.
            while (!this.CloseEventSubscribers.IsEmpty)
            {
                if (this.CloseEventSubscribers.TryTake(out var subscriberTaskCompletion))
                {
                    subscriberTaskCompletion.SetResult(true);
                }
            }
        }

        /// <summary>
        /// Runs when the close button has been clicked with the mouse, on the UI thread.
        /// </summary>
        private void OnCloseButtonClick(object sender, MouseButtonEventArgs e)
        {
            // Detached so that leaving the grid cannot start a second fade and entering it cannot
            // stop this one.
            this.mainGrid.MouseLeave -= this.MainGrid_OnMouseLeave;
            this.mainGrid.MouseEnter -= this.MainGrid_OnMouseEnter;

            _ = this.CloseAnimateAsync();
        }

        /// <summary>
        /// Stops the notify animation.
        /// </summary>
        private void StopNotifyAnimation() => this._closeAnimation?.Stop();

        /// <summary>
        /// Runs when the mouse cursor enters the main grid content, on the UI thread.
        /// </summary>
        private void MainGrid_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // Stop the notify animation.
            this.StopNotifyAnimation();
        }

        /// <summary>
        /// Runs when the mouse cursor leaves the main grid content, on the UI thread.
        /// </summary>
        private void MainGrid_OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Resumes a close that was deferred while the mouse was over the popup.
            if (this.IsClosing)
            {
                var _ = this.CloseAnimateAsync();
            }
        }

        /// <summary>
        /// Updates the notification content text using the specified values,
        /// on the UI thread.
        /// </summary>
        /// <param name="notificationMessageText">The notification message text to show.</param>
        /// <param name="notificationTitleText">The notification title text to show, if any.</param>
        public void UpdateContent(string notificationMessageText, string? notificationTitleText = null)
        {
            // Stopping the storyboard restores the pre-animation values, so a fading popup is
            // fully visible again with its new content.
            this.StopNotifyAnimation();

            // Arguments go as (title, message), the reverse of this method's parameter order; a
            // null title keeps the current one.
            this.RunOnUiThread(
                this.SetContentTextContent, notificationTitleText, notificationMessageText);
        }

        /// <summary>
        /// Updates the notification appearance using the specified type,
        /// on the UI thread.
        /// </summary>
        /// <param name="type">The notification type.</param>
        public void UpdateType(NotificationType type)
        {
            this.StopNotifyAnimation();

            this.RunOnUiThread(this.SetStyle, type);
        }

        /// <summary>
        /// Runs the specified method with no arguments, on the UI thread.
        /// </summary>
        private void RunOnUiThread(Action action) =>
            _ = this.InvokeCore(action);

        /// <summary>
        /// Runs the specified method with the specified arguments, on the UI thread.
        /// </summary>
        private void RunOnUiThread<T>(Action<T> action, T arg) =>
            _ = this.InvokeCore(action, arg);

        /// <summary>
        /// Runs the specified method with the specified arguments, on the UI thread.
        /// </summary>
        private void RunOnUiThread<TArg1, TArg2>(
            Action<TArg1, TArg2> action, TArg1 arg1, TArg2 arg2) =>
                _ = this.InvokeCore(action, arg1, arg2);

        /// <summary>
        /// Invokes the specified method on the UI thread.
        /// </summary>
        /// <param name="method">The method to invoke with args on the UI thread.</param>
        /// <param name="arguments">The method args to invoke on the UI thread.</param>
        /// <returns>The method invoked result.</returns>
        private object? InvokeCore(Delegate method, params object?[]? arguments)
        {
            // Off the UI thread the call blocks until it runs at Render priority. On the UI thread
            // the delegate runs directly, and DynamicInvoke wraps any thrown exception in
            // TargetInvocationException.
            if (Thread.CurrentThread != this.Dispatcher.Thread)
            {
                return this.Dispatcher.Invoke(
                    method, System.Windows.Threading.DispatcherPriority.Render, arguments);
            }

            return method.DynamicInvoke(arguments);
        }

        /// <summary>
        /// Invokes the specified action asynchronously on the UI thread.
        /// </summary>
        /// <param name="action">The action to invoke on the UI thread.</param>
        /// <returns>The task representing asynchronous invocation of the specified action.</returns>
        private Task InvokeCoreAsync(Action action)
        {
            if (Thread.CurrentThread != this.Dispatcher.Thread)
            {
                return this.Dispatcher.InvokeAsync(
                    action, System.Windows.Threading.DispatcherPriority.Render).Task;
            }

            // On the UI thread the action runs now, and the returned task is already complete.
            action();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Releases the pending close event subscribers.
        /// </summary>
        private void NotificationWindow_OnFinalized() => this.RunCloseEventSubscriptionsAsync();

        /// <summary>
        /// Disposes of the resources used by the implementation of <see cref="NotificationWindow"/>.
        /// </summary>
        public void Dispose()
        {
            // Completes any pending close tasks, so awaiters of RequestCloseAsync do not wait
            // forever.
            this.NotificationWindow_OnFinalized();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalizes this object instance.
        /// </summary>
        ~NotificationWindow()
        {
            // Runs on the finalizer thread, so pending close continuations may run there.
            this.Dispose();
        }
    }
}
