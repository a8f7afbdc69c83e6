/*
 * Gives the managed layout of a Windows credential record and its type codes, so credentials can
 * be marshalled to and from native credential calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Credentials
{
	using System;
	using System.Runtime.InteropServices;
	using System.Runtime.InteropServices.ComTypes;
    using System.Security.Principal;

    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// Field order, field types and the Unicode charset must match the native record exactly, or
    /// marshalling reads the wrong fields. CredentialBlob points to CredentialBlobSize bytes of
    /// unmanaged memory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct Credential
	{
		public uint Flags;
		public CredentialType Type;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string TargetName;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string Comment;
		public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
		public uint CredentialBlobSize;
		public IntPtr CredentialBlob;
		public uint Persist;
		public uint AttributeCount;
		public IntPtr Attributes;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string TargetAlias;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string UserName;
	}

    internal enum CredentialType : int
	{
		Generic = 1,
		DomainPassword = 2,
		DomainCertificate = 3,
		DomainVisiblePassword = 4,
		GenericCertificate = 5,
		DomainExtended = 6,
		Maximum = 7,      // Maximum supported cred type
		/// <summary>
		/// Sits 1000 above Maximum.
		/// </summary>
		MaximumEx = Maximum + 1000,  // Allow new applications to run on old OSes
    }
}
