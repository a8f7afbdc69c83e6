/*
 * Stores a saved report query: name, sort, time period, and lists of included and excluded
 * property IDs. Those lists also have comma-separated string forms hidden from JSON. Separate
 * classes hold the query's columns with their order and width, and link the query to devices,
 * device types and groups by ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.Reports
{
    public class SavedReportQuery : IDatabaseEntity
    {
        public int Id { get; set; }
        public string Name { get; set; } = null!;
        public string SortProperty { get; set; } = null!;
        public string SortDirection { get; set; } = null!;

        public ReportRelativeTimePeriod RelativeTimePeriod { get; set; }
        public DateTimeOffset StartTimePeriod { get; set; }
        public DateTimeOffset EndTimePeriod { get; set; }

        public List<string>? ExcludedNoIndexPropertyIds { get; set; }
        public List<string>? IncludedNoIndexPropertyIds { get; set; }

        /// <summary>
        /// A null list reads as an empty string, and the setter drops empty entries, so both a null
        /// and an empty list come back as an empty list. Example: setting "a,,b" stores [a, b].
        /// </summary>
        [JsonIgnore]
        public string? ExcludedPropertyIdsString
        {
            get => string.Join(",", ExcludedNoIndexPropertyIds ?? new List<string>());
            set
            {
                ExcludedNoIndexPropertyIds = value!
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .ToList();
            }
        }
        
        /// <summary>
        /// Unlike the excluded form, this one keeps null: a null list reads as null and a null
        /// string sets null, while "" sets an empty list, so callers can tell no list from an empty
        /// one.
        /// </summary>
        [JsonIgnore]
        public string? IncludedPropertyIdsString
        {
            get => IncludedNoIndexPropertyIds == null
                ? null
                : string.Join(",", IncludedNoIndexPropertyIds);
            set
            {
                IncludedNoIndexPropertyIds = value == null
                    ? null
                    : value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .ToList();
            }
        }
    }

    public class SavedReportQueryColumn: IDatabaseEntity
    {
        public int Id { get; set; }
        public int SavedReportQueryId { get; set; }
        public string PropertyId { get; set; } = null!;
        public int ColumnOrder { get; set; }
        public int ColumnWidth { get; set; }
        
        public virtual SavedReportQuery SavedReportQuery { get; set; } = null!;
    }
    
    /// <summary>
    /// Like the two link classes after it, this one has no Id and does not implement
    /// IDatabaseEntity; each pairs the query ID with one target ID.
    /// </summary>
    public class SavedReportQueryToDeviceIds
    {
        public int SavedReportQueryId { get; set; }
        public int DeviceId { get; set; }

        public virtual SavedReportQuery SavedReportQuery { get; set; } = null!;
        public virtual SystemComponentEntities.Device Device { get; set; } = null!;
    }
    

    public class SavedReportQueryToDeviceTypeIds
    {
        public int SavedReportQueryId { get; set; }
        public int DeviceTypeId { get; set; }

        public virtual SavedReportQuery SavedReportQuery { get; set; } = null!;
        public virtual SystemComponentEntities.DeviceType Devicetype { get; set; } = null!;
    }
    public class SavedReportQueryToGroupIds
    {
        public int SavedReportQueryId { get; set; }
        public int GroupId { get; set; }

        public virtual SavedReportQuery SavedReportQuery { get; set; } = null!;
        public virtual ManagementServerEntities.DeviceGroup DeviceGroup { get; set; } = null!;
    }
}
