using System;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using log4net;

namespace Dratavo.Cryptography.Scep.Transport.Response
{
    public class GetCertResponseHandler : IScepResponseHandler<X509Certificate2>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly X509Certificate2 _certificate;

        public GetCertResponseHandler(X509Certificate2 certificate)
        {
            _certificate = certificate;
        }

        /// <summary>
        /// A reply that fails IsValid is logged by how many certificates it carried, then rejected
        /// with InvalidOperationException.
        /// </summary>
        public X509Certificate2 GetResponse(byte[] responseContent, string responseMimeType)
        {
            var signedCms = MessageHelper.Unwrap(responseContent);
            if (IsValid(signedCms))
            {
                return MessageHelper.DecodeAndDecrypt(signedCms.ContentInfo.Content, _certificate);
            }

            var numberOfCerts = signedCms.Certificates?.Count ?? 0;
            if (numberOfCerts == 0)
                Log.Error("Response from the CA server did not contain any certificates");
            else
                Log.Error("Response from the CA server has wrong format");
            throw new InvalidOperationException("Unable to retrieve certificate from response as it appears to be invalid.");
        }

        /// <summary>
        /// A reply is valid when it has at least one signer and that first signer has either no
        /// signed attributes or a success status.
        /// </summary>
        private static bool IsValid(SignedCms signedCms)
        {
            return signedCms.SignerInfos.Count > 0 &&
                   (signedCms.SignerInfos[0].SignedAttributes.Count == 0 || IsSuccess(signedCms.SignerInfos[0].SignedAttributes));
        }

        /// <summary>
        /// Attributes other than the status OID are skipped. The value check reads the third raw
        /// byte, the first content byte after a two-byte DER tag and length. For example, a
        /// PrintableString "0" is 13 01 30, and byte 0x30 is '0', which parses to 0.
        /// </summary>
        private static bool IsSuccess(CryptographicAttributeObjectCollection signedAttributes)
        {
            foreach (CryptographicAttributeObject attribute in signedAttributes)
            {
                if (attribute.Oid.Value != "2.16.840.1.113733.1.9.3")
                {
                    continue;
                }

                // Values too short to have a content byte are skipped instead of causing an index
                // error.
                if (attribute.Values.Count == 0 || attribute.Values[0].RawData.Length < 3)
                {
                    continue;
                }

                int attributeVal;
                if (int.TryParse(((char) attribute.Values[0].RawData[2]).ToString(CultureInfo.InvariantCulture), out attributeVal)
                    && attributeVal == 0)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
