using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using NormeRex.PlugIns.Notifications;

namespace App.Notifications
{
    /// <summary>
    /// Responsible for creating and managing a notification popup on a dedicated UI thread.
    /// </summary>
    /// <typeparam name="T">The type of popup managed by this controller instance.</typeparam>
    internal class ThreadedPopupController<T> : IPopupController<T>, IPopupController, IDisposable
        where T : IPopup
    {
        private const string ThreadPrefix = "PopupNotificationThread";

        private int _disposeCount;

        private readonly Func<T> _factory;

        private T _popup;

        private readonly ConcurrentDictionary<IPopup, Thread> _popupThreads = new ConcurrentDictionary<IPopup, Thread>();

        /// <summary>
        /// Initiates a new instance of <see cref="ThreadedPopupController{T}"/>.
        /// </summary>
        /// <param name="factory">The popup factory object.</param>
        public ThreadedPopupController(Func<T> factory)
        {
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        private ConcurrentDictionary<IPopup, Thread> PopupThreads => _popupThreads;

        private Func<T> Factory => _factory;

        /// <summary>
        /// The underlying popup the controller is managing.
        /// </summary>
        public T Popup
        {
            get => _popup;
            private set => _popup = value;
        }

        /// <summary>
        /// Show the underlying popup.
        /// </summary>
        public Task Show()
        {
            using var task = new PopupCompletion();
            ShowInternal(task);

            return task.SyncEvent.Task;
        }

        void ShowInternal(PopupCompletion popupTask)
        {
            // Foreground thread: the process stays alive until this popup's dispatcher loop ends.
            var thread = new Thread(PopupThreadProc)
            {
                IsBackground = false,
            };

            // WPF requires an STA thread to create and run UI objects.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Priority = ThreadPriority.BelowNormal;
            // A random suffix gives each popup thread a distinct name.
            thread.Name = string.Concat(ThreadPrefix, "-", Path.GetRandomFileName());
            thread.Start(popupTask);
        }

        void PopupThreadProc(object state)
        {
            var popupTask = state as PopupCompletion;

            try
            {
                CreateApplicationThread(popupTask);
            }
            catch (Exception e)
            {
                // Faults the task returned by Show so the caller sees the failure. Then drops and
                // shuts down this popup's thread entry, if it was registered.
                popupTask?.SyncEvent.TrySetException(e);
                ClosePopupDispatcher(Popup);
            }
        }

        void CreateApplicationThread(PopupCompletion popupTask)
        {
            Popup = Factory();
            Popup.Shown += HandlePopupShown;
            Popup.Closed += HandlePopupClosed;

            // Maps each popup to its own thread so ClosePopupDispatcher can find that thread's
            // dispatcher later.
            PopupThreads.TryAdd(Popup, Thread.CurrentThread);

            OnPopupCreated();

            Popup.Show();
            OnPopupDisplayed();

            void HandlePopupShown(IPopup sender)
            {
                // Unsubscribes itself so that only the first Shown event completes the task.
                Popup.Shown -= HandlePopupShown;
                popupTask?.SyncEvent?.TrySetResult(true);
            }

            void HandlePopupClosed(IPopup sender)
            {
                Popup.Closed -= HandlePopupClosed;

                OnPopupClosed();

                // If Shown already set true, this does nothing. The caller sees false only when
                // the popup closed before it was shown.
                popupTask?.SyncEvent?.TrySetResult(false);

                ClosePopupDispatcher(Popup);
                // Clears Popup, so Close and any calls that check Popup for null do nothing
                // afterwards.
                Popup = default;
            }

            // Blocks this thread until InvokeShutdown. Popup.Show and both hooks run before the
            // loop starts.
            Dispatcher.Run();
        }

        void ClosePopupDispatcher(IPopup popup)
        {
            if (popup == null)
                return;

            // Removing the entry first means a repeated call for the same popup returns here.
            if (!PopupThreads.TryRemove(popup, out var popupThread))
                return;

            if (!popupThread.IsAlive)
                return;

            var dispatcher = Dispatcher.FromThread(popupThread);
            // FromThread returns null when no dispatcher was ever created on that thread.
            if (dispatcher == null)
            {
                popupThread.Abort();
                return;
            }

            dispatcher.InvokeShutdown();
        }

        /// <summary>
        /// Close the underlying poup.
        /// </summary>
        public void Close() => Popup?.RequestClose();

        /// <summary>
        /// Allows an inheriting class to execute code prior to invoking <see cref="Dispatcher.Run()"/>.
        /// </summary>
        protected virtual void OnPopupDisplayed()
        {
        }

        /// <summary>
        /// Allows an inheriting class to execute code prior to invoking <see cref="IPopup.Show"/>.
        /// </summary>
        protected virtual void OnPopupCreated()
        {

        }

        /// <summary>
        /// Execute cleanup code when the underlying popup actually closes.
        /// </summary>
        protected virtual void OnPopupClosed()
        {
        }

        /// <summary>
        /// Releases unmanaged resources.
        /// </summary>
        protected virtual void ReleasePopupThreads()
        {
            // Only the first caller, whether Dispose or the finalizer, runs the cleanup. Every
            // later call returns here.
            if (Interlocked.Exchange(ref _disposeCount, 1) > 0)
                return;

            while (!_popupThreads.IsEmpty)
            {
                var popup = _popupThreads.Keys.First();
                ClosePopupDispatcher(popup);
            }

            _popupThreads.Clear();
        }

        /// <summary>
        /// Dispose of the implementation.
        /// </summary>
        public void Dispose()
        {
            ReleasePopupThreads();
            // Cleanup has already run, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destructs the <see cref="ThreadedPopupController{T}"/> instance in the event the implementation is not managed properly.
        /// </summary>
        ~ThreadedPopupController()
        {
            ReleasePopupThreads();
        }
    }
}
