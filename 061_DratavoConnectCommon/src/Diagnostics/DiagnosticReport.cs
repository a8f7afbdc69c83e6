/*
 * Holds one diagnostic result as a tree: each report has a fixed Id, a property bag whose shared
 * keys are the string constants here, and any number of nested child reports.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.Common.Diagnostics
{
    public class DiagnosticReport
    {
        public const int ItemsCount = 10;
        public const string Size = "Size";
        /// <summary>
        /// Key under which the priority value is stored in Properties.
        /// </summary>
        public const string Priority = "Priority";
        public const string TopItems = "TopItems";
        public const string ItemInfo = "ItemInfo";

        public string Id { get; }

        public DiagnosticReport(string id)
        {
            Id = id;
        }

        public Dictionary<string, object> Properties { get; } = new();

        public List<DiagnosticReport> InnerReports { get; } = new();
    }
}
