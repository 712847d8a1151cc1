using System;
using System.Collections.Generic;
using System.Threading;

namespace FolderPoll.Core
{
    /// <summary>
    /// The delays of the polling engine.
    /// </summary>
    internal class DelayManager : IDelayManager
    {
        /// <summary>
        /// The quiet time, in milliseconds, that a path must pass without new events before its
        /// operations run.
        /// </summary>
        public int Inertia => 1000;

        public void Wait(int milliseconds)
        {
            // Zero or negative values return at once.
            if (milliseconds > 0)
                Thread.Sleep(milliseconds);
        }
    }

    /// <summary>
    /// Raises <see cref="Elapsed" /> once no <see cref="Restart" /> came for the inertia time.
    /// </summary>
    internal class DelayOperationEngine
    {
        private readonly int _inertia;
        private readonly Timer _timer;

        public DelayOperationEngine(int inertia)
        {
            _inertia = inertia;
            // The timer gets no due time here, so it never fires before the first Restart.
            _timer = new Timer(state => Elapsed?.Invoke(state));
        }

        public event TimerCallback Elapsed;

        /// <summary>
        /// Each call moves the single firing to inertia milliseconds from now. A burst of restarts
        /// therefore fires once, after the last one.
        /// </summary>
        public void Restart() => _timer.Change(_inertia, Timeout.Infinite);
    }

    /// <summary>
    /// Runs an action once for each queued item, when the item was not queued again for the inertia time.
    /// </summary>
    internal class OneTimeDelayOperationSet<T>
    {
        private readonly Action<T> _action;
        private readonly int _inertia;
        private readonly Dictionary<T, DelayOperationEngine> _pending = new Dictionary<T, DelayOperationEngine>();

        public OneTimeDelayOperationSet(Action<T> action, int inertia)
        {
            _action = action ?? throw new ArgumentNullException(nameof(action));
            _inertia = inertia;
        }

        public void Queue(T item)
        {
            lock (_pending)
            {
                // A repeated item reuses its engine, so events inside the inertia only push the
                // one run later and never add runs.
                if (!_pending.TryGetValue(item, out var engine))
                {
                    engine = new DelayOperationEngine(_inertia);
                    engine.Elapsed += _ => Run(item);
                    _pending.Add(item, engine);
                }
                engine.Restart();
            }
        }

        private void Run(T item)
        {
            lock (_pending)
            {
                // The entry is removed before the action, so a Queue during the action starts a
                // new run. The action runs outside the lock so it does not block Queue.
                _pending.Remove(item);
            }
            _action(item);
        }
    }
}
