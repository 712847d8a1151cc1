/*
 * Enables a set of token privileges for the current Windows identity when constructed and turns
 * them off again on Dispose, so a using block scopes them. ApplyPrivileges drives both directions,
 * and SetPrivilege changes one privilege at a time, throwing Win32Exception when a Windows call
 * fails.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using FolderPoll.Core;

namespace FolderPoll.Shared
{
    internal partial class PrivilegeToggler : IDisposable
    {
        public PrivilegeToggler()
        {
            ApplyPrivileges(true);
        }

        private void SetPrivilege(PrivilegeName privilegeName, bool enable)
        {
            Luid luid;

            // The enum member's name is used as the privilege name; a null system name looks it up
            // on the local machine.
            if(!NativeMethods.LookupPrivilegeValue(null, privilegeName.ToString(), out luid))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            using(WindowsIdentity current = WindowsIdentity.GetCurrent(TokenAccessLevels.Query | TokenAccessLevels.AdjustPrivileges))
            {
                TokenPrivileges requestedTokenPrivileges = default(TokenPrivileges);
                requestedTokenPrivileges.Privileges     = new LuidAndAttributes[1];
                requestedTokenPrivileges.PrivilegeCount = 1U;
                requestedTokenPrivileges.Privileges[0].Luid       = luid;
                // A single entry: enable sets the attribute to 2U, disable to 0U.
                requestedTokenPrivileges.Privileges[0].Attributes = enable ? 2U : 0U;
                TokenPrivileges previousTokenPrivileges = default(TokenPrivileges);
                previousTokenPrivileges.Privileges     = new LuidAndAttributes[1];
                previousTokenPrivileges.PrivilegeCount = 1U;
                uint returnLength;

                // The previous-state buffer is sized with Marshal.SizeOf of its struct; the old
                // state is returned but not kept.
                if(!NativeMethods.AdjustTokenPrivileges(current.Token, false, ref requestedTokenPrivileges, (uint) Marshal.SizeOf(previousTokenPrivileges), ref previousTokenPrivileges, out returnLength))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
        }

        public void Dispose() => ApplyPrivileges(false);
    }
}
