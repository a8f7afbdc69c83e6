using System;

namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    /// <summary>
    /// Licence row with its term, device limit and next check time.
    /// </summary>
    public class License : IDatabaseEntity
    {

        public int Id
        {
            get; set;
        }

        public int LicenseId
        {
            get; set;
        }

        public string Key
        {
            get; set;
        }

        /// <summary>
        /// LicenseType (Production, Development, Eval)
        /// </summary>
        public LicenseType Type
        {
            get; set;
        }

        public LicenseStatus Status
        {
            get; set;
        }

        /// <summary>
        /// Starting date of the license term. Earliest date of License activation;
        /// </summary>
        public DateTimeOffset? StartDate
        {
            get; set;
        }

        public DateTimeOffset? EndDate
        {
            get; set;
        }

        public DateTimeOffset? UpdateDate
        {
            get; set;
        }

        /// <summary>
        /// Aka Counted, Pooled License: Number of devices allowed under the license. -1 if unlimited.
        /// </summary>
        public int DeviceLimit
        {
            get; set;
        }

        /// <summary>
        /// Next scheduled License check time
        /// </summary>
        public DateTimeOffset NextCheck
        {
            // Time of the next scheduled licence check.
            get; set;
        }

        public int ActivationId
        {
            get; set;
        }

        // New Shared Framework: GUID representing the asset reference in salesforce
        public string SFAssetReferenceId
        {
            get; set;
        }

        public bool Enabled
        {
            get; set;
        }

    }

}
