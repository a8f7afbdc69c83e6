/*
 * Builds a data recovery agent policy blob for one certificate and returns it as a base64 string.
 * The certificate's DER bytes are read from the native CERT_CONTEXT behind its handle. A
 * marshalled RECOVERY_POLICY_1_1 is filled with revision 1.1, one key and lengths derived from the
 * certificate size, and the certificate bytes are appended right after that structure. The
 * combined buffer is then base64-encoded through two native calls, the first for the size and the
 * second for the text. Structure sizes come from static fields measured once by the marshaller.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Dratavo.Cryptography.NativeWrappers;

namespace Dratavo.Cryptography.DataRecovery
{
    /// <summary>
    /// Represents a Data recovery agent policy serializer.
    /// </summary>
    public static class DataRecoveryAgentPolicySerializer
    {
        /// <summary>
        /// Serializes a data recovery agent policy.
        /// </summary>
        /// <param name="recoveryAgentCertificate">
        /// Recovery agent certificate to use.
        /// <para />
        /// <b>Required.</b>
        /// </param>
        public static string Serialize(X509Certificate2 recoveryAgentCertificate)
        {
            // A null certificate is rejected here because its Handle is read next.
            if (recoveryAgentCertificate == null)
            {
                throw new ArgumentNullException(nameof(recoveryAgentCertificate));
            }

            // The header declares exactly one recovery key, matching the single certificate
            // appended below.
            const int RecoveryKeyCount = 1;
            //for windows 7-10 there is only 1 version of the RECOVERY_POLICY_1_1 structure
            const int MajorRevision = 1;
            const int MinorRevision = 1;
            // Public key sources from https://msdn.microsoft.com/en-sg/library/hh448190.aspx
            const int PublicKeySourceTagCertificate = 2;
            const uint CryptStringBase64 = 1;

            string serializedAgentPolicyString;
            IntPtr recoveryPolicyV11Ptr = IntPtr.Zero;
            try
            {
                // On Windows the certificate handle points to a CERT_CONTEXT, so pbCertEncoded
                // refers to memory owned by the certificate, which must not be disposed while this
                // runs.
                NativeMethods.CERT_CONTEXT certContext = Marshal.PtrToStructure<NativeMethods.CERT_CONTEXT>(recoveryAgentCertificate.Handle);

                uint certEncodedLength = certContext.cbCertEncoded;
                // Example: a 900-byte certificate gives a blob of RecoveryPolicy11Size + 900
                // bytes, header first and certificate last.
                long policyTotalLength = RecoveryPolicy11Size + certEncodedLength;

                byte[] encodedCert = new byte[certEncodedLength];
                Marshal.Copy(certContext.pbCertEncoded, encodedCert, 0, (int)certEncodedLength);

                NativeMethods.RECOVERY_POLICY_1_1 recoveryPolicyV11 = default(NativeMethods.RECOVERY_POLICY_1_1);
                // Each length field counts its own structure plus the trailing certificate, so all
                // grow by certEncodedLength.
                recoveryPolicyV11.RecoveryKeyList.PublicKeyInfo.Length = (uint)(EfsPublicKeyInfoSize + certEncodedLength);
                recoveryPolicyV11.RecoveryKeyList.PublicKeyInfo.KeySourceTag = PublicKeySourceTagCertificate;
                recoveryPolicyV11.RecoveryKeyList.PublicKeyInfo.CertificateInfo.CertificateLength = certEncodedLength;
                // The certificate field holds the size of EFS_PUBLIC_KEY_INFO rather than an
                // absolute position in the blob.
                recoveryPolicyV11.RecoveryKeyList.PublicKeyInfo.CertificateInfo.Certificate = (uint)(EfsPublicKeyInfoSize);
                recoveryPolicyV11.RecoveryPolicyHeader.MajorRevision = MajorRevision;
                recoveryPolicyV11.RecoveryPolicyHeader.MinorRevision = MinorRevision;
                recoveryPolicyV11.RecoveryPolicyHeader.RecoveryKeyCount = RecoveryKeyCount;
                recoveryPolicyV11.RecoveryKeyList.TotalLength = (uint)(RecoveryKey11Size + certEncodedLength);

                // The unmanaged buffer holds exactly one marshalled policy structure, so the
                // struct can be copied out as raw bytes.
                recoveryPolicyV11Ptr = Marshal.AllocHGlobal(RecoveryPolicy11Size);

                // fDeleteOld is false because the freshly allocated memory holds no earlier
                // structure to release.
                Marshal.StructureToPtr(recoveryPolicyV11, recoveryPolicyV11Ptr, false);

                byte[] policyAsBytes = new byte[policyTotalLength];
                Array.Clear(policyAsBytes, 0, policyAsBytes.Length);

                // Copying in the policy version header
                Marshal.Copy(recoveryPolicyV11Ptr, policyAsBytes, 0, RecoveryPolicy11Size);

                // Copying in the encoded x509 cert in the policy
                Marshal.Copy(certContext.pbCertEncoded, policyAsBytes, RecoveryPolicy11Size, (int)certEncodedLength);

                uint anySize = 0;
                // Call to get the size of the serialized Data recovery agent policy, which contains the encoded cert
                NativeMethods.CryptBinaryToString(policyAsBytes, (uint)policyTotalLength, CryptStringBase64, null, ref anySize);

                // The first call's required size sets the builder's capacity, so the second call
                // can fill it.
                StringBuilder bufferForSerializedAgentPolicy = new StringBuilder((int)anySize);

                // Second call to actually serialise the recovery policy and encoded cert into the buffer
                NativeMethods.CryptBinaryToString(policyAsBytes, (uint)policyTotalLength, CryptStringBase64, bufferForSerializedAgentPolicy, ref anySize);

                serializedAgentPolicyString = bufferForSerializedAgentPolicy.ToString();
            }
            finally
            {
                // The pointer stays Zero if allocation never happened, so only memory that was
                // obtained is freed, including when an exception is thrown.
                if (recoveryPolicyV11Ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(recoveryPolicyV11Ptr);
                }
            }

            return serializedAgentPolicyString;
        }

        #region Helper members

        /// <summary>
        /// These are marshalled (unmanaged) sizes, and they are the ones the length fields and
        /// buffer offsets above depend on.
        /// </summary>
        private static readonly int RecoveryKey11Size = Marshal.SizeOf<NativeMethods.RECOVERY_KEY_1_1>();
        private static readonly int RecoveryPolicy11Size = Marshal.SizeOf<NativeMethods.RECOVERY_POLICY_1_1>();
        private static readonly int EfsPublicKeyInfoSize = Marshal.SizeOf<NativeMethods.EFS_PUBLIC_KEY_INFO>();
        #endregion
    }
}
