/*
 * A base window that the controller drives. Every virtual hook here is empty except Show, which
 * only calls Window.Show, so subclasses supply the behaviour. Only subclasses can set IsClosed,
 * and Handle exposes the native window handle through WindowInteropHelper.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace NormeRex.Desktop.Notifications
{
    public class PopupWindowBase : Window, IWin32Window
    {
        public event EventHandler ThrownException;

        /// <summary>
        /// Called by the controller when showing the popup fails. The sender passed is null.
        /// </summary>
        internal void RaiseExceptionHandler()
        {
            ThrownException?.Invoke(null, EventArgs.Empty);
        }

        public bool IsClosed { get; protected set; } = false;

        public IntPtr Handle => new WindowInteropHelper(this).Handle;

        public virtual void Initialize(string header, string content, NotificationType type, NotificationOptions options, bool stickyNotification = false)
        {
        }

        public virtual void Show()
        {
            base.Show();
        }

        public virtual void UpdateType(NotificationType type)
        {
        }
        public virtual void UpdateContent(string content, string header = null)
        {
        }

        public virtual void FadeOutTimerInitialize()
        {
        }

        public virtual void ExecuteFadeOutClose()
        {
        }
    }
}
