/*
 * Declares a managed COM interop wrapper for the AppLocker policy engine helper, together with the
 * file type enum its methods take and return. Each method has no managed body; the runtime
 * forwards the call to the COM object by its DispId and marshals strings as BSTRs. Package listing
 * needs a fixed order: FindPackages opens a handle, GetNextPackageInfo reads entries through it,
 * and ClosePackageHandle releases it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Dratavo.InfoExtraction.Data.AppLocker
{
	/// <summary>
	/// Members take the implicit values 0 to 5, so their order must match the native enum, since
	/// only the integer crosses the COM boundary.
	/// </summary>
	public enum FILE_TYPE
	{
		/// <summary>
		/// Value 0, which is also the default of an uninitialized FILE_TYPE.
		/// </summary>
		FILE_TYPE_NOT_SUPPORTED,
		FILE_TYPE_EXE,
		FILE_TYPE_DLL,
		FILE_TYPE_WINDOWS_INSTALLER,
		FILE_TYPE_SCRIPT,
		FILE_TYPE_APPX
	}


	/// <summary>
	/// ComImport with FCanCreate lets new AppIdPolicyHelperClass() create the COM object from the
	/// class GUID; ClassInterfaceType.None means no class interface is generated.
	/// </summary>
	[ComImport]
	[Guid("0AEA3667-1039-43FF-8D21-B1A162090671")]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[ClassInterface(ClassInterfaceType.None)]
	public class AppIdPolicyHelperClass : AppIdPolicyHelper, IAppIdPolicyHelper
	{
		[DispId(1)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: ComAliasName("Microsoft.Security.ApplicationId.PolicyManagement.PolicyEngine.FILE_TYPE")]
		public virtual extern FILE_TYPE GetFileType([In] [MarshalAs(UnmanagedType.BStr)] string bstrFilePath);


		[DispId(2)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string GetFileRuleCollection(
			[In] [ComAliasName("Microsoft.Security.ApplicationId.PolicyManagement.PolicyEngine.FILE_TYPE")]
			FILE_TYPE eFileType);

		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string GetFileExtensions([In] [ComAliasName("Microsoft.Security.ApplicationId.PolicyManagement.PolicyEngine.FILE_TYPE")] FILE_TYPE eFileType);

		
		/// <summary>
		/// The hash comes back as a SAFEARRAY of unsigned bytes, which the marshaler turns into a
		/// managed byte array.
		/// </summary>
		[DispId(4)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)]
		public virtual extern byte[] CalculateFileHash([In] [MarshalAs(UnmanagedType.BStr)] string bstrFilePath);


		/// <summary>
		/// Results arrive only through the out parameters; the binary version is returned as one
		/// 64-bit value.
		/// </summary>
		[DispId(5)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void CalculateFilePublisher([In] [MarshalAs(UnmanagedType.BStr)] string bstrFilePath,
			[MarshalAs(UnmanagedType.BStr)] out string pbstrPublisherName,
			[MarshalAs(UnmanagedType.BStr)] out string pbstrProductName,
			[MarshalAs(UnmanagedType.BStr)] out string pbstrBinaryName, out ulong pulBinaryVersion);
		
		[DispId(6)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string NormalizeFilePath([In] [MarshalAs(UnmanagedType.BStr)] string bstrFilePath);

		
		/// <summary>
		/// The second argument is passed as a plain 32-bit int flag, not a managed bool.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(7)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string EncodeFilePublisherInformation([In] [MarshalAs(UnmanagedType.BStr)] string bstrInformation, [In] int bIngoreWildCharacters);
		

		
		[DispId(8)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern string DecodeFilePublisherInformation([In] [MarshalAs(UnmanagedType.BStr)] string bstrInformation);


		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(9)]
		public virtual extern string CompileRule([In] [MarshalAs(UnmanagedType.BStr)] string bstrXmlRule);
		
		
		/// <summary>
		/// Same output shape as CalculateFilePublisher, but reached through its own DispId.
		/// </summary>
		[DispId(10)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void CalculateAppxFilePublisher([In] [MarshalAs(UnmanagedType.BStr)] string bstrFilePath,
			[MarshalAs(UnmanagedType.BStr)] out string pbstrPublisherName,
			[MarshalAs(UnmanagedType.BStr)] out string pbstrProductName,
			[MarshalAs(UnmanagedType.BStr)] out string pbstrBinaryName, out ulong pulBinaryVersion);

		/// <summary>
		/// The handle written here is the one GetNextPackageInfo and ClosePackageHandle expect;
		/// each opened handle should be closed.
		/// </summary>
		[DispId(11)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void FindPackages(out int packageInfoHandle);
		
		
		/// <summary>
		/// Every field of one package record comes back through the out parameters.
		/// </summary>
		[DispId(12)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void GetNextPackageInfo([In] int packageInfoHandle, [MarshalAs(UnmanagedType.BStr)] out string pbstrPublisherName, [MarshalAs(UnmanagedType.BStr)] out string pbstrPackageName, out ulong ppPackageVersion, [MarshalAs(UnmanagedType.BStr)] out string pbstrDisplayName, [MarshalAs(UnmanagedType.BStr)] out string pbstrPublisherDisplayName, [MarshalAs(UnmanagedType.BStr)] out string pbstrIconPath);

		[DispId(13)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void ClosePackageHandle([In] int packageInfoHandle);

		/// <summary>
		/// The color is returned as a raw uint.
		/// </summary>
		[DispId(14)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern uint GetImmersiveBackgroundColor();
	}
}
