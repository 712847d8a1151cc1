/*
 * Gives a readable label for a FolderPollPollImpersonateOn value, so a binding can show where
 * impersonation applies. A null value gives null, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using FolderPoll.Core;

namespace FolderPoll.Manager.Converters
{
    internal class ImpersonateOnEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            FolderPollPollImpersonateOn impersonationTypeInString;
            if (value != null)
            {
                // The unboxing cast throws for a non-null value of an unrelated type.
                impersonationTypeInString = (FolderPollPollImpersonateOn)value;
            }
            else
            {
                return null;
            }

            switch (impersonationTypeInString)
            {
                case FolderPollPollImpersonateOn.Action:
                    return "Action (Copy | Move | Launch)";
                case FolderPollPollImpersonateOn.FolderPoll:
                    return "Accessing Folder to Poll";
                case FolderPollPollImpersonateOn.Both:
                    return "Action and Accessing Folder to Poll";
                // Any value other than the three listed, such as a number cast to the enum, also
                // gives null.
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
