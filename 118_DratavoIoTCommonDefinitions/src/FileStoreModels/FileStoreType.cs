/*
 * Exposes a file's public view as a compound type whose properties can be addressed by camelCase
 * name. It copies to and from FileStoreView field by field, reports each named property's type,
 * and sets properties from strings by parsing them. GetPropertyType and SetProperty accept the
 * same twelve names; IsX509CertificateData is left out of both and out of System.Text.Json output,
 * so only the view conversions carry it.
 */
using System;
using System.Text.Json.Serialization;
using Dratavo.IoT.Common.Definitions.DataTypes;

namespace Dratavo.IoT.Common.Definitions.FileStoreModels;

public class FileStoreType : CompoundType
{
    [JsonPropertyName("name")] public string Name { get; set; }
    [JsonPropertyName("token")] public string Token { get; set; }
    [JsonPropertyName("url")] public string Url { get; set; }

    [JsonPropertyName("size")] public long Size { get; set; }

    [JsonPropertyName("lastModified")] public DateTimeOffset LastModified { get; set; }

    [JsonPropertyName("isRemoved")] public bool IsRemoved { get; set; }

    [JsonPropertyName("userVisible")] public bool UserVisible { get; set; }

    [JsonPropertyName("encrypted")] public bool Encrypted { get; set; }

    [JsonPropertyName("sha256Hash")] public string Sha256Hash { get; set; }

    [JsonPropertyName("filePurpose")] public FileStoreFilePurpose FilePurpose { get; set; }

    [JsonPropertyName("removalDate")] public DateTimeOffset? RemovalDate { get; set; }

    [JsonPropertyName("description")] public string Description { get; set; }

    [JsonIgnore] public CertificateFileCheckResult IsX509CertificateData { get; set; }

    /// <summary>
    /// Lets serializers and callers create an empty instance to fill through properties or
    /// SetProperty.
    /// </summary>
    public FileStoreType() { }
    /// <summary>
    /// fileStoreView must not be null, or the first property read throws NullReferenceException.
    /// </summary>
    public FileStoreType(FileStoreView fileStoreView)
    {
        Name = fileStoreView.Name;
        Token = fileStoreView.Token;
        Size = fileStoreView.Size;
        LastModified = fileStoreView.LastModified;
        Url = fileStoreView.Url;
        IsRemoved = fileStoreView.IsRemoved;
        UserVisible = fileStoreView.UserVisible;
        Encrypted = fileStoreView.Encrypted;
        Sha256Hash = fileStoreView.Sha256Hash;
        FilePurpose = fileStoreView.FilePurpose;
        RemovalDate = fileStoreView.RemovalDate;
        Description = fileStoreView.Description;
        IsX509CertificateData = fileStoreView.IsX509CertificateData;
    }

    /// <summary>
    /// Mirrors the view constructor, so a round trip keeps all thirteen fields; a field added to
    /// one side has to be added to the other to survive the trip.
    /// </summary>
    public FileStoreView ToFileStoreView()
    {
        return new FileStoreView
        {
            Name = Name,
            Token = Token,
            Size = Size,
            LastModified = LastModified,
            Url = Url,
            IsRemoved = IsRemoved,
            UserVisible = UserVisible,
            Encrypted = Encrypted,
            Sha256Hash = Sha256Hash,
            FilePurpose = FilePurpose,
            RemovalDate = RemovalDate,
            Description = Description,
            IsX509CertificateData = IsX509CertificateData
        };
    }

    /// <summary>
    /// Name matching is case-sensitive, so "Name" or "LastModified" return false just like an
    /// unknown name.
    /// </summary>
    public override bool GetPropertyType(string property, out PropertyType propertyType)
    {
        // Assigned before the switch so the out parameter holds a value on the false path too.
        propertyType = PropertyType.@null;
        switch (property)
        {
            case "name":
                propertyType = PropertyType.@string;
                return true;
            case "token":
                propertyType = PropertyType.@string;
                return true;
            case "url":
                propertyType = PropertyType.@string;
                return true;
            case "size":
                propertyType = PropertyType.@long;
                return true;
            case "lastModified":
                propertyType = PropertyType.datetime;
                return true;
            case "isRemoved":
                propertyType = PropertyType.boolean;
                return true;
            case "userVisible":
                propertyType = PropertyType.boolean;
                return true;
            case "encrypted":
                propertyType = PropertyType.boolean;
                return true;
            case "sha256Hash":
                propertyType = PropertyType.@string;
                return true;
            case "filePurpose":
                // Reported as integer because SetProperty reads this value as an int and casts it
                // to the enum.
                propertyType = PropertyType.integer;
                return true;
            // Reported as datetime although the property is nullable; through SetProperty it
            // cannot be cleared, since an empty string makes DateTimeOffset.Parse throw
            // FormatException.
            case "removalDate":
                propertyType = PropertyType.datetime;
                return true;
            case "description":
                propertyType = PropertyType.@string;
                return true;
        }

        return false;
    }

    #region Setters
    /// <summary>
    /// Each value is parsed into the property's type, so bad text throws from the parse call
    /// (FormatException, or OverflowException for a size outside the long range), and an unknown
    /// name throws a plain Exception instead of returning false as GetPropertyType does.
    /// </summary>
    protected override void SetProperty(string property, string value)
    {
        switch (property)
        {

            case "name":
                Name = value;
                break;
            case "token":
                Token = value;
                break;
            case "url":
                Url = value;
                break;
            case "size":
                Size = long.Parse(value);
                break;
            case "lastModified":
                // Parsing follows the current culture: an ISO 8601 string with an offset reads the
                // same everywhere, slash formats depend on the culture's day and month order, and
                // a string without an offset takes the local one.
                LastModified = DateTimeOffset.Parse(value);
                break;
            case "isRemoved":
                // bool.Parse accepts only "true" or "false", ignoring case and surrounding
                // whitespace; "1" or "yes" throws FormatException.
                IsRemoved = bool.Parse(value);
                break;
            case "userVisible":
                UserVisible = bool.Parse(value);
                break;
            case "encrypted":
                Encrypted = bool.Parse(value);
                break;
            case "sha256Hash":
                Sha256Hash = value;
                break;
            case "filePurpose":
                // The cast does no range check, so "99" yields a FileStoreFilePurpose value that
                // need not match any declared member.
                FilePurpose = (FileStoreFilePurpose)int.Parse(value);
                break;
            case "removalDate":
                RemovalDate = DateTimeOffset.Parse(value);
                break;
            case "description":
                Description = value;
                break;
            default:
                throw new Exception("Property " + property + " doesn't belong to class File Store.");
        }
    }

    #endregion
}
