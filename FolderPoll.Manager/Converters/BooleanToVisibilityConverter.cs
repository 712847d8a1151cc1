/*
 * Maps a boolean binding value to a WPF Visibility for one-way bindings. IsInverted flips the
 * input, IsHidden picks Hidden instead of Collapsed for the false case, and converting back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace FolderPoll.Manager.Converters
{
    internal class BooleanToVisibilityConverter : IValueConverter
    {
        #region Class Properties
        private bool _isInverted;
        private bool _isHidden;
        public bool IsInverted
        {
            get => _isInverted;
            set => _isInverted = value;
        }
        public bool IsHidden
        {
            get => _isHidden;
            set => _isHidden = value;
        }
        #endregion

        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value counts as false before the XOR, so with IsInverted set a null input
            // yields Visible. A non-null value that is not a bool throws on the cast.
            var visible = (value != null && (bool) value) ^ IsInverted;
            return visible ? Visibility.Visible : (IsHidden ? Visibility.Hidden : Visibility.Collapsed);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
