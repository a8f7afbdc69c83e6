using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.Common
{
    /// <summary> Provides version checking methods </summary>
    public class VersionOrder
    {
        /// <summary> All released versions </summary>
        public static readonly ProductVersion V2_3_0 = new ProductVersion("2.3.0");
        public static readonly ProductVersion V2_3_1 = new ProductVersion("2.3.1");
        public static readonly ProductVersion V2_4_0 = new ProductVersion("2.4.0");
        public static readonly ProductVersion V2_4_1 = new ProductVersion("2.4.1");
        public static readonly ProductVersion V2_4_2 = new ProductVersion("2.4.2");
        public static readonly ProductVersion V2_5_0 = new ProductVersion("2.5.0");
        public static readonly ProductVersion V2_5_1 = new ProductVersion("2.5.1");
        public static readonly ProductVersion V2024_0_0 = new ProductVersion("2024.0.0");
        public static readonly ProductVersion V2024_1_0 = new ProductVersion("2024.1.0");
        public static readonly ProductVersion V2024_2_0 = new ProductVersion("2024.2.0");
        public static readonly ProductVersion V2025_0_0 = new ProductVersion("2025.0.0");
        public static readonly ProductVersion V2025_0_1 = new ProductVersion("2025.0.1");
        public static readonly ProductVersion V2025_0_2 = new ProductVersion("2025.0.2");
        public static readonly ProductVersion V2026_0_0 = new ProductVersion("2026.0.0");
        /// <summary>
        /// Built from "2026.1", a version string with two parts.
        /// </summary>
        public static readonly ProductVersion V2026_1_0 = new ProductVersion("2026.1");
        public static readonly ProductVersion V2027_0_0 = new ProductVersion("2027.0.0");

        /// <summary> Ordered list of all released versions </summary>
        private static readonly List<ProductVersion> Versions = new List<ProductVersion>()
        {
            V2_3_0,
            V2_3_1,
            V2_4_0,
            V2_4_1,
            V2_4_2,
            V2_5_0,
            V2_5_1,
            V2024_0_0,
            V2024_1_0,
            V2024_2_0,
            V2025_0_0,
            V2025_0_1,
            V2025_0_2,
            V2026_0_0,
            V2026_1_0
        };

        /// <summary> we are not giving release numbers now and just starting a series of version that
        /// keeps non-critical updates disabled going from one stable version to the next. </summary>
        /// <example>[2.4.0] -> [2.4.1][2.4.2][2.4.3][2.4.4]...[2.4.9] -> [2.5.0][2.5.1][2.5.2]...[2.5.42] -> [2.6.0][2.6.1][2.6.2]...[2.6.9] -> [2.7.0] </example>
        private static readonly List<ProductVersion> MajorMaintenanceVersions = new List<ProductVersion>()
        {
            V2024_0_0,
            V2024_1_0,
            V2024_2_0,
            V2025_0_0,
            V2026_0_0,
            V2026_1_0,
            V2027_0_0
        };

        /// <summary>
        /// Below this version every minor step must be taken in order; from it on, only major
        /// maintenance steps are enforced.
        /// </summary>
        private static readonly ProductVersion CanSkipMinorAfter = V2024_2_0;

        public static ProductVersion GetNextFullList(ProductVersion myVersion)
        {
            return GetNext(myVersion, Versions);
        }

        public static ProductVersion GetNextMajorMaintenance(ProductVersion myVersion)
        {
            return GetNext(myVersion, MajorMaintenanceVersions);
        }

        /// <summary> Gets the next version from input list </summary>
        /// <returns> </returns>
        private static ProductVersion GetNext(ProductVersion myVersion, List<ProductVersion> versionList)
        {
            // note: that we remove MINOR
            // check if this version is one on the list
            var myVersionTruncated = myVersion.CloneKeepMajorMaintenanceMinor();                      // [2.1.2] -> [2.1.0]
            // Returns null when the truncated version is not on the list or is the last entry.
            var verIndex = versionList.FindIndex(x => x == myVersionTruncated);      // find [2.1.0]

            // no next version
            if (verIndex == -1) return null;
            if (verIndex == versionList.Count - 1) return null;

            var nextVer = versionList[verIndex + 1];

            return nextVer;   // returns [2.2.0]
        }

        /// <summary>
        /// Determines whether update allowed
        /// </summary>
        /// <param name="from">The from.</param>
        /// <param name="to">To.</param>
        /// <returns></returns>
        public static (bool Allowed, ProductVersion MinimumVersioRequired) IsUpdateAllowed(ProductVersion from, ProductVersion to)
        {
            /* Examples:                
                
                [2.5.1] -> [2.5.2] allowed
                [2.3.1] -> [2.4.2] denied, returned fix [2.4.0]
                [2.4.9] -> [2.4.1] allowed
                [2.4.9] -> [2.5.1] allowed
                [2.4.9] -> [2.6.1] allowed... 
                           ...
                [2.6.0] -> [2.6.2] denied, returned fix [2.7.0]                 
            */
            // running newer or same than target? [2.5.1] -> [2.4.2] allowed
            if (from > to && from.CloneKeepMajorMaintenanceMinor() != to.CloneKeepMajorMaintenanceMinor())
            {
                // not allowed, returning closest up-to-date version
                var minimumVersioRequired = GetNextFullList(from);   // eg: -> [2.6.0]
                return (false, minimumVersioRequired);
            }

            // truncate to compare and [2.4.3] -> [2.4.2]
            var fromTruncated = from.CloneKeepMajorMaintenanceMinor();
            var toTruncated = to.CloneKeepMajorMaintenanceMinor();

            // [2.4.3] -> [2.4.2] allowed
            if (fromTruncated == toTruncated)
            {
                return (true, null);
            }

            // minors locked down: [2.4.2] -> [2.5.3] denied -> [2.5.0]
            if (fromTruncated < CanSkipMinorAfter)
            {
                // version must come next
                var next = GetNextFullList(fromTruncated);
                // When the version is not on the list, or nothing follows it, the update is denied
                // and no minimum is given.
                if (next == null) return (false, null);

                if (next != to.CloneKeepMajorMaintenanceMinor())
                    return (false, next);

                return (true, null);
            }

            // [2.6.1] -> [2.7.2] allowed
            var fromTruncatedMajor = from.CloneKeepMajorMaintenance();
            var toTruncatedMajor = to.CloneKeepMajorMaintenance();
            // Within the same major maintenance line, any minor version is allowed.
            if (fromTruncatedMajor == toTruncatedMajor)
                return (true, null);

            // deny [2.6.9] -> [2.8.0]
            // [2.8.2] -> [2.9.1] -> [2.10.0] deny
            var mustUpdateTo = GetNextMajorMaintenance(fromTruncatedMajor);            // eg [2.8.2] -> [2.9.0] update to this
            if (toTruncatedMajor != mustUpdateTo)
                return (false, mustUpdateTo);
            return (true, null);
        }
    }
}
