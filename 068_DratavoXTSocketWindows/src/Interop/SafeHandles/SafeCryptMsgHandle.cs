/*
 * Owns a native cryptographic message handle and closes it through CryptMsgClose on dispose or
 * finalization, unless the handle is zero or minus one.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;

namespace Dratavo.XTSocket.Windows.Interop.SafeHandles
{
    /// <summary>
    /// Safe cryptography message handle.
    /// </summary>
    internal sealed class SafeCryptMsgHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a close failed.
        /// </summary>
        [DllImport("crypt32.dll", EntryPoint = "CryptMsgClose", SetLastError = true)]
        private static extern bool CryptMsgClose(IntPtr hCryptMsg);

        /// <inheritdoc/>
        public SafeCryptMsgHandle() : base(true)
        {
        }

        /// <inheritdoc/>
        protected override bool ReleaseHandle() => CryptMsgClose(handle);
    }
}
