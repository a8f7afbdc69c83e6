/*
 * Picks the first client certificate offered by WebView2 whose thumbprint matches a requested
 * thumbprint, returning null when none matches.
 */
namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography.X509Certificates;
    using Microsoft.Web.WebView2.Core;

    /// <summary>
    /// Cert Auth Helper
    /// </summary>
    public static class CertAuthHelper
    {
        /// <summary>
        /// Finds the best matching certificate.
        /// </summary>
        /// <param name="certificateList">The certificate list.</param>
        /// <param name="requiredThumbprint">The required thumb print.</param>
        /// <returns>CoreWebView2ClientCertificate.</returns>
        public static CoreWebView2ClientCertificate FindBestMatchingCertificate(IReadOnlyList<CoreWebView2ClientCertificate> certificateList, string requiredThumbprint)
        {
            foreach (CoreWebView2ClientCertificate item in certificateList)
            {
                X509Certificate2 cert = item.ToX509Certificate2();
                // Equals below compares case-sensitively, and X509 thumbprints are uppercase hex,
                // so "ab12…" is uppercased to "AB12…" before comparing; a null thumbprint throws
                // here unless the list is empty.
                requiredThumbprint = requiredThumbprint.ToUpper();
                if (cert.Thumbprint.Equals(requiredThumbprint))
                {
                    // The first match wins, so any later certificates with the same thumbprint are
                    // ignored.
                    return item;
                }
            }

            return null;
        }
    }
}
