/*
 * Turns a folder path into its last segment or, when IsInverted is set, into the parent part that
 * comes before that segment, for one-way WPF bindings.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;

namespace FolderPoll.Manager.Converters
{
    internal class FolderPathToFolderNameConverter : IValueConverter
    {
        #region Class Properties
        private bool _isInverted;
        public bool IsInverted
        {
            get => _isInverted;
            set => _isInverted = value;
        }
        #endregion

        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Inputs of two or fewer characters after trimming, such as "C:", skip DirectoryInfo
            // and come back trimmed, or as an empty string when inverted. A null value throws
            // here.
            if (value.ToString().Trim().Length > 2)
            {
                var fullFolder = new DirectoryInfo((string) value);
                if (!IsInverted)
                    return fullFolder.Name;
                var folderName = fullFolder.FullName;
                // Cuts the name off the end of the full path, so "C:\Data\In" gives "C:\Data\"
                // with its trailing separator kept.
                return folderName.Substring(0, folderName.Length - fullFolder.Name.Length);
            }
            return IsInverted ? "" : value.ToString().Trim();
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
