using System;
using System.Runtime.InteropServices;

namespace Dratavo.XTSocket.Windows.Interop.SafeHandles
{
    /// <summary>
    /// Safe ACL handle.
    /// </summary>
    internal sealed class SafeAclHandle : SafeHandle
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SafeAclHandle() : base(IntPtr.Zero, true)
        {
        }

        /// <inheritdoc/>
        public override bool IsInvalid => handle == IntPtr.Zero;

        /// <inheritdoc/>
        protected override bool ReleaseHandle() => Kernel32.LocalFree(handle) == IntPtr.Zero;
    }
}
