/*
 * Turns a poll status value into a WPF Image that shows a coloured 32-pixel icon with an
 * explanatory tooltip, for one-way binding. Convert picks the colour name and tooltip for each
 * status and hands them to BuildIconImage, which builds the image.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using CastHelpers;

namespace FolderPoll.Manager.Converters
{
    internal class PollStatusToImageConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as-cast gives null both for a null binding value and for a value that is not a
            // boxed OptionKind, so either case yields an empty Image instead of an error.
            var isPollingState = value as OptionKind?;
            if (isPollingState == null)
            {
                return new Image();
            }

            switch (isPollingState.Value)
            {
                case OptionKind.First:
                    return BuildIconImage("green", "Polling.");
                case OptionKind.Second:
                    return BuildIconImage("red", "Not polling.");
                case OptionKind.Third:
                    return BuildIconImage("yellow", "The changes made are no yet actioned; press Apply to action these changes.");
                case OptionKind.Fourth:
                    return BuildIconImage("grey", "Poll is disabled");
                // An OptionKind value without a case returns null, not an empty Image.
                default:
                    return null;
            }
        }
               
        /// <summary>
        /// Builds a relative icon path from the colour name, e.g. "green" gives
        /// "../Assets/Icons/PollStatusIcons/green32.png", and keeps the colour name in Tag.
        /// </summary>
        private static Image BuildIconImage(string imageName, string tooltip)
        {
            var image = new Image();
            image.BeginInit();
            image.Source = new BitmapImage(new Uri(string.Format("../Assets/Icons/PollStatusIcons/{0}{1}", imageName, "32.png"), UriKind.Relative));
            image.ToolTip = tooltip;
            image.Tag = imageName;
            image.EndInit();
            return image;
        }

        /// <summary>
        /// Only one-way binding is supported, so converting an image back to a status throws.
        /// </summary>
        public object ConvertBack(object value,
                     Type targetType,
                     object parameter,
                     System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion IValueConverter Members
    }
}
