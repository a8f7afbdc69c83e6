namespace Dratavo.Connect.ManagementServer.WebEntities;

using System;
using System.Diagnostics.CodeAnalysis;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;

/// <summary>
/// Class to capture the properties of a device assigned through a profile as a read-only value.
/// </summary>
public class StoredPropertyView
{
    /// <summary>
    /// Parameterless constructor for deserializers; every property keeps its default until set.
    /// </summary>
    public StoredPropertyView()
    { }

    /// <summary>
    /// Initializes a new instance of the <see cref="StoredPropertyView"/> class.
    /// </summary>
    /// <param name="storedProperty">Represents the source model based on which this view is populated.</param>
    /// <param name="property">Represents the property definition.</param>
    /// <param name="deviceTypeRelation">Represents the device type data that is related to the property.</param>
    /// <param name="isReadOnly">Computed read only state, based on profiles this entity is linked to.</param>
    public StoredPropertyView(StoredProperty storedProperty, ProfileProperty property, StoredPropertyDeviceTypeView deviceTypeRelation, bool isReadOnly)
    {
        // A null stored property leaves identity, audit fields and the device type relation unset,
        // so IsDeviceProperty then returns false even if a relation was passed.
        if (storedProperty is not null)
        {
            Id = storedProperty.Id;
            DeviceTypeRelation = deviceTypeRelation;
            CreatedBy = storedProperty.CreatedByUser.GetUserName();
            LastModifiedBy = storedProperty.LastModifiedByUser.GetUserName();
            CreationDate = storedProperty.CreationDate;
            LastModifiedDate = storedProperty.LastModifiedDate;
            Name = storedProperty.Name;
            PropertyId = storedProperty.PropertyId;
        }

        // A null property definition leaves the value rules unset, Type at its default and
        // Readonly false whatever isReadOnly says.
        if (property is not null)
        {
            UnitOfMeasure = property.Type?.UnitOfMeasure;
            PreferredMetricUnits = property.Type?.PreferredMetricUnits;
            PreferredImperialUnits = property.Type?.PreferredImperialUnits;
            MaxStringLength = property.Type?.MaxStringLength;
            // Range and Enum are wrapped only when the definition carries them, so absent rules
            // serialize as null rather than as empty objects.
            Range = property.Type?.RangeValues is null ? null : new RangeView(property.Type.RangeValues);
            Enum = property.Type?.EnumValues is null ? null : new EnumView(property.Type.EnumValues);
            StepSize = property.Type?.StepSize;

            // Blank or whitespace precision leaves DisplayPrecision null, keeping "not set" apart
            // from zero.
            if (!string.IsNullOrWhiteSpace(property.Type?.DisplayPrecision))
            {
                // The parse result is ignored: unparsable text such as "abc" gives 0, so
                // DisplayPrecision becomes 0 rather than staying null.
                double.TryParse(property.Type?.DisplayPrecision, out var displayPrecision);
                DisplayPrecision = displayPrecision;
            }

            // A definition with no type, or no type block, falls back to String.
            Type = property.Type?.Type ?? PropertyType.@string;
            DefaultValue = property.Type?.DefaultValue;
            // Readonly is set only here, inside the property branch, and is not derived from the
            // stored property.
            Readonly = isReadOnly;
        }
    }

    /// <summary>
    /// True only when a device type relation is attached; the out value is then that relation and
    /// never null.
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
    /// Same pattern as IsDeviceProperty for the group relation; both can be true at once because
    /// nothing here makes them exclusive.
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

    /// <summary>
    /// Gets or sets the id of the property.
    /// </summary>
    /// <example>1</example>
    [Newtonsoft.Json.JsonProperty("id")]
    [System.Text.Json.Serialization.JsonPropertyName("id")]
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the deviceTypeIds of the property.
    /// </summary>
    /// <example>[1,2,3]</example>
    [Newtonsoft.Json.JsonProperty("deviceTypeIds")]
    [System.Text.Json.Serialization.JsonPropertyName("deviceTypeIds")]
    public int[] DeviceTypeIds
    {
        // Null when no relation exists, so deviceTypeIds serializes as null rather than as an
        // empty array.
        get => DeviceTypeRelation?.DeviceTypeIds;
        set
        {
            // Setting ids on an empty view creates an action-based relation; an existing relation
            // of any kind is kept and only its ids change.
            DeviceTypeRelation ??= new StoredPropertyDeviceTypeViaActionView();
            DeviceTypeRelation.DeviceTypeIds = value;
        }
    }

    /// <summary>
    /// Gets or sets the name of the property.
    /// </summary>
    /// <example>Device id</example>
    [Newtonsoft.Json.JsonProperty("name")]
    [System.Text.Json.Serialization.JsonPropertyName("name")]
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the propertyId of the property.
    /// </summary>
    /// <example>$deviceid</example>
    [Newtonsoft.Json.JsonProperty("propertyId")]
    [System.Text.Json.Serialization.JsonPropertyName("propertyId")]
    public string PropertyId { get; set; }

    /// <summary>
    /// Gets or sets the action name of the property.
    /// </summary>
    /// <example>Get Device Id</example>
    [Newtonsoft.Json.JsonProperty("actionName")]
    [System.Text.Json.Serialization.JsonPropertyName("actionName")]
    public string ActionName
    {
        // Reads null for expression-based relations, not only when no relation exists.
        get => (DeviceTypeRelation as StoredPropertyDeviceTypeViaActionView)?.ActionName;
        set
        {
            // If the relation already holds an expression view, the cast below throws
            // InvalidCastException; only a missing or action-based relation can take an action
            // name.
            DeviceTypeRelation ??= new StoredPropertyDeviceTypeViaActionView();
            ((StoredPropertyDeviceTypeViaActionView)DeviceTypeRelation).ActionName = value;
        }
    }

