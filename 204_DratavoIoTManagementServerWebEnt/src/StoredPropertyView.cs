/*
 * Builds the JSON view of a stored property by merging the stored record with type details from
 * its profile property and action. The constructor fills the record fields first, then the
 * profile-derived fields, then the action name. Device type ids and the action name live in one
 * nested relation object, which the flat DeviceTypeIds and ActionName properties read and write
 * through. IsDeviceProperty and IsGroupProperty tell callers which relation is present.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.Common.Utils;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Extensions;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.IoT.ManagementServer.WebEntities;

/// <summary>
/// Class that contains the <see cref="StoredProperty"/> as well as additional fields from <see cref="ProfileProperty"/>. 
/// </summary>
public class StoredPropertyView
{
    public StoredPropertyView() { }

    /// <summary>
    /// Any argument may be null. A null stored property leaves the record fields at their defaults.
    /// A null profile property returns early, so the action name and Readonly are then never set.
    /// </summary>
    public StoredPropertyView(StoredProperty storedProperty, int[] deviceTypeIds, ProfileProperty property, Action action, bool isReadOnly)
    {
        if (storedProperty != null)
        {
            Id = storedProperty.Id;
            // The relation is created only for a non-empty id array. An empty array leaves
            // DeviceTypeRelation null, so the property does not count as a device property.
            if (deviceTypeIds is { Length: > 0 })
            {
                DeviceTypeRelation ??= new StoredPropertyDeviceTypeView();
                DeviceTypeRelation.DeviceTypeIds = deviceTypeIds;
            }
            CreatedBy = storedProperty.CreatedByUser.GetUserName();
            LastModifiedBy = storedProperty.LastModifiedByUser.GetUserName();
            CreationDate = storedProperty.CreationDate;
            LastModifiedDate = storedProperty.LastModifiedDate;
            Name = storedProperty.Name;
            PropertyId = storedProperty.PropertyId;
        }

        if (property == null)
        {
            return;
        }

        UnitOfMeasure = property.Type?.UnitOfMeasure;
        PreferredMetricUnits = property.Type?.PreferredMetricUnits;
        PreferredImperialUnits = property.Type?.PreferredImperialUnits;
        MaxStringLength = property.Type?.MaxStringLength;
        // Range and Enum views are built only when the profile supplies values; otherwise they
        // stay null.
        Range = property.Type?.RangeValues == null ? null : new RangeView(property.Type.RangeValues);
        Enum = property.Type?.EnumValues == null ? null : new EnumView(property.Type.EnumValues);
        StepSize = property.Type?.StepSize;

        // Blank precision leaves DisplayPrecision null. TryParse sets its out value to 0 on
        // failure, so "abc" stores 0 while "2" stores 2.
        if (!string.IsNullOrWhiteSpace(property.Type?.DisplayPrecision))
        {
            double.TryParse(property.Type?.DisplayPrecision, out var displayPrecisionValue);
            DisplayPrecision = displayPrecisionValue;
        }

        // Falls back to Int16 when the profile property has no type.
        Type = property.Type?.Type ?? PropertyType.Int16;
        DefaultValue = property.Type?.DefaultValue;

        // The relation is reused if device type ids already created it, so both values sit in one
        // object.
        if (action != null)
        {
            DeviceTypeRelation ??= new StoredPropertyDeviceTypeView();
            DeviceTypeRelation.ActionName = action.Name;
        }

        Readonly = isReadOnly;
    }

    /// <summary>
    /// Returns true exactly when a device-type relation exists. Setting DeviceTypeIds or
    /// ActionName, even to null, creates one.
    /// </summary>
    public bool IsDeviceProperty([NotNullWhen(true)] out StoredPropertyDeviceTypeView deviceTypeRelation)
    {
        deviceTypeRelation = null;
        if (DeviceTypeRelation != null)
        {
            deviceTypeRelation = DeviceTypeRelation;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Mirrors IsDeviceProperty for the group relation. Nothing in this class creates that
    /// relation, so only deserialization or a caller's setter makes this true.
    /// </summary>
    public bool IsGroupProperty([NotNullWhen(true)] out StoredPropertyDeviceGroupAttributeView deviceGroupRelation)
    {
        deviceGroupRelation = null;
        if (DeviceGroupRelation != null)
        {
            deviceGroupRelation = DeviceGroupRelation;
            return true;
        }

        return false;
    }

    [JsonProperty("id")]
    [JsonPropertyName("id")]
    public int Id { get; set; }

    /// <summary>
    /// This passes through to DeviceTypeRelation: the getter returns null without a relation, and
    /// the setter creates one on demand. The ids are written both here and inside
    /// deviceTypeRelation. When reading, a deviceTypeRelation key processed later replaces the
    /// object this setter filled.
    /// </summary>
    [JsonProperty("deviceTypeIds")]
    [JsonPropertyName("deviceTypeIds")]
    public int[] DeviceTypeIds
    {
        get => DeviceTypeRelation?.DeviceTypeIds;
        set
        {
            DeviceTypeRelation ??= new StoredPropertyDeviceTypeView();
            DeviceTypeRelation.DeviceTypeIds = value;
        }
    }

    [JsonProperty("name")]
    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonProperty("propertyId")]
    [JsonPropertyName("propertyId")]
    public string PropertyId { get; set; }

    /// <summary>
    /// Uses the same pass-through pattern as DeviceTypeIds and shares its relation object.
    /// </summary>
    [JsonProperty("actionName")]
    [JsonPropertyName("actionName")]
    public string ActionName
    {
        get => DeviceTypeRelation?.ActionName;
        set
        {
            DeviceTypeRelation ??= new StoredPropertyDeviceTypeView();
            DeviceTypeRelation.ActionName = value;
        }
    }

    [JsonProperty("type")]
    [JsonPropertyName("type")]
    public PropertyType Type { get; set; }

    [JsonProperty("deviceTypeRelation")]
    [JsonPropertyName("deviceTypeRelation")]
    public StoredPropertyDeviceTypeView DeviceTypeRelation { get; set; }

    [JsonProperty("deviceGroupRelation")]
    [JsonPropertyName("deviceGroupRelation")]
    public StoredPropertyDeviceGroupAttributeView DeviceGroupRelation { get; set; }

    [JsonProperty("unitOfMeasure")]
    [JsonPropertyName("unitOfMeasure")]
    public string UnitOfMeasure { get; set; }

    [JsonProperty("preferredMetricUnits")]
    [JsonPropertyName("preferredMetricUnits")]
    public string PreferredMetricUnits { get; set; }

    [JsonProperty("preferredImperialUnits")]
    [JsonPropertyName("preferredImperialUnits")]
    public string PreferredImperialUnits { get; set; }

    [JsonProperty("displayPrecision")]
    [JsonPropertyName("displayPrecision")]
    public double? DisplayPrecision { get; set; }

    [JsonProperty("stepSize")]
    [JsonPropertyName("stepSize")]
    public double? StepSize { get; set; }

    [JsonProperty("maxStringLength")]
    [JsonPropertyName("maxStringLength")]
    public uint? MaxStringLength { get; set; }

    [JsonProperty("enum")]
    [JsonPropertyName("enum")]
    public EnumView Enum { get; set; }

    [JsonProperty("range")]
    [JsonPropertyName("range")]
    public RangeView Range { get; set; }

    [JsonProperty("defaultValue")]
    [JsonPropertyName("defaultValue")]
    public string DefaultValue { get; set; }

    [JsonProperty("creationDate")]
    [JsonPropertyName("creationDate")]
    public DateTimeOffset CreationDate { get; set; }

    [JsonProperty("lastModifiedDate")]
    [JsonPropertyName("lastModifiedDate")]
    public DateTimeOffset LastModifiedDate { get; set; }

    [JsonProperty("createdBy")]
    [JsonPropertyName("createdBy")]
    public string CreatedBy { get; set; }

    [JsonProperty("lastModifiedBy")]
    [JsonPropertyName("lastModifiedBy")]
    public string LastModifiedBy { get; set; }

    /// <summary>
    /// Set only when a profile property is given; otherwise it stays false.
    /// </summary>
    [JsonProperty("readonly")]
    [JsonPropertyName("readonly")]
    public bool Readonly { get; set; }
}
