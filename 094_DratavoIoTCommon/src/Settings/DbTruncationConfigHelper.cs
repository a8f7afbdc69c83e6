/*
 * Extension methods that compare or copy truncation settings field by field between two config
 * objects. One pair serves IDbTruncationConfig and another serves ICommonDbTruncationConfig.
 */
namespace Dratavo.IoT.Common.Settings
{
    public static class DbTruncationConfigHelper
    {
        public static bool ConfigEqualTo(this IDbTruncationConfig a, IDbTruncationConfig b)
        {
            // A null on either side gives false, even when both are null. Being an extension
            // method, it can still be called on a null receiver.
            return a != null && b != null &&
                   a.Enabled == b.Enabled &&
                   a.TimeValue == b.TimeValue &&
                   a.TimeUnit == b.TimeUnit &&
                   a.Archive == b.Archive &&
                   a.SizeInGb == b.SizeInGb;
        }

        public static void CopyTo(this IDbTruncationConfig a, IDbTruncationConfig b)
        {
            // A null on either side makes this a silent no-op.
            if (a == null || b == null)
            {
                return;
            }

            // Copies from a into b, overwriting every listed field of b.
            b.Enabled = a.Enabled;
            b.TimeValue = a.TimeValue;
            b.TimeUnit = a.TimeUnit;
            b.Archive = a.Archive;
            b.SizeInGb = a.SizeInGb;
        }

        public static bool ConfigEqualTo(this ICommonDbTruncationConfig a, ICommonDbTruncationConfig b)
        {
            // Returns false when either side is null. Otherwise it compares only the archive
            // deletion settings and the archive folder.
            return a != null && b != null &&
                   a.DeleteArchives == b.DeleteArchives &&
                   a.DeleteArchivesTimeUnit == b.DeleteArchivesTimeUnit &&
                   a.DeleteArchivesTimeValue == b.DeleteArchivesTimeValue &&
                   a.ArchiveFolder == b.ArchiveFolder;
        }

        public static void CopyTo(this ICommonDbTruncationConfig a, ICommonDbTruncationConfig b)
        {
            if (a == null || b == null)
            {
                return;
            }

            b.DeleteArchives = a.DeleteArchives;
            b.DeleteArchivesTimeUnit = a.DeleteArchivesTimeUnit;
            b.DeleteArchivesTimeValue = a.DeleteArchivesTimeValue;
            b.ArchiveFolder = a.ArchiveFolder;
        }
    }
}
