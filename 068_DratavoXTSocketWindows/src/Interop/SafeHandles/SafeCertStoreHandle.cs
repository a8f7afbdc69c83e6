/*
 * Owns a native certificate store handle and closes it through CertCloseStore on dispose or
 * finalization; zero and minus one count as invalid.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;

namespace Dratavo.XTSocket.Windows.Interop.SafeHandles
{
    /// <summary>
    /// Safe certificate store handle.
    /// </summary>
    internal sealed class SafeCertStoreHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// ReleaseHandle passes flags 0, so neither a forced nor a checked close is requested.
        /// </summary>
        [DllImport("crypt32.dll", EntryPoint = "CertCloseStore", SetLastError = true)]
        private static extern bool CertCloseStore(IntPtr hCertStore, int dwFlags);

        /// <inheritdoc/>
        public SafeCertStoreHandle() : base(true)
        {
        }

        /// <inheritdoc/>
        protected override bool ReleaseHandle() => CertCloseStore(handle, 0);
    }
}
