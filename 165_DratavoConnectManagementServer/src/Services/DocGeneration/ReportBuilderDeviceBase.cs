/*
 * Provides the shared column logic for device reports over items of type TObj. SetData applies the
 * UTC offset and passes the inputs on to the derived class. The derived class calls ComputeHeaders
 * to turn the requested property names into typed, upper-cased report headers, accepting plain
 * device fields from a fixed allow-list and profile properties (names containing '#'). Indexed
 * profile properties are expanded into one column per index found across the devices' property
 * views. Along the way IncludedProperties is rewritten so that, after the two fixed leading
 * columns, its entries line up one-to-one with Headers; GetPropertyValue then resolves a cell for
 * each id, mapping enum labels and converting units to the chosen measurement system.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.UnitConversion;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.UnitConversion;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Utilities.Extensions;
using Dratavo.Connect.Common.Extensions;

namespace Dratavo.Connect.ManagementServer.Services.DocGeneration;

public abstract class ReportBuilderDeviceBase<TObj> : ReportBuilderBase
{
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);
    /// <summary>
    /// Property ids in report column order, excluding DeviceId and the second column. This is null
    /// until ComputeHeaders assigns it, and FixCompositePropertiesOrder replaces it again when
    /// composite ids are present.
    /// </summary>
    protected List<string> IncludedProperties = null!;

    public ReportBuilderDeviceBase(
        IDeviceTypesInMemoryService deviceTypesInMemoryService,
        ITranslationService translationService,
        IPropertyConversionService propertyConversionService)
    {
        DeviceTypesInMemoryService = deviceTypesInMemoryService;
        TranslationService = translationService;
        PropertyConversionService = propertyConversionService;
    }

    /// <summary>
    /// The time offset is set before OnSetData runs, so the derived implementation already works
    /// with the offset applied.
    /// </summary>
    public void SetData(
        MeasurementSystemConfig measurementSystemConfig,
        MeasurementSystem? userPreferredMeasurementSystem,
        IEnumerable<TObj> collection,
        List<string> includedNoIndexProperties,
        int? utcOffset)
    {
        SetTimeOffset(utcOffset);
        OnSetData (measurementSystemConfig, userPreferredMeasurementSystem, collection, includedNoIndexProperties, utcOffset);
    }

    /// <summary>
    /// Implemented by each report type to take the collection and prepare its headers and rows;
    /// utcOffset is passed on even though SetData has already applied it.
    /// </summary>
    protected abstract void OnSetData(
        MeasurementSystemConfig measurementSystemConfig,
        MeasurementSystem? userPreferredMeasurementSystem,
        IEnumerable<TObj> collection,
        List<string> includedNoIndexProperties,
        int? utcOffset);
    protected IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }
    protected ITranslationService TranslationService { get; }
    protected IPropertyConversionService PropertyConversionService { get; }

    #region ----Properties----

    /// <summary>
    /// Plain (non-'#') property names that may be requested. The entries are lower-cased, and
    /// ComputeHeaders matches against them ignoring case, so 'LastSeenTime' and 'lastseentime' are
    /// both accepted.
    /// </summary>
    protected readonly List<string> devicePropertyForCsv = new List<string>
    {
        "ActiveIpAddress".ToLower(),
        "ActiveProtocol".ToLower(),
        "ApprovalDate".ToLower(),
        "ComplianceStatus".ToLower(),
        "ConnectionStatus".ToLower(),
        "Description".ToLower(),
        "DeviceGroupName".ToLower(),
        "DeviceGroupPaths".ToLower(),
        "DeviceTypeName".ToLower(),
        "DiscoverDate".ToLower(),
        "LastConnectionCheckTime".ToLower(),
        "LastConnectionUpdateTime".ToLower(),
        "LastSeenTime".ToLower(),
        "LastUpdate".ToLower(),
        "Name".ToLower(),
        "NewFirmwareAvailable".ToLower(),
        "ProtocolAdapterName".ToLower(),
        "ProtocolInstanceName".ToLower(),
        "ProtocolName".ToLower(),
        "Status".ToLower(),
        "SupportedProtocols".ToLower()
    };

    #endregion

    #region ----Methods----

    /// <summary>
    /// Builds Headers and IncludedProperties together: each kept or expanded property adds the same
    /// number of ids and headers at matching positions, and a dropped profile property adds
    /// neither. When labelling units, a user-preferred measurement system takes precedence over the
    /// configured one.
    /// </summary>
    protected void ComputeHeaders(
        List<string> includedNoIndexProperties,
        string secondColumn,
        IEnumerable<List<PropertyLiteView?>?>? devicesProperties,
        MeasurementSystemConfig? measurementSystemConfig,
        MeasurementSystem? userPreferredMeasurementSystem)
    {
        // The second column's title comes from the translation service, and its length is stored
        // as that column's length.
        TranslationService.TryGetTranslatedValue(secondColumn, out var translatedSecondColumn);
        var headersListWithType = new List<ReportHeader>
        {
            new("DeviceId", new ReportColumnTypeData(ReportColumnType.Numeric)),
            new(translatedSecondColumn!, new ReportColumnTypeData(ReportColumnType.String, translatedSecondColumn!.Length))
        };
        // Works on a copy, so the caller's list stays untouched while entries are removed or
        // expanded below.
        IncludedProperties = new List<string>(includedNoIndexProperties);

        foreach (var propertyName in includedNoIndexProperties)
        {
            // Names without '#' are plain device fields and must be on the allow-list. An unknown
            // one aborts the whole header build with an exception rather than being skipped.
            if (!propertyName.Contains("#"))
            {
                if (!devicePropertyForCsv.Contains(propertyName, StringComparer.CurrentCultureIgnoreCase))
                    throw new InvalidArgumentException(ErrorCode.PropertyGroupIncludedPropertyMissing, "Included invalid property name: " + propertyName);
                // The lookup uses the lower-cased name, and the original spelling is kept as the
                // header when no translation exists.
                TranslationService.TryGetTranslatedValue(propertyName.ToLower(), out var translatedProperty);
                var localizedPropertyName = translatedProperty ?? propertyName;
                headersListWithType.Add(new ReportHeader(localizedPropertyName, new ReportColumnTypeData(ReportColumnType.String, localizedPropertyName.Length)));
            }
            else
            {
                var property = DeviceTypesInMemoryService.GetProfilePropertyById(propertyName);

                // Unknown profile ids are logged and removed from IncludedProperties, so the id
                // list and the header list stay aligned.
                if (property == null)
                {
                    Log.Error("Failed to include property in the report. Invalid property name: {PropertyId}.", propertyName);
                    IncludedProperties.Remove(propertyName);
                    continue;
                }

                var unitLabel = string.Empty;

                // A unit is appended only when a measurement system is known. The property is
                // converted to that system first, so the label matches the converted values: a
                // LongName 'Temperature' whose converted unit is °F gives 'Temperature °F'.
                if ((userPreferredMeasurementSystem ?? measurementSystemConfig?.MeasurementSystem) is {} measurementSystem)
                {
                    var devicePropertyObject = PropertyConversionService.CreatePropertyObject(property);
                    var convertedProperty = PropertyConversionService.ConvertPropertyUnits(devicePropertyObject, measurementSystem);
                    if (convertedProperty != null && !string.IsNullOrWhiteSpace(convertedProperty.UnitOfMeasure))
                    {
                        unitLabel = " " + convertedProperty.UnitOfMeasure;
                    }
                }

                // Falls back to the raw id, without any unit, when the profile property has no
                // long name.
                var propertyNameWithUnit = !property.LongName.IsNullOrWhiteSpace() ? property.LongName + unitLabel : property.Id;

                // Ids with both ':' and '[' are composite. Each concrete id found on the devices
                // gets its own column, and those ids replace the original in IncludedProperties at
                // the same position.
                if (propertyName.Contains(":") && propertyName.Contains("["))
                {
                    var (includedProperties, propertyHeaders) = GetCompositePropertyHeaders(propertyName, devicesProperties, propertyNameWithUnit);
                    var propertyHeadersArray = propertyHeaders.ToArray();

                    foreach (var headerName in propertyHeadersArray)
                    {
                        headersListWithType.Add(new ReportHeader(headerName, new ReportColumnTypeData(ReportColumnType.String, headerName.Length)));
                    }

                    IncludedProperties.InsertRange(IncludedProperties.IndexOf(propertyName), includedProperties);
                    IncludedProperties.Remove(propertyName);
                }
                else if (!propertyName.Contains(":") && propertyName.Contains("["))
                {
                    // Ids with '[' but no ':' are arrays; their expanded columns come out ordered
                    // by numeric index.
                    var (includedProperties, propertyHeaders) = GetArrayPropertyHeaders(propertyName, devicesProperties, propertyNameWithUnit);
                    var propertyHeadersArray = propertyHeaders.ToArray();

                    foreach (var headerName in propertyHeadersArray)
                    {
                        headersListWithType.Add(new ReportHeader(headerName, new ReportColumnTypeData(ReportColumnType.String, headerName.Length)));
                    }

                    IncludedProperties.InsertRange(IncludedProperties.IndexOf(propertyName), includedProperties);
                    IncludedProperties.Remove(propertyName);
                }
                else
                {
                    // Single-valued properties get one column, typed from the profile property
                    // type.
                    headersListWithType.Add(new ReportHeader(propertyNameWithUnit, GetReportColumnTypeData(property, propertyNameWithUnit)));
                }
            }
        }

        // In the property workflow, we have an expected order where a number is present after property name - before the indices are present and in non composite fields.
        // We are moving the composite fields headers to the correct order.
        headersListWithType = FixCompositePropertiesOrder(headersListWithType);
        // Titles are upper-cased only after reordering, because FixCompositePropertiesOrder
        // matches headers by their original title.
        Headers = headersListWithType
            .Select(x =>
            {
                var header = x;
                header.Title = x.Title.ToUpper();
                return header;
            })
            .ToArray();
    }

    /// <summary>
    /// Maps the profile property type to a report column type. A missing type becomes String, and
    /// any type not listed throws ArgumentOutOfRangeException, so a newly added PropertyType must
    /// also be added here. Only String columns carry a length, taken from the header title; Numeric
    /// and AutoSize columns get null.
    /// </summary>
    private static ReportColumnTypeData GetReportColumnTypeData(ProfileProperty profileProperty, string headerTitle)
    {
        var headerColumnType = profileProperty.Type?.Type switch
        {
            null => ReportColumnType.String,
            // For the following classes, we specify the column data as Number and use the value as the header length.
            PropertyType.Numeric => ReportColumnType.Numeric,
            PropertyType.Text => ReportColumnType.Numeric,
            PropertyType.ipv4 => ReportColumnType.Numeric,
            PropertyType.MACAddress => ReportColumnType.Numeric,
            // FourCommaThree gets handled like text, due to it having a variable length based on the value.
            PropertyType.FourCommaThree => ReportColumnType.Numeric,
            PropertyType.ipv6 => ReportColumnType.Numeric,
            PropertyType.PhoneNumber => ReportColumnType.Numeric,
            PropertyType.CIDR => ReportColumnType.Numeric,
            PropertyType.M2MSimNumber => ReportColumnType.Numeric,
            PropertyType.Iccid => ReportColumnType.Numeric,
            // For the following classes, we specify the header length
            PropertyType.boolean => ReportColumnType.String,
            PropertyType.date => ReportColumnType.String,
            PropertyType.DateWithoutControl => ReportColumnType.String,
            PropertyType.time => ReportColumnType.String,
            PropertyType.AppInstall => ReportColumnType.String,
            PropertyType.Platform => ReportColumnType.String,
            PropertyType.Enum => ReportColumnType.String,
            PropertyType.geolocation => ReportColumnType.String,
            PropertyType.WiFiProfile => ReportColumnType.String,
            PropertyType.ExchangeMailboxCreation => ReportColumnType.String,
            PropertyType.E164Address => ReportColumnType.String,
            // For the following classes, we use autosize
            PropertyType.MultiString => ReportColumnType.AutoSize,
            PropertyType.@file => ReportColumnType.AutoSize,
            PropertyType.Password => ReportColumnType.AutoSize,
            PropertyType.HexNumber => ReportColumnType.AutoSize,
            _ => throw new ArgumentOutOfRangeException()
        };

        int? headerLength = default;
        if (headerColumnType == ReportColumnType.String)
            headerLength = headerTitle.Length;

        return new ReportColumnTypeData(headerColumnType, headerLength);
    }

    /// <summary>
    /// Produces the text for one cell. Indexed or composite ids match a single view by its exact
    /// Id. Plain profile ids combine all views sharing that ProfilePropertyId into one
    /// comma-separated string.
    /// </summary>
    protected string GetPropertyValue(List<PropertyLiteView>? propertyLiteViews, string propertyId, MeasurementSystemConfig? measurementSystemConfig, MeasurementSystem? userPreferredMeasurementSystem)
    {
        // A device without property views yields an empty cell.
        if (propertyLiteViews == null)
            return string.Empty;

        string propertyValue;

        if (propertyId.Contains(":") || propertyId.Contains("["))
        {
            propertyValue = propertyLiteViews.FirstOrDefault(p => p.Id == propertyId)?.Value ?? string.Empty;
        }
        else
        {
            propertyValue = propertyLiteViews.Where(p => p.ProfilePropertyId == propertyId).Select(p => p.Value).ToArray().Join(",");

            var profileProperty = DeviceTypesInMemoryService.GetProfilePropertyById(propertyId);
            // Enum values are shown by their label: with Values ['0','1'] and Labels ['Off','On'],
            // '1' becomes 'On'. A value not in Values gives index -1, ElementAtOrDefault returns
            // null, and the raw value is kept. Enum results return here and skip unit conversion.
            if (profileProperty.Type != null && profileProperty.Type.EnumValues.IsNotNull() && !propertyValue.IsNullOrWhiteSpace() && profileProperty.Type.EnumValues.Labels != null)
            {
                var index = profileProperty.Type.EnumValues.Values.IndexOf(propertyValue);
                propertyValue = profileProperty.Type.EnumValues.Labels.ElementAtOrDefault(index) ?? propertyValue;
                return propertyValue;
            }
        }

        // The user preference takes precedence again. Empty values, or having no measurement
        // system, leave the text as it is.
        var msConfig = userPreferredMeasurementSystem ?? measurementSystemConfig?.MeasurementSystem;
        if (string.IsNullOrWhiteSpace(propertyValue) || msConfig == null)
            return propertyValue;

        // ConvertPropertyValue reports through isConverted whether the units were changed, and
        // unconverted values go to TruncatePropertyValue instead. A null from either call falls
        // back to the original text.
        var convProperty = PropertyConversionService.ConvertPropertyValue(propertyId, propertyValue, msConfig.Value, out var isConverted);
        if (convProperty == null)
        {
            return propertyValue;
        }

        if (!isConverted)
        {
            convProperty = PropertyConversionService.TruncatePropertyValue(convProperty);
            if (convProperty == null)
                return propertyValue;
        }

        propertyValue = convProperty.Value;
        return propertyValue;
    }

    /// <summary>
    /// Collects the distinct concrete ids of a composite property from every device, then builds a
    /// header per id by inserting its indices into the display name. For 'A&gt;B&gt;C' and an id
    /// with indices 0 and 1, the first index goes before the first '&gt;' and the second before the
    /// last, giving 'A[0] &gt;B[1] &gt;C'. Ids and headers are returned in matching order.
    /// </summary>
    protected (IEnumerable<string> includedProperties, IEnumerable<string> propertyHeaders) GetCompositePropertyHeaders(string propertyId, IEnumerable<List<PropertyLiteView?>?>? propertyLiteViews, string propertyName)
    {
        var properties = new List<string>();
        var propertyHeaderNames = new List<string>();
        foreach (var propertyLiteView in propertyLiteViews)
        {
            var headerName = propertyLiteView
                ?.Where(p => p.ProfilePropertyId == propertyId)
                .Select(p => p.Id);

            if (headerName != null)
                properties.AddRange(headerName);
        }

        properties = properties.Distinct().ToList();
        // Only the first two ids are compared; if they are out of ordinal order, the whole list is
        // reversed. No full sort is done.
        if (properties.Count > 1 && string.CompareOrdinal(properties[0], properties[1]) > 0)
            properties.Reverse();

        foreach (var property in properties)
        {
            var propertyIndices = GetCompositePropertyIndex(property);
            var propertyText = propertyName.Insert(propertyName.IndexOf('>'), "[" + propertyIndices![0] + "] ");

            if (propertyIndices.Length > 1)
            {
                propertyText = propertyText.Insert(propertyText.LastIndexOf('>'), "[" + propertyIndices[1] + "] ");
            }

            propertyHeaderNames.Add(propertyText);
        }

        return (properties, propertyHeaderNames);
    }

    /// <summary>
    /// Expands an array property into one column per distinct id seen across devices. Each id is
    /// placed at the slot given by the number between its first '[' and ']', so ids 'p[1]' and
    /// 'p[0]' come out as p[0], p[1] with headers 'Name[0]' and 'Name[1]'.
    /// </summary>
    private (IEnumerable<string> includedProperties, IEnumerable<string> propertyHeaders) GetArrayPropertyHeaders(string propertyId, IEnumerable<List<PropertyLiteView?>?>? propertyLiteViews, string propertyName)
    {
        var properties = new List<string>();
        foreach (var propertyLiteView in propertyLiteViews)
        {
            var headerName = propertyLiteView
                ?.Where(p => p.ProfilePropertyId == propertyId)
                .Select(p => p.Id);

            if (headerName != null)
                properties.AddRange(headerName);
        }
        properties = properties.Distinct().ToList();

        var includedArrayProperties = new string[properties.Count]; // stores the correct view of the property included properties.
        var propertyHeaderNames = new string[properties.Count]; // stores the correct view of the property names

        foreach (var property in properties)
        {
            var firstBetIndex = property.IndexOf("[", StringComparison.Ordinal);
            var lastBetIndex = property.IndexOf("]", StringComparison.Ordinal);

            var arrayIndex = property.Substring(firstBetIndex + 1, lastBetIndex - firstBetIndex - 1);

            // An index that is not a number, or is not below the count of distinct ids (for
            // example 5 when only two ids exist), is logged and not placed.
            if (int.TryParse(arrayIndex, out var index) && index < properties.Count)
            {
                var propertyHeaderName = propertyName + "[" + arrayIndex + "]";
                propertyHeaderNames[index] = propertyHeaderName;
                includedArrayProperties[index] = property;
            }
            else
            {
                Log.Error("Failed to include the property {HeaderId} in the document", property);
                continue;
            }
        }

        return (includedArrayProperties.ToList(), propertyHeaderNames.ToList());
    }

    /// <summary>
    /// Keeps all columns of one composite group together. Each id is paired with header i + 2,
    /// after DeviceId and the second column, which relies on IncludedProperties and the header list
    /// being aligned. A plain id is appended in turn. For a composite id, the prefix up to its last
    /// ']' selects every included id in the same group, and the whole group is appended at its
    /// first member's position. For example, ['x[0]:a', 'Name', 'x[0]:b'] becomes ['x[0]:a',
    /// 'x[0]:b', 'Name'].
    /// </summary>
    private List<ReportHeader> FixCompositePropertiesOrder(List<ReportHeader> headersListWithType)
    {
        if (IncludedProperties.Any(x => x.Contains(":")))
        {
            var headersList = headersListWithType.Select(x => x.Title).ToList();

            // OrderedDictionary keeps insertion order, and Add throws on a repeated id.
            var dict = new OrderedDictionary();
            for (int i = 0; i < IncludedProperties.Count; i++)
            {
                dict.Add(IncludedProperties[i], headersList![i + 2]);
            }

            var fixedconfiguredList = new List<string>();
            var fixedHeaders = new List<string>(){headersList![0], headersList[1]};

            foreach (string key in dict.Keys)
            {
                if (key.Contains(":"))
                {
                    if (!fixedconfiguredList.Contains(key))
                    {
                        var subString = key.Substring(0, key.LastIndexOf("]"[0]) + 1);

                        var properties = IncludedProperties.Where(x => x.StartsWith(subString));
                        var intersect = properties.Intersect(fixedconfiguredList);

                        if (!intersect.Any())
                        {
                            fixedconfiguredList.AddRange(properties);
                            fixedHeaders.AddRange(properties.Select(part => dict[part]!.ToString()));
                        }
                        else
                        {
                            // When part of the group is already placed, the id goes right after
                            // the last placed member. Its header index is shifted by two to
                            // account for the fixed leading columns.
                            var index = fixedconfiguredList.IndexOf(intersect.LastOrDefault()) + 1;

                            fixedconfiguredList.Insert(index, key);
                            fixedHeaders.Insert(index + 2, dict[key]!.ToString());
                        }
                    }
                }
                else
                {
                    fixedconfiguredList.Add(key);
                    fixedHeaders.Add(dict[key]!.ToString());
                }
            }

            // IncludedProperties is replaced so the value columns follow the new header order, and
            // each title is mapped back to its ReportHeader object.
            IncludedProperties = fixedconfiguredList;
            return fixedHeaders.Select(x => headersListWithType.FirstOrDefault(i => i.Title == x)).ToList();
        }

        // Without composite ids, the order is left unchanged.
        return headersListWithType;
    }

    /// <summary>
    /// Extracts the bracketed indices of a composite id by splitting on '[' and ']:'. 'a[0]:b'
    /// gives ['a','0','b'] and returns ['0'], while 'a[0]:b[1]:c' gives five parts and returns
    /// ['0','1']. An id without '[' returns null.
    /// </summary>
    private string[] GetCompositePropertyIndex(string property)
    {
        if (!property.Contains("["))
        {
            return null!;
        }

        var propertyValuesToBeReplacedSpecial = new string[] { "[", "]:" };

        var splitList = property.Split(propertyValuesToBeReplacedSpecial, StringSplitOptions.None);
        if (splitList.Length > 3)
        {
            return new[] { splitList[1], splitList[3] };
        }

        return new[] { splitList[1] };
    }

    #endregion
}
