using System;
using System.Runtime.InteropServices;

namespace Dratavo.XTSocket.Windows.Interop
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct SECURITY_ATTRIBUTES
    {
        /// <summary>
        /// nLength must hold the marshalled size of this struct.
        /// </summary>
        public int nLength;
        public IntPtr lpSecurityDescriptor;
        /// <summary>
        /// Win32 BOOL is 4 bytes, and the attribute marshals the field as such.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool bInheritHandle;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct TRUSTEE
    {
        public IntPtr pMultipleTrustee;
        public int MultipleTrusteeOperation;
        public int TrusteeForm;
        public int TrusteeType;
        /// <summary>
        /// ptstrName points to a SID or to a name, depending on TrusteeForm.
        /// </summary>
        public IntPtr ptstrName;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct EXPLICIT_ACCESS
    {
        public uint grfAccessPermissions;
        public uint grfAccessMode;
        public uint grfInheritance;
        public TRUSTEE Trustee;
    }

    /// <summary>
    /// Only the members in use are declared, and their numbers are Win32 values.
    /// </summary>
    internal enum ACCESS_MODE : uint
    {
        GRANT_ACCESS = 1
    }

    internal enum SECURITY_TRUSTEE_TYPE
    {
        TRUSTEE_IS_WELL_KNOWN_GROUP = 5
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct MEMORYSTATUSEX
    {
        /// <summary>
        /// dwLength must be set to the struct size before GlobalMemoryStatusEx is called.
        /// </summary>
        public uint dwLength;
        public uint dwMemoryLoad;
        public ulong ullTotalPhys;
        public ulong ullAvailPhys;
        public ulong ullTotalPageFile;
        public ulong ullAvailPageFile;
        public ulong ullTotalVirtual;
        public ulong ullAvailVirtual;
        public ulong ullAvailExtendedVirtual;
    }
}
