/*
 * Defines one string constant for each snapshot section, and each value is spelled exactly like
 * the constant's own name.
 */
namespace Dratavo.HelpDesk.Service.Snapshot.RestApi.Models
{
    /// <summary>
    /// Represents a set of available snapshot sections.
    /// </summary>
    public static class SnapshotSections
    {
        /// <summary>
        /// Because nameof yields the identifier's text, DeviceDetails holds "DeviceDetails", and
        /// renaming any constant here also changes the string it carries.
        /// </summary>
        public const string DeviceDetails = nameof(DeviceDetails);

        public const string Profiles = nameof(Profiles);

        public const string Rules = nameof(Rules);

        public const string Files = nameof(Files);

        public const string Applications = nameof(Applications);

        public const string Configuration = nameof(Configuration);

        public const string Certificates = nameof(Certificates);

        public const string Notes = nameof(Notes);

        public const string Quarantine = nameof(Quarantine);

        public const string ProvProfiles = nameof(ProvProfiles);

        public const string Packages = nameof(Packages);
    }
}
