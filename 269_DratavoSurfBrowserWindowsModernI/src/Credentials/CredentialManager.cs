/*
 * Wraps four Windows Credential Manager functions from advapi32.dll behind ICredentialManager,
 * passing arguments straight through and returning each call's success flag. A buffer obtained
 * through ReadCredential is unmanaged memory and has to be handed to FreeCredential once it has
 * been read. On failure, the native error code of the three imports declared with SetLastError can
 * be read through Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Credentials
{
    internal sealed class CredentialManager : ICredentialManager
    {
        private const uint CreateCredentialOverride = 2;
        private const uint CreateCredentialReplaceIfExists = 3;
        private const uint LogonSession = 1;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CredWrite([In] ref Credential credential, [In] uint flags);
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CredRead([In] string target, [In] CredentialType type, [In] uint reservedFlag, out IntPtr pCredential);
        /// <summary>
        /// CredFree is imported without SetLastError, so no Win32 error code is kept after
        /// FreeCredential.
        /// </summary>
        [DllImport("advapi32.dll")]
        private static extern bool CredFree([In] IntPtr buffer);
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CredDelete([In] string target, [In] CredentialType type, [In] uint flags);

        public bool WriteCredential(ref Credential userCredential, uint flags)
        {
            return CredWrite(ref userCredential, flags);
        }

        /// <summary>
        /// credentialPtr holds a usable buffer only when the call returns true.
        /// </summary>
        public bool ReadCredential(string target, CredentialType type, uint flags, out IntPtr credentialPtr)
        {
            return CredRead(target, type, flags, out credentialPtr);
        }

        public bool FreeCredential(IntPtr buffer)
        { 
            return CredFree(buffer); 
        }

        public bool DeleteCredential(string target, CredentialType type, uint flags)
        {
            return CredDelete(target, type, flags);
        }
    }
}
