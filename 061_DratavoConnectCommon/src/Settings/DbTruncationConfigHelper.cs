/*
 * Compares and copies database truncation settings field by field, with one equality method and
 * one copy method for each of the two config interfaces.
 */
namespace Dratavo.Connect.Common.Settings
{
    public static class DbTruncationConfigHelper
    {
        /// <summary>
        /// Either side being null gives false, even when both are null; otherwise every listed
        /// field must match.
        /// </summary>
        public static bool ConfigEqualTo(this IDbTruncationConfig a, IDbTruncationConfig b)
        {
            return a != null && b != null && a.Enabled == b.Enabled && a.TimeValue == b.TimeValue && a.TimeUnit == b.TimeUnit && a.Archive == b.Archive && a.SizeInGb == b.SizeInGb;
        }

        public static void CopyTo(this IDbTruncationConfig a, IDbTruncationConfig b)
        {
            // A null source or target turns the copy into a no-op rather than throwing.
            if (a == null || b == null) return;

            b.Enabled = a.Enabled;
            b.TimeValue = a.TimeValue;
            b.TimeUnit = a.TimeUnit;
            b.Archive = a.Archive;
            b.SizeInGb = a.SizeInGb;
        }

        /// <summary>
        /// Follows the same null rule as the other overload; ArchiveFolder is compared as a string
        /// by value.
        /// </summary>
        public static bool ConfigEqualTo(this ICommonDbTruncationConfig a, ICommonDbTruncationConfig b)
        {
            return a != null && b != null && a.DeleteArchives == b.DeleteArchives &&
                   a.DeleteArchivesTimeUnit == b.DeleteArchivesTimeUnit &&
                   a.DeleteArchivesTimeValue == b.DeleteArchivesTimeValue &&
                   a.ArchiveFolder == b.ArchiveFolder;
        }

        public static void CopyTo(this ICommonDbTruncationConfig a, ICommonDbTruncationConfig b)
        {
            if (a == null || b == null) return;
            b.DeleteArchives = a.DeleteArchives;
            b.DeleteArchivesTimeUnit = a.DeleteArchivesTimeUnit;
            b.DeleteArchivesTimeValue = a.DeleteArchivesTimeValue;
            b.ArchiveFolder = a.ArchiveFolder;
        }
    }
}
