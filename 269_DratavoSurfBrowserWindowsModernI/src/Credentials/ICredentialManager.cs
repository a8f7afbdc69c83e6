/*
 * Declares credential store operations: write a Credential, read one into an unmanaged pointer
 * that FreeCredential takes back, and delete one. Each operation reports success as a bool.
 */
using Microsoft.Extensions.DependencyInjection;

using System;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Credentials
{
    internal interface ICredentialManager
    {
        bool WriteCredential(ref Credential userCredential, uint flags);
        bool ReadCredential(string target, CredentialType type, uint flags, out IntPtr credentialPtr);
        bool FreeCredential(IntPtr buffer);
        bool DeleteCredential(string target, CredentialType type, uint flags);
    }
}
