using Dratavo.XTSocket.Windows.Interop.SafeHandles;
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Dratavo.XTSocket.Windows.Interop
{
    /// <summary>
    /// advapi32.dll calls that build the security descriptor of the pipe.
    /// </summary>
    internal static class AdvApi32
    {
        /// <summary>
        /// The result is a Win32 error code, 0 on success, rather than a bool. The new ACL comes
        /// back as a SafeAclHandle.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern uint SetEntriesInAcl(int cCountOfExplicitEntries, ref EXPLICIT_ACCESS pListOfExplicitEntries,
            SafeAclHandle oldAcl, out SafeAclHandle newAcl);

        /// <summary>
        /// cbSid holds the buffer size on input and the bytes written or needed on output.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CreateWellKnownSid(WellKnownSidType wellKnownSidType, IntPtr domainSid, IntPtr pSid,
            ref int cbSid);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool InitializeSecurityDescriptor(IntPtr pSecurityDescriptor, int dwRevision);

        /// <summary>
        /// The descriptor must first be set up by InitializeSecurityDescriptor. bDaclPresent true
        /// applies the given DACL.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool SetSecurityDescriptorDacl(IntPtr pSecurityDescriptor, bool bDaclPresent,
            SafeAclHandle pDacl, bool bDaclDefaulted);
    }
}
