/*
 * Negates a boolean in both directions, so it works for two-way bindings, and Instance offers one
 * shared converter for use from code. A null or non-bool value throws on the cast.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace FolderPoll.Manager.Converters
{
    internal class InvertedBooleanConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool) value;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool) value;
        }
        #endregion

        public static readonly IValueConverter Instance = new InvertedBooleanConverter();
    }
}
