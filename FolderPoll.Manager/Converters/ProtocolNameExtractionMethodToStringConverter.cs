/*
 * Converts protocol-name extraction settings into display text for binding, with one converter for
 * each enum. Each Convert casts the bound value to its nullable enum and returns an empty string
 * when that fails. It then maps each handled member to a fixed label, and members without a case
 * yield null. Neither converter supports converting text back to a value.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using FolderPoll.Core;

namespace FolderPoll.Manager.Converters
{
    internal class ProtocolNameExtractionMethodToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as-cast yields null both for a null binding value and for a value of any other
            // type, so both show as an empty string.
            var protocolNameExtractionMethod = value as ProtocolNameExtractionMethod?;
            if (protocolNameExtractionMethod == null)
            {
                return string.Empty;
            }

            switch (protocolNameExtractionMethod.Value)
            {
                case ProtocolNameExtractionMethod.Kaleido:
                    return "Kaleido [ProtocolName]";

                case ProtocolNameExtractionMethod.MainFileName:
                    return "Filename of new file";

                case ProtocolNameExtractionMethod.RegEx:
                    return "Regular Expression";

                // Members without a case give null rather than an empty string.
                default: return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion IValueConverter Members
    }

    /// <summary>
    /// Follows the same pattern as the converter above, but for ExtractProtocolNameXPathMethod, and
    /// labels only its two handled members.
    /// </summary>
    internal class XPathProtocolNameExtractionMethodConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var protocolNameExtractionMethod = value as ExtractProtocolNameXPathMethod?;
            if (protocolNameExtractionMethod == null)
            {
                return string.Empty;
            }

            switch (protocolNameExtractionMethod.Value)
            {
                case ExtractProtocolNameXPathMethod.Kaleido:
                    return "Kaleido Protocol Name";

                case ExtractProtocolNameXPathMethod.MainFileName:
                    return "XPath (Main filename)";

                default: return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion IValueConverter Members
    }
}
