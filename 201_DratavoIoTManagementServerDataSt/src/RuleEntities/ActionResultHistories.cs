/*
 * Records the outcome of one rule action, both as a stored entity and as a plain
 * constructor-filled carrier of the same data keyed by rule history id.
 */
using System;

namespace Dratavo.IoT.ManagementServer.DataStructures.RuleEntities
{
	public class ActionResultHistories : IDatabaseEntity
	{
		public int Id { get; set; }
		public int RuleHistoryId { get; set; }
		public DateTimeOffset TimeStamp { get; set; }
		public string ActionMessage { get; set; }
		public string CustomMessage { get; set; }
		public ActionResultType ActionResultType { get; set; }

		public string[] DevicesNames { get; set; }

		/// <summary>
		/// Joins names with commas for storage, so null names become an empty string. Setting
		/// splits on commas: "a,b" gives ["a","b"], an empty string gives one empty name, and null
		/// throws.
		/// </summary>
		public string DeviceNamesString
		{
			get => string.Join(",", DevicesNames ?? new string[] { });
			set => DevicesNames = value.Split(',');
		}
	}

	public class ActionResultHistoryInfo
	{
		public int RuleHistoryId;
		public string ActionMessage;
		public string[] DeviceNames;
		public ActionResultType ActionResult;
		public string CustomMessage = "";

		public ActionResultHistoryInfo(int ruleHistoryId, string actionMessage, string[] deviceNames,
			ActionResultType actionResult, string customMessage = "")
		{
			RuleHistoryId = ruleHistoryId;
			ActionMessage = actionMessage;
			DeviceNames = deviceNames;
			ActionResult = actionResult;
			CustomMessage = customMessage;
		}
	}
}
