/*
 * Declares the native types and calls for switching privileges on and off in a process token, plus
 * the part of PrivilegeToggler that applies the two privileges needed to give a file an owner
 * other than the caller.
 */
using System;
using System.Runtime.InteropServices;

namespace FolderPoll.Shared
{
    internal partial class PrivilegeToggler
    {
        /// <summary>
        /// The privileges a process needs to set the owner of a file to another account.
        /// </summary>
        private static readonly PrivilegeName[] OwnerPrivileges = { PrivilegeName.SeRestorePrivilege, PrivilegeName.SeTakeOwnershipPrivilege };

        /// <summary>
        /// Passes the same flag to SetPrivilege for each privilege in OwnerPrivileges, in array
        /// order.
        /// </summary>
        private void ApplyPrivileges(bool enable)
        {
            foreach (var privilege in OwnerPrivileges)
            {
                SetPrivilege(privilege, enable);
            }
        }
    }

    internal enum PrivilegeName
    {
        SeRestorePrivilege,
        SeTakeOwnershipPrivilege
    }

    /// <summary>A LUID.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct Luid
    {
        public uint LowPart;
        public int HighPart;
    }

    /// <summary>A LUID_AND_ATTRIBUTES.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct LuidAndAttributes
    {
        public Luid Luid;
        public uint Attributes;
    }

    /// <summary>A TOKEN_PRIVILEGES with one privilege.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct TokenPrivileges
    {
        public uint PrivilegeCount;

        /// <summary>
        /// SizeConst = 1 marshals the array inline as exactly one entry, matching a one-privilege
        /// TOKEN_PRIVILEGES; the array must be allocated with length 1.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public LuidAndAttributes[] Privileges;
    }

    internal static class NativeMethods
    {
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool LookupPrivilegeValue(string systemName, string name, out Luid luid);

        /// <summary>
        /// A true return does not prove that every privilege was granted; the last Win32 error,
        /// which SetLastError preserves, has to be checked as well.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAllPrivileges, ref TokenPrivileges newState,
            uint bufferLength, ref TokenPrivileges previousState, out uint returnLength);
    }
}
