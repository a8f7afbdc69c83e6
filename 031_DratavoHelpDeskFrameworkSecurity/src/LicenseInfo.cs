using System;
using System.Configuration;
using System.Globalization;
using Dratavo.HelpDesk.Framework.Configuration.Providers;

namespace Dratavo.HelpDesk.Framework.Security
{
    /// <summary>
    /// Represents the HelpDesk license information
    /// </summary>
    public sealed class LicenseInfo
    {
        /// <summary>
        /// Only Create builds an instance, so both dates are fixed once it returns.
        /// </summary>
        private LicenseInfo(DateTime? activationDate, DateTime expirationDate)
        {
            ActivationDate = activationDate;
            ExpirationDate = expirationDate;
        }

        /// <summary>
        /// Gets the license activation date
        /// </summary>
        public DateTime? ActivationDate { get; private set; }

        /// <summary>
        /// Gets the license expiration date
        /// </summary>
        public DateTime ExpirationDate { get; private set; }

        public LicenseType LicenseType { get; set; }
        
        public int NumberOfUsers { get; set; }

        /// <summary>
        /// Gets the status of the license
        /// </summary>
        public LicenseStatus LicenseStatus
        {
            get
            {
                // Inactive takes precedence over Expired, so an unactivated licence past its
                // expiry still reports Inactive.
                if (ActivationDate == null)
                {
                    return LicenseStatus.Inactive;
                }

                return HasExpired ? LicenseStatus.Expired : LicenseStatus.Active;
            }
        }

        /// <summary>
        /// Checks whether the license has expired
        /// </summary>
        public bool HasExpired => DateTime.UtcNow >= ExpirationDate.ToUniversalTime();

        /// <summary>
        /// Create the <see cref="LicenseInfo"/>
        /// </summary>
        /// <param name="configurationProvider">Configuration provider</param>
        public static LicenseInfo Create(IConfigurationProvider configurationProvider)
        {
            if (configurationProvider == null)
            {
                throw new ArgumentNullException(nameof(configurationProvider));
            }

            var licenseDetails = configurationProvider.ReadConfiguration<LicenseDetails>();

            //Activation date must be here (mid 2016 is 1. release of the Assist.
            DateTime? activationDate = default(DateTime?);
            // Missing details or any non-active stored status leave the activation date null,
            // which LicenseStatus reports as Inactive.
            if (licenseDetails != null && licenseDetails.Status == LicenseStatus.Active)
                activationDate = new DateTime(2016, 8, 1, 4, 0, 0, DateTimeKind.Utc);
            var expirationDate = new DateTime(2017, 5, 31, 4, 0, 0, DateTimeKind.Utc);

            //Can be stored in the App.config -> so we can specify a new expiration date per DIST...
            string expirationDateString = ConfigurationManager.AppSettings["LicenseExpiration"];

            if (!string.IsNullOrWhiteSpace(expirationDateString))
            {
                DateTime expirationDateConfigured;
                // The string is read as UTC when it has no offset and converted to UTC when it
                // does, so the comparison below and HasExpired use one time base.
                if (DateTime.TryParse(expirationDateString, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out expirationDateConfigured))
                {
                    // A configured date can only shorten the licence; a later or unparsable value
                    // leaves the fixed expiry in place.
                    if (expirationDateConfigured < expirationDate)
                        expirationDate = expirationDateConfigured;
                }
            }
            return new LicenseInfo(activationDate, expirationDate);
        }
    }
}
