/*
 * Holds one group mapping's matching criteria and identity in plain public fields, and formats a
 * short identifying line for logging or display.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews;
using Dratavo.Connect.ManagementServer.Services.Macros;
using System;

namespace Dratavo.Connect.ManagementServer.Services.GroupMappings
{
	/// <summary>
	/// Represents data structure consisting of data from EFC entities necessary for faster processing of group mappings and device refresh.
	/// </summary>
	internal class GroupMappingInMemory
	{
		#region Public Fields

		public int TargetGroupId;
		public HashSet<int> SourceGroupIds;

		public string PropertyId;
		public SemanticType PropertySemanticType;

		public Regex FqdnRegex;
		public string FqdnString;
		public string IpAddressFrom;
		public string IpAddressTo;
		public string IpAddressMask;
		public int GroupMappingId;
		/// <summary>
		/// Starts as null, not empty, so readers must check for null before looking up a property
		/// value.
		/// </summary>
		public Dictionary<string, string> PropertyIdValueDictionary = null;
		public DateTimeOffset CreationDate;
		public int DeviceTypeId;

		public IMacroProbe AutoNameMacro;

		#endregion

		#region Public API

		public override string ToString()
		{
			// The ",5" alignment right-pads each number to five characters, so a GroupMappingId of
			// 42 prints as "   42" and lines up in columns.
			return $"AGM id:{GroupMappingId,5}, dt:{DeviceTypeId,5}, time:{CreationDate.ToStringISO()}";
		}

		#endregion
	}
}
