using System;
using NormeRex.Common;

namespace FolderPoll.Core.Impersonation
{
    /// <summary>
    /// Defines extension methods for the <see cref="NormeRex.Common.ImpersonationSettings" /> class.
    /// </summary>
    public static class ImpersonationSettingsExtensions
    {
        /// <summary>
        /// Converts a <see cref="ImpersonationLogonType" /> enum value to
        /// a <see cref="LogonType" /> enum value.
        /// </summary>
        /// <param name="impersonationLogonType">the logon type to convert</param>
        /// <returns>the equivalent <see cref="LogonType" /> enum value</returns>
        public static LogonType ToLogonType(this ImpersonationLogonType impersonationLogonType)
        {
            // Each member maps to the member of the same name through an explicit switch rather
            // than a numeric cast, so the two enums need not share underlying values. When a
            // member is added to either enum, keep this switch and ToImpersonationLogonType in
            // step.
            switch (impersonationLogonType)
            {
                case ImpersonationLogonType.Interactive:
                    return LogonType.Interactive;
                case ImpersonationLogonType.Network:
                    return LogonType.Network;
                case ImpersonationLogonType.Batch:
                    return LogonType.Batch;
                case ImpersonationLogonType.Service:
                    return LogonType.Service;
                case ImpersonationLogonType.NetworkCleartext:
                    return LogonType.NetworkCleartext;
                case ImpersonationLogonType.NewCredentials:
                    return LogonType.NewCredentials;
                default:
                    // Reached by any value not listed above, such as an integer cast to
                    // ImpersonationLogonType that names no member.
                    throw new ArgumentOutOfRangeException(nameof(impersonationLogonType));
            }
        }

        /// <summary>
        /// Converts a <see cref="LogonType" /> enum value to
        /// a <see cref="ImpersonationLogonType" /> enum value.
        /// </summary>
        /// <param name="logonType">the logon type to convert</param>
        /// <returns>the equivalent <see cref="ImpersonationLogonType" /> enum value</returns>
        public static ImpersonationLogonType ToImpersonationLogonType(this LogonType logonType)
        {
            // This is the inverse of ToLogonType. For the six listed members, a round trip through
            // both methods returns the starting value.
            switch (logonType)
            {
                case LogonType.Interactive:
                    return ImpersonationLogonType.Interactive;
                case LogonType.Network:
                    return ImpersonationLogonType.Network;
                case LogonType.Batch:
                    return ImpersonationLogonType.Batch;
                case LogonType.Service:
                    return ImpersonationLogonType.Service;
                case LogonType.NetworkCleartext:
                    return ImpersonationLogonType.NetworkCleartext;
                case LogonType.NewCredentials:
                    return ImpersonationLogonType.NewCredentials;
                default:
                    throw new ArgumentOutOfRangeException(nameof(logonType));
            }
        }
    }
}
