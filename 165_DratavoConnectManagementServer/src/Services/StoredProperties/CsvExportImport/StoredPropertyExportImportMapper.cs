/*
 * Converts a stored property's restriction to and from the two CSV cells, restriction type and
 * restriction values, and builds the versioned header titles. Export writes "enum" with
 * comma-joined values, or "range" as min, TO, max; import parses the same forms back onto a view
 * and reports bad input as an error code instead of throwing.
 */
using System;
using System.Linq;
using Dratavo.Connect.ManagementServer.Services.StoredProperties.CsvExportImport.Common;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;
using Dratavo.Utilities.Extensions;

namespace Dratavo.Connect.ManagementServer.Services.StoredProperties.CsvExportImport;

public class StoredPropertyExportImportMapper
{
    /// <summary>
    /// VersionDeviceType(2), for example, gives the type-definitions prefix followed by 2; the
    /// default version is 1.
    /// </summary>
    public static string VersionDeviceType(int versionNum = 1) =>
        $"{CsvFileConstants.CustomAttributeTypeDefinitionsHeaderPrefix}{versionNum}";

    public static string VersionGroup(int versionNum = 1) =>
        $"{CsvFileConstants.CustomAttributeGroupDefinitionsHeaderPrefix}{versionNum}";

    public static string GetRestriction(StoredPropertyView storedPropertyView)
    {
        // Enum is checked before Range here and in GetRestrictionValue, so a view with both
        // exports as enum in both cells.
        if (storedPropertyView.Enum != null)
        {
            return "enum";
        }
        if (storedPropertyView.Range != null)
        {
            return "range";
        }
        return "none";
    }

    public static string GetRestrictionValue(StoredPropertyView storedPropertyView)
    {
        if (storedPropertyView.Enum != null)
        {
            return storedPropertyView.Enum.Values.Join(",");
        }
        if (storedPropertyView.Range != null)
        {
            // Bounds are joined only by TO, so 0 and 100 give "0TO100", the form
            // TrySetRestrictions splits.
            return storedPropertyView.Range.MinValue + "TO" + storedPropertyView.Range.MaxValue;
        }

        return "";
    }

    public static ErrorCode? TrySetRestrictions(
        StoredPropertyView target,
        string restrictionType,
        string restrictionValues
    )
    {
        // Type names are matched ignoring case; blank or none leaves the target unchanged.
        if (
            string.IsNullOrWhiteSpace(restrictionType)
            || string.Equals(restrictionType, "none", StringComparison.InvariantCultureIgnoreCase)
        )
        {
            return null;
        }

        if (string.Equals(restrictionType, "enum", StringComparison.InvariantCultureIgnoreCase))
        {
            // Empty entries are dropped, so "a,,b" gives a and b; entries are not trimmed, and
            // each is used as both label and value.
            var enumValues = restrictionValues
                .Split(",")
                .Where(x => !string.IsNullOrEmpty(x))
                .ToList();

            if (enumValues.Count == 0)
            {
                return ErrorCode.CsvImportInvalidRestrictionEmptyEnum;
            }

            target.Enum = new EnumView { Labels = enumValues, Values = enumValues };
            return null;
        }

        if (string.Equals(restrictionType, "range", StringComparison.InvariantCultureIgnoreCase))
        {
            // The split on TO is case-sensitive and drops empty pieces, so "TO5" or "1TO2TO3" fail
            // the two-part check while "-5TO10" gives -5 and 10; bounds stay as text.
            var range = restrictionValues
                .Split("TO")
                .Where(x => !string.IsNullOrEmpty(x))
                .ToArray();

            if (range.Length != 2)
            {
                return ErrorCode.CsvImportInvalidRestrictionRangeFormat;
            }

            target.Range = new RangeView { MinValue = range[0], MaxValue = range[1] };
            return null;
        }

        return ErrorCode.CsvImportInvalidRestrictionType;
    }
}
