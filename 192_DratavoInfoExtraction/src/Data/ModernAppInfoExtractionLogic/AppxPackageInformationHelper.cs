namespace Dratavo.InfoExtraction.Data.ModernAppInfoExtractionLogic
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// A helper class to generate common information from APPX headers
    /// </summary>
    public static class AppxPackageInformationHelper
    {
        /// <summary>
        /// Generates the packagefullname by based on the name, architecture, publisher, version and resource id of
        /// the application.
        /// </summary>
        /// <param name="name">The name of the app.</param>
        /// <param name="architecture">The processor architecture of the app.</param>
        /// <param name="publisher">The app publisher string.</param>
        /// <param name="version">The version of the app.</param>
        /// <param name="resourceId">The resource id of the app.</param>
        /// <param name="isBundle">if set to <c>true</c> [is bundle].</param>
        /// <returns>
        /// Generated package full name
        /// </returns>
        public static string GeneratePackageFullName(string name, string architecture, string publisher, string version,
            string resourceId, bool isBundle)
        {
            // Null parts become empty text so the format still yields five underscore-separated
            // fields; only the architecture gets a real default.
            if (name == null)
            {
                name = string.Empty;
            }

            if (publisher == null)
            {
                publisher = string.Empty;
            }

            if (version == null)
            {
                version = string.Empty;
            }
            if (string.IsNullOrWhiteSpace(architecture))
            {
                architecture = "neutral";
            }

            if (resourceId == null)
            {
                resourceId = isBundle ? "~" : string.Empty;
            }

            // The field order is name, version, architecture, resource id, publisher hash, with
            // the invariant culture so the output never depends on the machine locale.
            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}_{3}_{4}", name, version, architecture,
                resourceId, GeneratePublisherHash(publisher));
        }

        /// <summary>
        /// Generates the Package family name based on name and publisher
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="publisher">
        /// The publisher.
        /// </param>
        public static string GeneratePackageFamilyName(string name, string publisher)
        {
            // The family name is only the name plus the publisher hash, so it stays the same
            // across versions, architectures and resource ids.
            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}", name, GeneratePublisherHash(publisher));
        }

        /// <summary>
        /// Generates the publisher hash.
        /// </summary>
        /// <param name="publisher">The publisher.</param>
        /// <returns></returns>
        private static string GeneratePublisherHash(string publisher)
        {
            using (var sha256 = SHA256.Create())
            {
                // The publisher text is hashed as UTF-16LE (Encoding.Unicode), so the same
                // publisher in another encoding gives a different hash.
                byte[] hash = sha256.ComputeHash(Encoding.Unicode.GetBytes(publisher));
                // Only the first 8 of the 32 hash bytes are kept; 64 bits in Crockford Base32 give
                // 13 characters, lower-cased and unpadded.
                return Base32Encoding.EncodeCrockford(hash.Take(8).ToArray(), false).ToLower(CultureInfo.InvariantCulture);
            }
        }
    }
}
