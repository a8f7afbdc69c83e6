/*
 * Declares a COM interop view of a dual, dispatchable interface, so each method is reached through
 * its DispId and its strings cross the boundary as BSTRs. File queries take a path, and
 * GetFileType yields a FILE_TYPE that GetFileRuleCollection and GetFileExtensions accept. Package
 * listing works through a handle: FindPackages writes out an int handle, which GetNextPackageInfo
 * reads from and ClosePackageHandle takes back.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Dratavo.InfoExtraction.Data.AppLocker
{
    /// <summary>Classes, structures, and interface definitions for AppIdPolicyHelper.</summary>
    [ComImport]
    [Guid("D500522D-465B-4C83-8008-00C4EC90A859")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface IAppIdPolicyHelper
    {
        /// <summary>
        /// The returned FILE_TYPE is the input type for the next two methods.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        [return: ComAliasName("Microsoft.Security.ApplicationId.PolicyManagement.PolicyEngine.FILE_TYPE")]
        FILE_TYPE GetFileType([In] [MarshalAs(UnmanagedType.BStr)] string bstrFilePath);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetFileRuleCollection([In] [ComAliasName("Microsoft.Security.ApplicationId.PolicyManagement.PolicyEngine.FILE_TYPE")] FILE_TYPE eFileType);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetFileExtensions([In] [ComAliasName("Microsoft.Security.ApplicationId.PolicyManagement.PolicyEngine.FILE_TYPE")] FILE_TYPE eFileType);

        /// <summary>
        /// The hash comes back as a SAFEARRAY of unsigned bytes, marshaled into a byte array.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)]
        byte[] CalculateFileHash([In] [MarshalAs(UnmanagedType.BStr)] string bstrFilePath);

        /// <summary>
        /// Four results come back through out parameters, with the version as one 64-bit unsigned
        /// value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        void CalculateFilePublisher([In] [MarshalAs(UnmanagedType.BStr)] string bstrFilePath, [MarshalAs(UnmanagedType.BStr)] out string pbstrPublisherName, [MarshalAs(UnmanagedType.BStr)] out string pbstrProductName, [MarshalAs(UnmanagedType.BStr)] out string pbstrBinaryName, out ulong pulBinaryVersion);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string NormalizeFilePath([In] [MarshalAs(UnmanagedType.BStr)] string bstrFilePath);

        /// <summary>
        /// The wildcard flag is declared as int, not bool, so callers pass an integer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string EncodeFilePublisherInformation([In] [MarshalAs(UnmanagedType.BStr)] string bstrInformation, [In] int bIngoreWildCharacters);

        /// <summary>
        /// Takes a single BSTR and, unlike EncodeFilePublisherInformation, has no wildcard flag.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string DecodeFilePublisherInformation([In] [MarshalAs(UnmanagedType.BStr)] string bstrInformation);

        /// <summary>
        /// A rule in XML text goes in, and the compiled form comes back as a BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string CompileRule([In] [MarshalAs(UnmanagedType.BStr)] string bstrXmlRule);

        /// <summary>
        /// Has the same out-parameter shape as CalculateFilePublisher, including the 64-bit
        /// version.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        void CalculateAppxFilePublisher([In] [MarshalAs(UnmanagedType.BStr)] string bstrFilePath, [MarshalAs(UnmanagedType.BStr)] out string pbstrPublisherName, [MarshalAs(UnmanagedType.BStr)] out string pbstrProductName, [MarshalAs(UnmanagedType.BStr)] out string pbstrBinaryName, out ulong pulBinaryVersion);

        /// <summary>
        /// The handle arrives through an out parameter and is needed for the next two calls.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        void FindPackages(out int packageInfoHandle);

        /// <summary>
        /// Reads package fields for the given handle through six out parameters, with the version
        /// as a 64-bit value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(12)]
        void GetNextPackageInfo([In] int packageInfoHandle, [MarshalAs(UnmanagedType.BStr)] out string pbstrPublisherName, [MarshalAs(UnmanagedType.BStr)] out string pbstrPackageName, out ulong ppPackageVersion, [MarshalAs(UnmanagedType.BStr)] out string pbstrDisplayName, [MarshalAs(UnmanagedType.BStr)] out string pbstrPublisherDisplayName, [MarshalAs(UnmanagedType.BStr)] out string pbstrIconPath);

        /// <summary>
        /// Takes back the handle obtained from FindPackages.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(13)]
        void ClosePackageHandle([In] int packageInfoHandle);

        /// <summary>
        /// The color is returned as a raw unsigned 32-bit value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(14)]
        uint GetImmersiveBackgroundColor();
    }
}
