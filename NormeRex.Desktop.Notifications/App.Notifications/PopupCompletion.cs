using System;
using System.Threading.Tasks;

namespace App.Notifications
{
    /// <summary>
    /// Exposes sync/async task result for controller threads.
    /// </summary>
    internal class PopupCompletion : IDisposable
    {
        /// <summary>
        /// Created once per instance and exposed through SyncEvent, so all waiters share one task;
        /// it completes only once, and a second SetResult throws.
        /// </summary>
        private readonly TaskCompletionSource<bool> _syncEvent = new TaskCompletionSource<bool>();

        /// <summary>
        /// Initiates a new instance of <see cref="PopupCompletion"/>.
        /// </summary>
        public PopupCompletion()
        {
        }

        /// <summary>
        /// The synchronization event of the associated notification.
        /// </summary>
        public TaskCompletionSource<bool> SyncEvent => _syncEvent;

        /// <summary>
        /// Implementation of <see cref="IDisposable"/>.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
