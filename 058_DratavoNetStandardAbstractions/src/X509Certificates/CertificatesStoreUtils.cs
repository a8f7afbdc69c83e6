namespace Dratavo.NetStandard.X509Certificates
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using Dratavo.NetStandard.Abstractions;

    /// <summary>
    /// Certificate store look-ups and PEM text.
    /// </summary>
    public static class CertificatesStoreUtils
    {
        /// <summary>
        /// Returns the certificates each configuration finds, store by store in the given order. A
        /// configuration without a find value takes every certificate of its store. With validOnly,
        /// a certificate outside its validity period is skipped (no chain is built: these are the
        /// certificates to trust).
        /// </summary>
        public static IEnumerable<X509Certificate2> FindCertificates(IEnumerable<CertificateStoreSearchConfiguration> configurations, bool validOnly)
        {
            if (configurations == null) throw new ArgumentNullException(nameof(configurations));

            var certificates = new List<X509Certificate2>();
            foreach (var configuration in configurations)
            {
                using (var store = new X509Store(configuration.StoreName, configuration.StoreLocation))
                {
                    store.Open(OpenFlags.ReadOnly);
                    var found = configuration.FindValue == null
                        ? store.Certificates.Cast<X509Certificate2>()
                        : store.Certificates.Find(configuration.FindType, configuration.FindValue, false).Cast<X509Certificate2>();
                    var now = DateTime.Now;
                    certificates.AddRange(found.Where(c => !validOnly || (c.NotBefore <= now && now <= c.NotAfter)));
                }
            }

            return certificates;
        }

        /// <summary>
        /// The certificate as PEM text: "-----BEGIN CERTIFICATE-----", the Base64 DER in lines of
        /// 64 characters, "-----END CERTIFICATE-----".
        /// </summary>
        public static string ToPemCertificateText(this X509Certificate2 certificate)
        {
            if (certificate == null) throw new ArgumentNullException(nameof(certificate));

            var base64 = Convert.ToBase64String(certificate.RawData);
            var pem = new StringBuilder("-----BEGIN CERTIFICATE-----\n");
            for (var i = 0; i < base64.Length; i += 64)
            {
                pem.Append(base64, i, Math.Min(64, base64.Length - i)).Append('\n');
            }

            return pem.Append("-----END CERTIFICATE-----").ToString();
        }
    }
}
