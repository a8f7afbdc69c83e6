/*
 * Stores and reads generic Windows credentials through the credential manager wrapper, moving a
 * SecureString password to and from the native UTF-16 blob. AddCredential copies the password to
 * unmanaged memory, writes it with local-machine persistence and then zeroes that memory.
 * GetCredential rebuilds a SecureString one character at a time before freeing the native buffer.
 * A missing credential comes back as an empty NetworkCredential, while a failed write throws.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Credentials;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Utils;
using Dratavo.SurfBrowser.WindowsModern.Logging;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    internal sealed class CredentialService : ICredentialService
    {
        private const string ClassName = "CredentialManager";
        private readonly ICredentialManager _credentialManager;
        private readonly ITraceLogger _logger;
        /// <summary>
        /// Win32 persistence value that keeps the credential on this computer across logon
        /// sessions.
        /// </summary>
        private const uint CRED_PERSIST_LOCAL_MACHINE = 2;

        /// <summary>
        /// Initializes a new instance of the <see cref="CredentialService"/> class.
        /// </summary>
        public CredentialService(
            ICredentialManager credentialManager,
            ITraceLogger logger)
        {
            this._credentialManager =
                credentialManager ?? throw new ArgumentNullException(nameof(credentialManager));
            this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <inheritdoc cref="ICredentialService.AddCredential"/>
        public void AddCredential(string targetName, string userName, SecureString password)
        {
            CommonUtils.ValidateParam(targetName, nameof(targetName));
            CommonUtils.ValidateParam(userName, nameof(userName));
            CommonUtils.ValidateParam(password, nameof(password));

            // The blob size is in bytes, two per UTF-16 character, so an 8-character password
            // gives 16. SecureStringToCoTaskMemUnicode makes a plain-text unmanaged copy, which is
            // zeroed and freed after the write.
            var cred = new Credential
            {
                Flags = 0,
                Type = CredentialType.Generic,
                TargetName = targetName,
                CredentialBlobSize = (uint)(password.Length * 2),
                CredentialBlob = Marshal.SecureStringToCoTaskMemUnicode(password),
                Persist = CRED_PERSIST_LOCAL_MACHINE,
                UserName = userName
            };

            if (!_credentialManager.WriteCredential(ref cred, 0))
            {
                // Read straight after the failed write, before logging can change the last-error
                // value.
                var error = Marshal.GetLastWin32Error();
                this._logger.Error(string.Format($"{ClassName} {"Failed to save the password in Cred Store. Error {0}"}", error));
                throw new Win32Exception(error);
            }

            Marshal.ZeroFreeCoTaskMemUnicode(cred.CredentialBlob);
        }

        /// <inheritdoc cref="ICredentialService.GetCredential"/>
        public NetworkCredential GetCredential(string targetName)
        {
            CommonUtils.ValidateParam(targetName, nameof(targetName));

            if (this._credentialManager.ReadCredential(targetName, CredentialType.Generic, 0, out IntPtr credPtr))
            {
                Credential credStruct = (Credential)Marshal.PtrToStructure(credPtr, typeof(Credential));

                SecureString password = new SecureString();
                // CredentialBlobSize / 2 characters are read as 16-bit values; a 20-byte blob
                // yields 10 characters.
                for (int i = 0; i < credStruct.CredentialBlobSize / 2; i++)
                {
                    char c = (char)Marshal.ReadInt16(credStruct.CredentialBlob, i * 2);
                    password.AppendChar(c);
                }

                // The blob points into the native buffer, so the buffer is freed only after the
                // password has been read from it.
                this._credentialManager.FreeCredential(credPtr);

                return new NetworkCredential(credStruct.UserName, password);
            }

            var error = Marshal.GetLastWin32Error();
            this._logger.Debug(string.Format($"{ClassName} {"Password not found in Cred Store. Error {0}"}", error));

            // Its Password is empty, which the database setup treats as "no stored key".
            return new NetworkCredential();
        }
    }
}
