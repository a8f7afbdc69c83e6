/*
 * Holds a file's content and metadata as a CompoundType. The name-based setter and type lookup
 * accept exactly five JSON names: content, contentIndex, contentLength, contentName and
 * contentType. contentPurpose is serialized like the others but cannot be reached by name, so
 * GetPropertyType returns false for it and SetProperty throws.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Common.Definitions.DataTypes;

public class DataFileType : CompoundType
{
    [JsonPropertyName("content")]
    public string? Content { get; set; }
    
    [JsonPropertyName("contentIndex")]
    public long? ContentIndex { get; set; }
    
    /// <summary>
    /// Defaults to 0 rather than null, so an entry whose length was never set still serializes a
    /// number.
    /// </summary>
    [JsonPropertyName("contentLength")]
    public long ContentLength { get; set; } = 0;
    
    [JsonPropertyName("contentName")]
    public string? ContentName { get; set; }
    
    [JsonPropertyName("contentType")]
    public string? ContentType { get; set; }

    [JsonPropertyName("contentPurpose")]
    public FileStoreModels.FileStoreFilePurpose? ContentPurpose { get; set; }

    /// <summary>
    /// Content and ContentIndex are left out of this text, even when they are set.
    /// </summary>
    public override string ToString()
    {
        return $"{nameof(DataFileType)} ContentType:{ContentType} ContentLength:{ContentLength} ContentName:{ContentName}";
    }

    /// <summary>
    /// Names are matched case-sensitively; for any unknown name, including contentPurpose, this
    /// returns false and leaves propertyType as null.
    /// </summary>
    public override bool GetPropertyType(string property, out PropertyType propertyType)
    {
        propertyType = PropertyType.@null;
        switch (property)
        {
            case "content":
                propertyType = PropertyType.@string;
                return true;
            case "contentIndex":
                propertyType = PropertyType.@long;
                return true;
            case "contentLength":
                propertyType = PropertyType.@long;
                return true;
            case "contentName":
                propertyType = PropertyType.@string;
                return true;
            case "contentType":
                propertyType = PropertyType.@string;
                return true;
            default:
                return false;
        }
    }

    protected override void SetProperty(string property, string value)
    {
        switch (property)
        {
            case "content":
                Content = value;
                break;
            case "contentIndex":
                // long.Parse uses the current culture and throws on null, empty or non-numeric
                // text and on values outside the long range, so a bad value raises an exception
                // instead of returning false.
                ContentIndex = long.Parse(value);
                break;
            case "contentLength":
                ContentLength = long.Parse(value);
                break;
            case "contentName":
                ContentName = value;
                break;
            case "contentType":
                ContentType = value;
                break;
            default:
                throw new ArgumentException($"Property {property} doesn't belong to class {nameof(DataFileType)}.");
        }
    }
}
