// Stand-in for the maker's NormeRex.Common impersonation types: logon through advapi32 (Windows only).
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Principal;

namespace NormeRex.Common
{
    /// <summary>The Windows logon types (LOGON32_LOGON_*).</summary>
    public enum LogonType
    {
        Interactive = 2,
        Network = 3,
        Batch = 4,
        Service = 5,
        NetworkCleartext = 8,
        NewCredentials = 9
    }

    /// <summary>The result of a validation.</summary>
    [DataContract]
    public class ValidationResult
    {
        public ValidationResult(bool isValid, string message = null)
        {
            this.IsValid = isValid;
            this.Message = message;
        }

        [DataMember]
        public bool IsValid { get; set; }

        [DataMember]
        public string Message { get; set; }
    }

    /// <summary>An account to run code under.</summary>
    [DataContract]
    public class ImpersonationSettings
    {
        public ImpersonationSettings()
        {
        }

        public ImpersonationSettings(bool useImpersonation, string userName, string password, string domain, LogonType logonType)
        {
            this.UseImpersonation = useImpersonation;
            this.UserName = userName;
            this.Password = password;
            this.Domain = domain;
            this.LogonType = logonType;
        }

        [DataMember]
        public bool UseImpersonation { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string Domain { get; set; }

        [DataMember]
        public LogonType LogonType { get; set; } = LogonType.NewCredentials;

        /// <summary>Invokes the delegate under this account, or as the current one when impersonation is off.</summary>
        public object Impersonate(Delegate d, params object[] delegateParams)
        {
            if (!this.UseImpersonation)
            {
                return d.DynamicInvoke(delegateParams);
            }

            if (!LogonUser(this.UserName, this.Domain, this.Password, (int)this.LogonType, 0, out var token))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            try
            {
                using (var identity = new WindowsIdentity(token))
                using (identity.Impersonate())
                {
                    return d.DynamicInvoke(delegateParams);
                }
            }
            finally
            {
                CloseHandle(token);
            }
        }

        /// <summary>Tells whether the folder exists and can be listed under this account.</summary>
        public ValidationResult ValidateFolderAccess(string folderPath)
        {
            try
            {
                Func<string, string[]> list = Directory.GetFileSystemEntries;
                this.Impersonate(list, folderPath);
                return new ValidationResult(true);
            }
            catch (Exception e)
            {
                var error = e.InnerException ?? e;
                return new ValidationResult(false, $"The folder \"{folderPath}\" cannot be accessed: {error.Message}");
            }
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string user, string domain, string password, int logonType, int provider, out IntPtr token);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
