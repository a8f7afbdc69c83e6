using System;

namespace Dratavo.CloudLink.NetStandard
{
    /// <summary>
    /// Consists of supporting CloudLink configuration utilities.
    /// </summary>
    public static class CloudLinkConfigurationUtils
    {
        /// <summary>
        /// These names are compared ignoring case, so "rtls" and "RTLS" select the same
        /// application.
        /// </summary>
        private const string Identity = "Identity";
        private const string RTLS = "RTLS";
        private const string Connect = "Connect";

        /// <summary>
        /// Validates whether the given applicationPropertyName is MobiControl.
        /// </summary>
        /// <param name="applicationProperty">The application Property name.</param>
        /// <returns>true if applicationPropertyName is MobiControl; false otherwise.</returns>
        public static bool IsMobiControl(string applicationProperty)
        {
            // A blank name throws rather than returning false. A chain of these checks therefore
            // fails at the first call.
            if (string.IsNullOrWhiteSpace(applicationProperty))
            {
                throw new ArgumentException(nameof(applicationProperty));
            }

            // Surrounding whitespace is not trimmed, so " MobiControl" does not match.
            return applicationProperty.Equals("MobiControl", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Validates whether the given applicationPropertyName is Dratavo Identity.
        /// </summary>
        /// <param name="applicationProperty">The application Property name.</param>
        /// <returns>true if applicationPropertyName is Dratavo Identity; false otherwise.</returns>
        public static bool IsDratavoIdentity(string applicationProperty)
        {
            if (string.IsNullOrWhiteSpace(applicationProperty))
            {
                throw new ArgumentException(nameof(applicationProperty));
            }

            return applicationProperty.Equals(Identity, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Validates whether the given applicationPropertyName is RTLS.
        /// </summary>
        /// <param name="applicationProperty">The application Property name.</param>
        /// <returns>true if applicationPropertyName is RTLS; false otherwise.</returns>
        public static bool IsRTLS(string applicationProperty)
        {
            if (string.IsNullOrWhiteSpace(applicationProperty))
            {
                throw new ArgumentException(nameof(applicationProperty));
            }

            return applicationProperty.Equals(RTLS, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Validates whether the given applicationPropertyName is Connect.
        /// </summary>
        /// <param name="applicationProperty">The application Property name.</param>
        /// <returns>true if applicationPropertyName is Connect; false otherwise.</returns>
        public static bool IsConnect(string applicationProperty)
        {
            if (string.IsNullOrWhiteSpace(applicationProperty))
            {
                throw new ArgumentException(nameof(applicationProperty));
            }

            return applicationProperty.Equals(Connect, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
