/*
 * Shows a popup window on its own STA thread with its own dispatcher loop, and lets the caller
 * update, complete or close it afterwards. ShowInternal starts that thread and blocks until the
 * window has loaded or creation has failed, then rethrows any failure on the calling thread.
 * Closing the window shuts its dispatcher down, which ends the thread. Complete either shows a
 * fresh auto-closing popup when none is open, or updates the open one and then starts its fade-out
 * or closes it at once.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using NormeRex.Common;

namespace NormeRex.Desktop.Notifications
{
    public sealed class NotificationController
    {
        private PopupWindowBase _window;

        private string _header;
        private string _content;
        private NotificationType _type;
        private bool _autoClose;
        private readonly NotificationOptions _options;
        private readonly Func<PopupWindowBase> _windowFactory;
        private bool _completed;

        /// <summary>
        /// A null factory falls back to PopupWindow. An autoClose of false makes the window sticky,
        /// since ShowPopup passes !_autoClose to Initialize.
        /// </summary>
        internal NotificationController(string header, string content, NotificationType type,
            NotificationOptions options, Func<PopupWindowBase> windowFactory, bool autoClose = false)
        {
            _header = header;
            _content = content;
            _type = type;
            _options = options;
            _windowFactory = windowFactory ?? (() => new PopupWindow());
            _autoClose = autoClose;
        }

        public PopupWindowBase Popup => _window;

        internal void ShowInternal()
        {
            using (var syncContext = new DispatcherSynchronizationContext())
            {
                // WPF windows need an STA thread, and this one runs the popup's dispatcher for the
                // window's whole life.
                var thread = new Thread(ShowPopup);
                thread.SetApartmentState(ApartmentState.STA);
                thread.Priority = ThreadPriority.BelowNormal;
                thread.Name = $"PopupNotificationThread-{ShortGuid.NewGuid()}";
                thread.Start(syncContext);

                // The Loaded handler or the catch in ShowPopup releases this wait, so the caller
                // waits only until the window is up, not until it closes.
                syncContext.SyncEvent.WaitOne();
                if (syncContext.Exception != null)
                    throw syncContext.Exception;
            }
        }

        private void ShowPopup(object state)
        {
            var syncContext = (DispatcherSynchronizationContext) state;

            try
            {
                _window = _windowFactory();
                _window.Initialize(_header, _content, _type, _options, !_autoClose);

                // Each handler removes itself so that it runs only once.
                RoutedEventHandler onLoaded = null;
                onLoaded = (s, e) =>
                {
                    _window.Loaded -= onLoaded;
                    syncContext?.SyncEvent?.Set();
                };
                EventHandler onClosed = null;
                onClosed = (s, e) =>
                {
                    _window.Closed -= onClosed;
                    // Stopping the dispatcher makes Dispatcher.Run below return, which lets the
                    // popup thread end.
                    Dispatcher.CurrentDispatcher.InvokeShutdown();
                };

                _window.Loaded += onLoaded;
                _window.Closed += onClosed;
                _window.Show();

                Dispatcher.Run();
            }
            catch (Exception ex)
            {
                Logger.Write.Error("Notification controller threw unexpected exception.", ex);
                
                if (syncContext != null)
                    syncContext.Exception = ex;
                
                // Notifies ThrownException subscribers, then releases the waiting caller so that
                // ShowInternal can rethrow.
                _window?.RaiseExceptionHandler();
                syncContext?.SyncEvent?.Set();
            }
        }

        public void UpdateMessage(string content, string header = null)
        {
            if (_window?.IsClosed == false)
                _window.UpdateContent(content, header);
        }

        public void ChangeType(NotificationType type)
        {
            if (_window?.IsClosed == false)
                _window.UpdateType(type);
        }

        /// <summary>
        /// The _completed flag blocks reentry only during the call, because finally clears it.
        /// Example: with no window or a closed one, the new content, header (kept if null) and type
        /// (kept if null) are stored, and a new popup is shown with autoClose true, so it is not
        /// sticky.
        /// </summary>
        public void Complete(string content = "", string header = null, NotificationType? type = null,
            bool skipDelay = false)
        {
            if (_completed)
                return;

            try
            {
                _completed = true;

                // A window that was never created counts as closed.
                if (_window?.IsClosed ?? true)
                {
                    _content = content;
                    _header = header ?? _header;
                    _type = type ?? _type;
                    _autoClose = true;
                    ShowInternal();
                }
                else
                {
                    // Otherwise the open window is updated in place, then left to fade out or,
                    // with skipDelay, closed at once.
                    if (type != null)
                        ChangeType(type.Value);

                    UpdateMessage(content, header);
                    RunTimerOrForceClose(skipDelay);
                }
            }
            catch (Exception ex)
            {
                Logger.Write.Error("Problem occurred while completing the popup notification.", ex);
            }
            finally
            {
                _completed = false;
            }
        }

        /// <summary>
        /// Defers starting the fade-out timer until the given window raises Loaded. The handler
        /// unhooks itself after one run.
        /// </summary>
        public void AutoComplete(Window window)
        {
            if (_completed)
                return;

            try
            {
                RoutedEventHandler onLoaded = null;
                onLoaded = (sender, args) =>
                {
                    RunTimerOrForceClose();
                    window.Loaded -= onLoaded;
                    _completed = false;
                };
                window.Loaded += onLoaded;
            }
            catch (Exception ex)
            {
                Logger.Write.Error("Problem occurred while completing the popup notification.", ex);
            }
        }

        private void RunTimerOrForceClose(bool forceClose = false)
        {
            // A forced close is sent to the window's dispatcher because the window belongs to the
            // popup thread.
            if (!forceClose)
                _window.FadeOutTimerInitialize();
            else
                _window.Dispatcher?.Invoke(new Action<object>(_ => _window.ExecuteFadeOutClose()), new object());
        }

        /// <summary>
        /// Carries the loaded-or-failed signal and any exception from the popup thread back to
        /// ShowInternal.
        /// </summary>
        private class DispatcherSynchronizationContext : IDisposable
        {
            public AutoResetEvent SyncEvent { get; } = new AutoResetEvent(false);
            public Exception Exception { get; set; }

            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                    SyncEvent?.Dispose();
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
