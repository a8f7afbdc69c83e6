/*
 * Loads a native library by path at call time, finds its GenerateMCCert export, and calls it to
 * produce a certificate and a key from a given root certificate, root key and subject names. Both
 * results are returned as strings. The library is freed on every path after a successful load. The
 * return value is 0 on success; otherwise it is a Win32 error code, or -1 when the OS reports
 * none.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Dratavo.TelnoNex.TunnelService
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Capacity of each output buffer, and the length passed to the native code for it.
        /// </summary>
        private const int BufferSize = 4096;
        /// <summary>
        /// Passed unchanged as nSignatureAlgIndex on every call.
        /// </summary>
        private const int SignatureAlgorithm = 2;

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string libname);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        /// <summary>
        /// Unicode marshalling passes each StringBuilder as a UTF-16 buffer that the native code
        /// can fill in place.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate Int32 GenerateMCCert(
            StringBuilder psRootCertBuf,
            StringBuilder psRootKeyBuf,
            StringBuilder sbAltSubjectNames,
            Int32 nCertType,
            StringBuilder psCertBuf,
            Int32 nCertBufLen,
            StringBuilder psKeyBuf,
            Int32 nKeyBufLen,
            Int32 nSignatureAlgIndex
        );

        public static int GenerateCertificate(string fileName, string rootCert, string rootKey, string subjectName, int certType, out string certData, out string keyData)
        {
            certData = null;
            keyData = null;

            IntPtr libraryHandle = LoadLibrary(fileName);
            if (libraryHandle == IntPtr.Zero)
            {
                // Valid because LoadLibrary is declared with SetLastError. A zero code becomes -1,
                // so a failure is never reported as the success value 0.
                var result = Marshal.GetLastWin32Error();
                if (result == 0)
                {
                    return -1;
                }

                return result;
            }

            IntPtr functionHandle = GetProcAddress(libraryHandle, "GenerateMCCert");
            if (functionHandle == IntPtr.Zero)
            {
                var result = Marshal.GetLastWin32Error();
                FreeLibrary(libraryHandle);
                if (result == 0)
                {
                    return -1;
                }

                return result;
            }

            var certBuffer = new StringBuilder(BufferSize);
            var keyBuffer = new StringBuilder(BufferSize);
            var callResult = 0;

            try
            {
                // Only a native return of 1 counts as success. An exception leaves callResult at
                // 0, which takes the failure path.
                callResult = Marshal.GetDelegateForFunctionPointer<GenerateMCCert>(functionHandle)(
                    new StringBuilder(rootCert),
                    new StringBuilder(rootKey),
                    new StringBuilder(subjectName),
                    certType,
                    certBuffer,
                    BufferSize,
                    keyBuffer,
                    BufferSize,
                    SignatureAlgorithm);
            }
            catch
            {
            }

            if (callResult != 1)
            {
                var result = Marshal.GetLastWin32Error();
                FreeLibrary(libraryHandle);
                if (result == 0)
                {
                    return -1;
                }

                return result;
            }

            // The output StringBuilders are managed objects, so they can still be read after the
            // library is freed.
            FreeLibrary(libraryHandle);

            // On every failure path both out values stay null.
            certData = certBuffer.ToString();
            keyData = keyBuffer.ToString();

            return 0;
        }
    }
}
