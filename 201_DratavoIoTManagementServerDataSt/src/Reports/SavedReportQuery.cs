/*
 * Stores a saved report query and its related rows: sort settings, a relative or fixed time
 * window, and lists of excluded and included property ids that are also exposed as comma-joined
 * strings. SavedReportQueryColumn holds per-column order and width. The three link classes tie a
 * query to devices, device types and device groups by id; they have no Id and do not implement
 * IDatabaseEntity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.DataStructures.Reports
{
    public class SavedReportQuery : IDatabaseEntity
    {
        public int                            Id                      { get; set; }
        public string                         Name                    { get; set; }

        public string                         SortProperty            { get; set; }
        public string                         SortDirection           { get; set; }

        public ReportRelativeTimePeriod       RelativeTimePeriod      { get; set; }
        public DateTimeOffset                 StartTimePeriod         { get; set; }
        public DateTimeOffset                 EndTimePeriod           { get; set; }

        public List<string>                   ExcludedNoIndexPropertyIds { get; set; }

        public List<string>                   IncludedNoIndexPropertyIds { get; set; }

        /// <summary>
        /// JsonIgnore keeps these string views out of System.Text.Json output, so only the list
        /// form is serialized.
        /// </summary>
        [JsonIgnore]
        public string ExcludedPropertyIdsString
        {
            // A null list reads as "", so this getter never returns null. The setter splits on
            // commas and drops empty pieces, so "a,,b" gives [a, b]; a null value throws. A null
            // list therefore comes back as an empty list after a round trip.
            get => string.Join(",", ExcludedNoIndexPropertyIds ?? new List<string>());
            set => ExcludedNoIndexPropertyIds
                = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        [JsonIgnore]
        public string IncludedPropertyIdsString
        {
            // Unlike the excluded view, null stays null both ways: a null list reads as null and a
            // null string sets the list to null, while "" gives an empty list.
            get => IncludedNoIndexPropertyIds == null ? null : string.Join(",", IncludedNoIndexPropertyIds);
            set => IncludedNoIndexPropertyIds = value == null ? null : value
                .Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }
    }

    public class SavedReportQueryColumn : IDatabaseEntity
    {
        public int                      Id                   { get; set; }

        public int                      SavedReportQueryId   { get; set; }
        public string                   PropertyId           { get; set; }
        /// <summary>
        /// Plain ints with no range checks in this class.
        /// </summary>
        public int                      ColumnOrder          { get; set; }
        public int                      ColumnWidth          { get; set; }
        public virtual SavedReportQuery SavedReportQuery     { get; set; }
    }

    /// <summary>
    /// Link row with no Id; each row pairs one query with one device.
    /// </summary>
    public class SavedReportQueryToDeviceIds
    {
        public int                                      SavedReportQueryId { get; set; }
        public int                                      DeviceId           { get; set; }
        public virtual SavedReportQuery                 SavedReportQuery   { get; set; }
        public virtual Device                           Device             { get; set; }
    }

    public class SavedReportQueryToDeviceTypeIds
    {
        public int                                      SavedReportQueryId { get; set; }
        public int                                      DeviceTypeId       { get; set; }
        public virtual SavedReportQuery                 SavedReportQuery   { get; set; }
        /// <summary>
        /// The navigation name is spelled Devicetype, with a lower-case t.
        /// </summary>
        public virtual DeviceType                       Devicetype         { get; set; }
    }

    public class SavedReportQueryToGroupIds
    {
        public int                                      SavedReportQueryId { get; set; }
        public int                                      GroupId            { get; set; }
        public virtual SavedReportQuery                 SavedReportQuery   { get; set; }
        public virtual DeviceGroup                      DeviceGroup        { get; set; }
    }
}
