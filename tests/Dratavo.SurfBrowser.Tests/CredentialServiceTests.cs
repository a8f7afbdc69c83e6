/*
 * Checks that a password stored through CredentialService can be read back, using a credential
 * store that imitates native memory. Writes copy the unmanaged blob into a managed array. Reads
 * hand out freshly allocated unmanaged copies. Freeing zeroes the blob, so the test's password
 * matches only if it was taken before FreeCredential ran. Dispose releases every buffer that was
 * freed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using log4net;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Credentials;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Logging;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Services;
using Xunit;

namespace Dratavo.SurfBrowser.Tests
{
    public class CredentialServiceTests
    {
        [Fact]
        public void StoredPasswordIsReadBack()
        {
            using (var store = new NativeCredentialStore())
            {
                var service = new CredentialService(store, new Log4NetTraceLogger(LogManager.GetLogger(typeof(CredentialServiceTests))));
                // The empty user name is only there so NetworkCredential can turn the plain string
                // into a SecurePassword.
                service.AddCredential("surf-db", "surf", new NetworkCredential(string.Empty, "Pa55word").SecurePassword);

                NetworkCredential credential = service.GetCredential("surf-db");

                Assert.Equal(("surf", "Pa55word"), (credential.UserName, credential.Password));
            }
        }

        /// <summary>
        /// Keeps written credentials and hands them out in native memory, as the Windows store does;
        /// a freed buffer is overwritten (as memory given back may be) and released at the end.
        /// </summary>
        private sealed class NativeCredentialStore : ICredentialManager, IDisposable
        {
            /// <summary>
            /// Entries are keyed by target name, so a second write to the same target replaces the
            /// earlier user name and blob.
            /// </summary>
            private readonly Dictionary<string, (string UserName, byte[] Blob)> stored = new Dictionary<string, (string, byte[])>();
            /// <summary>
            /// Freed buffers stay allocated until Dispose, so anything that reads them after
            /// freeing sees zeros instead of released memory.
            /// </summary>
            private readonly List<(IntPtr Buffer, IntPtr Blob, int Size)> freed = new List<(IntPtr, IntPtr, int)>();

            public bool WriteCredential(ref Credential userCredential, uint flags)
            {
                var blob = new byte[userCredential.CredentialBlobSize];
                // Exactly CredentialBlobSize bytes are copied, so a size of zero stores an empty
                // array.
                Marshal.Copy(userCredential.CredentialBlob, blob, 0, blob.Length);
                stored[userCredential.TargetName] = (userCredential.UserName, blob);
                return true;
            }

            public bool ReadCredential(string target, CredentialType type, uint flags, out IntPtr credentialPtr)
            {
                credentialPtr = IntPtr.Zero;
                // For an unknown target the method returns false and leaves credentialPtr as
                // IntPtr.Zero.
                if (!stored.TryGetValue(target, out var entry))
                {
                    return false;
                }

                // Each read gets its own unmanaged copy, so a caller never touches the stored
                // array.
                IntPtr blob = Marshal.AllocHGlobal(entry.Blob.Length);
                Marshal.Copy(entry.Blob, 0, blob, entry.Blob.Length);
                var credential = new Credential
                {
                    Type = type,
                    TargetName = target,
                    UserName = entry.UserName,
                    CredentialBlobSize = (uint)entry.Blob.Length,
                    CredentialBlob = blob
                };
                credentialPtr = Marshal.AllocHGlobal(Marshal.SizeOf<Credential>());
                // fDeleteOld is false because the block is newly allocated and holds no earlier
                // structure whose strings would need freeing.
                Marshal.StructureToPtr(credential, credentialPtr, false);
                return true;
            }

            public bool FreeCredential(IntPtr buffer)
            {
                var credential = Marshal.PtrToStructure<Credential>(buffer);
                // Zeroing the blob here imitates freed memory being reused.
                Marshal.Copy(new byte[credential.CredentialBlobSize], 0, credential.CredentialBlob, (int)credential.CredentialBlobSize);
                freed.Add((buffer, credential.CredentialBlob, (int)credential.CredentialBlobSize));
                return true;
            }

            public bool DeleteCredential(string target, CredentialType type, uint flags) => stored.Remove(target);

            public void Dispose()
            {
                foreach (var (buffer, blob, _) in freed)
                {
                    // DestroyStructure frees the unmanaged strings that StructureToPtr allocated
                    // for the string fields, before the block that holds them is released.
                    Marshal.DestroyStructure<Credential>(buffer);
                    Marshal.FreeHGlobal(buffer);
                    Marshal.FreeHGlobal(blob);
                }
            }
        }
    }
}
