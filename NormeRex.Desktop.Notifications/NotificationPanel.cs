using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace NormeRex.Desktop.Notifications
{
    /// <summary>
    /// A templated content control that shows an icon chosen by its Type. The icon Image comes from
    /// the template part "NotificationIcon", found in OnApplyTemplate. Both applying the template
    /// and every Type change call UpdateIcon, which does nothing until that part has been found.
    /// </summary>
    public class NotificationPanel : ContentControl
    {
        /// <summary>
        /// Defaults to Information. Its change callback refreshes the icon.
        /// </summary>
        public static readonly DependencyProperty TypeProperty =
            DependencyProperty.Register("Type", typeof (NotificationType), typeof (NotificationPanel),
                new PropertyMetadata(NotificationType.Information, OnTypePropertyChanged));

        private Image _notificationIcon;

        /// <summary>
        /// Makes the default style be looked up by this type's key.
        /// </summary>
        static NotificationPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (NotificationPanel),
                new FrameworkPropertyMetadata(typeof (NotificationPanel)));
        }

        private static void OnTypePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NotificationPanel) d).UpdateIcon();
        }

        public NotificationType Type
        {
            get { return (NotificationType) GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Yields null when the part is missing, which leaves the icon unset. The cast throws
            // if the part is not an Image.
            _notificationIcon = (Image) GetTemplateChild("NotificationIcon");

            UpdateIcon();
        }

        private void UpdateIcon()
        {
            if (_notificationIcon != null)
            {
                string imageName;
                switch (Type)
                {
                    case NotificationType.Error:
                        imageName = "exclamation";
                        break;
                    case NotificationType.Warning:
                        imageName = "warning";
                        break;
                    case NotificationType.Note:
                        imageName = "note_pinned16";
                        break;
                    case NotificationType.Success:
                        imageName = "Check16";
                        break;
                    case NotificationType.Information:
                        imageName = "information";
                        break;
                    default:
                        // Values outside the five defined members, such as cast integers, throw.
                        throw new ArgumentOutOfRangeException();
                }

                // Builds a relative resource URI into this assembly. For example, Warning gives
                // "/<assembly name>;component/Assets/Images/warning.png".
                var uri = new Uri("/" + GetType().Assembly.GetName().Name + ";component/Assets/Images/" + imageName + ".png", UriKind.Relative);

                _notificationIcon.Source = new BitmapImage(uri);
            }
        }
    }
}
