/*
 * Owns a native certificate context and frees it through CertFreeCertificateContext when the
 * handle is disposed or finalized; zero and minus one count as invalid and are never freed.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;

namespace Dratavo.XTSocket.Windows.Interop.SafeHandles
{
    /// <summary>
    /// Safe certificate handle class definition.
    /// </summary>
    internal sealed class SafeCertContextHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// The boolean result of this call is passed straight back as ReleaseHandle's success flag.
        /// </summary>
        [DllImport("crypt32.dll", EntryPoint = "CertFreeCertificateContext", SetLastError = true)]
        private static extern bool CertFreeCertificateContext(IntPtr pCertContext);

        /// <summary>
        /// Constructor.
        /// </summary>
        public SafeCertContextHandle() : base(true)
        {
        }

        /// <inheritdoc/>
        protected override bool ReleaseHandle() => CertFreeCertificateContext(handle);
    }
}