    /// <summary>
    /// Gets or sets the data type of the property.
    /// </summary>
    /// <example>int</example>
    [Newtonsoft.Json.JsonProperty("type")]
    [System.Text.Json.Serialization.JsonPropertyName("type")]
    public PropertyType Type { get; set; }

    /// <summary>
    /// Gets or sets the device type relation of this action.
    /// </summary>
    /// <example>data</example>
    [Newtonsoft.Json.JsonProperty("deviceTypeRelation")]
    [System.Text.Json.Serialization.JsonPropertyName("deviceTypeRelation")]
    public StoredPropertyDeviceTypeView DeviceTypeRelation { get; set; }

    /// <summary>
    /// Gets or sets the device group relation of this action.
    /// </summary>
    /// <example>data</example>
    [Newtonsoft.Json.JsonProperty("deviceGroupRelation")]
    [System.Text.Json.Serialization.JsonPropertyName("deviceGroupRelation")]
    public StoredPropertyDeviceGroupAttributeView DeviceGroupRelation { get; set; }

    /// <summary>
    /// Gets or sets the unit of measure of the property.
    /// </summary>
    /// <example>lock</example>
    [Newtonsoft.Json.JsonProperty("unitOfMeasure")]
    [System.Text.Json.Serialization.JsonPropertyName("unitOfMeasure")]
    public string UnitOfMeasure { get; set; }

    /// <summary>
    /// Gets or sets the preferred metric unit of the property.
    /// </summary>
    /// <example>lock</example>
    [Newtonsoft.Json.JsonProperty("preferredMetricUnits")]
    [System.Text.Json.Serialization.JsonPropertyName("preferredMetricUnits")]
    public string PreferredMetricUnits { get; set; }

    /// <summary>
    /// Gets or sets the preferred imperial unit of the property.
    /// </summary>
    /// <example>lock</example>
    [Newtonsoft.Json.JsonProperty("preferredImperialUnits")]
    [System.Text.Json.Serialization.JsonPropertyName("preferredImperialUnits")]
    public string PreferredImperialUnits { get; set; }

    /// <summary>
    /// Gets or sets the display precision of the property.
    /// </summary>
    /// <example>2</example>
    [Newtonsoft.Json.JsonProperty("displayPrecision")]
    [System.Text.Json.Serialization.JsonPropertyName("displayPrecision")]
    public double? DisplayPrecision { get; set; }

    /// <summary>
    /// Gets or sets the step size of the property.
    /// </summary>
    /// <example>0.01</example>
    [Newtonsoft.Json.JsonProperty("stepSize")]
    [System.Text.Json.Serialization.JsonPropertyName("stepSize")]
    public double? StepSize { get; set; }

    /// <summary>
    /// Gets or sets the max string length of the property.
    /// </summary>
    /// <example>100</example>
    [Newtonsoft.Json.JsonProperty("maxStringLength")]
    [System.Text.Json.Serialization.JsonPropertyName("maxStringLength")]
    public uint? MaxStringLength { get; set; }

    /// <summary>
    /// Gets or sets the enum of the property.
    /// </summary>
    /// <example>enum</example>
    [Newtonsoft.Json.JsonProperty("enum")]
    [System.Text.Json.Serialization.JsonPropertyName("enum")]
    public EnumView Enum { get; set; }

    /// <summary>
    /// Gets or sets the range of the property.
    /// </summary>
    /// <example>range</example>
    [Newtonsoft.Json.JsonProperty("range")]
    [System.Text.Json.Serialization.JsonPropertyName("range")]
    public RangeView Range { get; set; }

    /// <summary>
    /// Gets or sets the default value of the property.
    /// </summary>
    /// <example>true</example>
    [Newtonsoft.Json.JsonProperty("defaultValue")]
    [System.Text.Json.Serialization.JsonPropertyName("defaultValue")]
    public string DefaultValue { get; set; }

    /// <summary>
    /// Gets or sets the creation date of the <see cref="StoredPropertyDto"/>.
    /// </summary>
    /// <example>2019-10-25T04:23:35.01Z</example>
    [Newtonsoft.Json.JsonProperty("creationDate")]
    [System.Text.Json.Serialization.JsonPropertyName("creationDate")]
    public DateTimeOffset CreationDate { get; set; }

    /// <summary>
    /// Gets or sets the last modified date of the <see cref="StoredPropertyDto"/>.
    /// </summary>
    /// <example>2019-10-25T04:23:35.01Z</example>
    [Newtonsoft.Json.JsonProperty("lastModifiedDate")]
    [System.Text.Json.Serialization.JsonPropertyName("lastModifiedDate")]
    public DateTimeOffset LastModifiedDate { get; set; }

    /// <summary>
    /// Gets or sets the name of the user who created the <see cref="StoredPropertyDto"/>.
    /// </summary>
    /// <example>admin</example>
    [Newtonsoft.Json.JsonProperty("createdBy")]
    [System.Text.Json.Serialization.JsonPropertyName("createdBy")]
    public string CreatedBy { get; set; }

    /// <summary>
    /// Gets or sets the name of the user who last modified the <see cref="StoredPropertyDto"/>.
    /// </summary>
    /// <example>admin</example>
    [Newtonsoft.Json.JsonProperty("lastModifiedBy")]
    [System.Text.Json.Serialization.JsonPropertyName("lastModifiedBy")]
    public string LastModifiedBy { get; set; }

    /// <summary>
    /// Gets or sets an indication if the property is in read-only mode.
    /// </summary>
    /// <example>false</example>
    [Newtonsoft.Json.JsonProperty("readonly")]
    [System.Text.Json.Serialization.JsonPropertyName("readonly")]
    public bool Readonly { get; set; }
}
