using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Dratavo.CompanyHub
{
    /// <summary>
    /// This class represents the parameters for publishing an enterprise app to the store.
    /// </summary>
    public class AppStoreParameters
    {
        private const string Localhost = "localhost";
        private const string AppxExtension = ".APPX";
        private const string XapExtension = ".XAP";
        private string _uri = string.Empty;

        /// <summary>
        /// This constructor takes bool value to initiate loading of default values or not
        /// </summary>
        /// <param name="loadDefaults"></param>
        public AppStoreParameters(bool loadDefaults)
        {
            Aet=new AppEnrollToken(loadDefaults);
        }

        /// <summary>
        /// Get or sets the object of type AppEnrollToken.
        /// </summary>
        public AppEnrollToken Aet { get; set; }

        /// <summary>
        /// Gets or sets the a value indicating whether the file was genrated by MobiControl or CompanyHub
        /// </summary>
        public bool UseMobiControlGeneratedUri { get; set; }

        /// <summary>
        /// Gets or sets the name of file uploaded by hub.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Uri.
        /// </summary>
        public string Uri
        {
            get
            {
                return _uri;
            }
            set
            {
                // Null, empty and whitespace-only values are kept as given, without expansion.
                if (String.IsNullOrEmpty(value) || String.IsNullOrEmpty(value.Trim()))
                    _uri = value;
                else
                {
                    // A value without a scheme separator is treated as an install id and turned
                    // into a URL on this host; this does a DNS lookup on every such assignment.
                    if (value.Contains(@"://"))
                        _uri = value;
                    else
                    {
                        //get the uri of our site
                        var appName = System.Net.Dns.GetHostEntry(Localhost).HostName;

                        //save the uri. we do this so that the sotistore can
                        //download the native app from our server
                        _uri = String.Format(CultureInfo.InvariantCulture, @"http://{0}/WP8Extentions/install/?id={1}", appName, value);
                    }
                    
                }
            }
        }

        /// <summary>
        /// True only when an enterprise id is configured, the required source is present (Name when
        /// the generated URI is used, otherwise Uri), and ProductId parses as a Guid.
        /// </summary>
        public bool HubAppValid
        {
            get
            {
                if (EnterpriseConfigured)
                {
                    if ((UseMobiControlGeneratedUri && !String.IsNullOrEmpty(Name)) ||
                    (!UseMobiControlGeneratedUri && !String.IsNullOrEmpty(Uri)))
                    {
                        Guid guid;
                        return Guid.TryParse(ProductId, out guid);
                    }
                }
                return false;
            }
        }
        public string ProductId { get; set; }
        public string CertCriteria { get; set; }

        /// <summary>
        /// Enterprise ID that is used for signing the aetx file
        /// </summary>
        public string EnterpriseId
        {
            get
            {
                // Throws if Aet, its Token or EnterpriseId has been set to null.
                return Aet.Token.EnterpriseId.Value;
            }
            set
            {
                Aet.Token.EnterpriseId.Value = value;
            }
        }

        /// <summary>
        /// Gets whether or not an Enterprise ID has been configured.
        /// </summary>
        public bool EnterpriseConfigured
        {
            get
            {
                // Aet.Valid is checked before EnterpriseId is read, so a missing token yields
                // false instead of an exception.
                return (Aet != null && Aet.Valid && !String.IsNullOrEmpty(EnterpriseId));
            }
        }

        /// <summary>
        /// A null or unrecognised extension gives false; the comparison ignores case. For example,
        /// "app.XAP" with version 8.0 gives true, and ".appx" with 8.0 gives false.
        /// </summary>
        public static bool IsDeviceSupported(float version, string uri)
        {
            var extension = (GetExtensionFromUri(uri) ?? string.Empty).ToUpper();
            switch (extension)
            {
                case AppxExtension:
                    // The 8.1 literal is a double, so the float version is widened before the
                    // comparison.
                    return version >= 8.1;
                case XapExtension:
                    return version >= 8d;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns the file extension of the HTTP URI
        /// </summary>
        /// <param name="uri">Uri which may have an extension</param>
        /// <returns>the file extension with a leading period</returns>
        public static string GetExtensionFromUri(string uri)
        {
            try
            {
                // Matches from the last period to the end, so "a.b.xap" gives ".xap" and text
                // without a period gives an empty string.
                Regex rgx = new Regex(@"\.[^\.]*$");
                if (uri == null)
                    return string.Empty;
                if (uri.Contains(@"://"))
                {
                    var builder = new UriBuilder(uri);
                    return (from files in new[] { builder.Path }.Concat(builder.Query.Split(new[] { '?', '&' }))
                            let file = rgx.Match(files).Value
                            where !(new[] { string.Empty, null }).Contains(file)
                            select file).FirstOrDefault();
                }
                return rgx.Match(uri).Value;
            }
            // in the case that the Uri was uploaded instead of a URL
            catch (UriFormatException)
            {
                return string.Empty;
            }
        }

        public bool IsDeviceSupported(float version)
        {
            return IsDeviceSupported(version, Uri);
        }
    }
}
