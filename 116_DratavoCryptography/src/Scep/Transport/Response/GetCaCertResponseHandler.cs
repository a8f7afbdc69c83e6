using System;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Dratavo.Cryptography.Scep.Transport.Response
{
    public class GetCaCertResponseHandler : IScepResponseHandler<X509Certificate2Collection>
    {
        private const string RaCert = "application/x-x509-ca-ra-cert";
        private const string CaCert = "application/x-x509-ca-cert";

        /// <summary>
        /// The content type selects the format: "x-x509-ca-cert" is a single certificate, and
        /// "x-x509-ca-ra-cert" is a PKCS#7 bundle holding several certificates.
        /// </summary>
        public X509Certificate2Collection GetResponse(byte[] responseContent, string responseMimeType)
        {
            // On an unexpected type, the body is decoded as text into the exception message to
            // help with diagnosis.
            if (string.IsNullOrEmpty(responseMimeType) || (!responseMimeType.StartsWith(CaCert) && !responseMimeType.StartsWith(RaCert)))
            {
                throw new InvalidOperationException(
                    $@"Unable to get CA certificates from SCEP server. Invalid response content type '{responseMimeType
                        }'.{Environment.NewLine}Response content:{Environment.NewLine}{Encoding.Default.GetString(responseContent)}");
            }

            try
            {
                var result = new X509Certificate2Collection();
                // The prefix match also accepts parameters such as a charset after the media type.
                if (responseMimeType.StartsWith(CaCert))
                {
                    result.Add(new X509Certificate2(responseContent));
                }
                else
                {
                    var p7B = new SignedCms();
                    p7B.Decode(responseContent);
                    result.AddRange(p7B.Certificates);
                }

                return result;
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Unable to get CA certificates from SCEP server. Failed to handle response.", e);
            }
        }
    }
}
