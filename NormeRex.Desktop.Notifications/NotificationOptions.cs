/*
 * Holds per-notification display settings with defaults: a three-second fade-out delay, top-right
 * alignment and a close button shown. The properties are plain read/write wrappers over these
 * fields and do no validation.
 */
using System;

namespace NormeRex.Desktop.Notifications
{
    public class NotificationOptions
    {
        private TimeSpan _fadeOutDelay = TimeSpan.FromSeconds(3);
        private NotificationAlignment _alignment = NotificationAlignment.TopRight;
        private bool _hasCloseButton = true;

        public TimeSpan FadeOutDelay
        {
            get { return _fadeOutDelay; }
            set { _fadeOutDelay = value; }
        }

        public NotificationAlignment Alignment
        {
            get { return _alignment; }
            set { _alignment = value; }
        }

        public bool HasCloseButton
        {
            get { return _hasCloseButton; }
            set { _hasCloseButton = value; }
        }
    }
}
