/*
 * Represents a file store record as a CompoundType value. It converts both ways to FileStoreView
 * by copying fields one to one, and it implements the hooks that report and set each property by
 * its camelCase JSON name. GetPropertyType maps a name to a PropertyType, and SetProperty parses a
 * string into the matching field. Both accept the same thirteen names, which match the
 * JsonPropertyName attributes. IsX509CertificateData is carried through the view conversions but
 * is left out of both hooks and of System.Text.Json output.
 */
using Newtonsoft.Json;
using Dratavo.Connect.Common.Definitions.DataTypes;
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Common.Definitions.FileStoreModels
{
    public class FileStoreType : CompoundType
    {
        [JsonPropertyName("name")]
        public string Name { get; set; } = null!;

        [JsonPropertyName("token")]
        public string Token { get; set; } = null!;

        [JsonPropertyName("url")]
        public string Url { get; set; } = null!;

        [JsonPropertyName("size")]
        public long Size { get; set; }

        [JsonPropertyName("lastModified")]
        public DateTimeOffset LastModified { get; set; }

        [JsonPropertyName("isRemoved")]
        public bool IsRemoved { get; set; }

        [JsonPropertyName("userVisible")]
        public bool UserVisible { get; set; }

        [JsonPropertyName("encrypted")]
        public bool Encrypted { get; set; }

        [JsonPropertyName("sha256Hash")]
        public string Sha256Hash { get; set; } = null!;

        [JsonPropertyName("filePurpose")]
        public FileStoreFilePurpose FilePurpose { get; set; }

        [JsonPropertyName("removalDate")]
        public DateTimeOffset? RemovalDate { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; } = null!;

        [JsonPropertyName("version")]
        public string Version { get; set; } = null!;

        /// <summary>
        ///  This should not be added in to db so added the json converter for db save.
        ///  If need update the additional ref also need to add additional converter.
        ///  FS_JsonValueConverter.cs, FS_JsonValueComparer.cs
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public CertificateFileCheckResult IsX509CertificateData { get; set; }

        /// <summary>
        /// Parameterless constructor for deserializers and object initializers. The string
        /// properties stay null until set, because their initializers assign null!.
        /// </summary>
        public FileStoreType()
        {
        }

        /// <summary>
        /// Copies every field from the view, IsX509CertificateData included. The view must not be
        /// null, since its members are read directly.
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
            Version = fileStoreView.Version;
            IsX509CertificateData = fileStoreView.IsX509CertificateData;
        }

        /// <summary>
        /// The inverse of the view constructor: it builds a new FileStoreView from the same
        /// fourteen values.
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
                Version = Version,
                IsX509CertificateData = IsX509CertificateData
            };
        }

        /// <summary>
        /// Returns true and the type for any of the thirteen exact, case-sensitive names. Any other
        /// name, such as "Name" or "isX509CertificateData", returns false.
        /// </summary>
        public override bool GetPropertyType(string property, out PropertyType propertyType)
        {
            // Assigned first because an out parameter must be set on every path. This is the value
            // callers see when false is returned.
            propertyType = PropertyType.@null;

            // All property names are case sensitive

            switch(property)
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
                // Reported as integer because SetProperty parses the purpose as its numeric enum
                // value, not its name.
                case "filePurpose":
                    propertyType = PropertyType.integer;
                    return true;
                case "removalDate":
                    propertyType = PropertyType.datetime;
                    return true;
                case "description":
                    propertyType = PropertyType.@string;
                    return true;
                case "version":
                    propertyType = PropertyType.@string;
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Assigns one property from its string form, using the same names as GetPropertyType.
        /// Numbers, booleans and dates go through Parse, so malformed text throws FormatException
        /// instead of returning. Out-of-range numbers throw OverflowException.
        /// </summary>
        protected override void SetProperty(string property, string value)
        {
            switch(property)
            {
                case "name":
                    Name = value;
                    return;
                case "token":
                    Token = value;
                    return;
                case "url":
                    Url = value;
                    return;
                case "size":
                    // For example, "12345" becomes 12345. A value beyond long's range throws
                    // OverflowException.
                    Size = long.Parse(value);
                    return;
                case "lastModified":
                    // DateTimeOffset.Parse uses the current culture. Text without an offset takes
                    // the local time zone's offset.
                    LastModified = DateTimeOffset.Parse(value);
                    return;
                case "isRemoved":
                    // bool.Parse accepts "true" or "false" in any letter case, with surrounding
                    // whitespace. Text such as "1" throws.
                    IsRemoved = bool.Parse(value);
                    return;
                case "userVisible":
                    UserVisible = bool.Parse(value);
                    return;
                case "encrypted":
                    Encrypted = bool.Parse(value);
                    return;
                case "sha256Hash":
                    Sha256Hash = value;
                    return;
                case "filePurpose":
                    // The parsed int is cast without a range check. For example, "99" yields an
                    // enum value even if no member has that number.
                    FilePurpose = (FileStoreFilePurpose) int.Parse(value);
                    return;
                case "removalDate":
                    // This case can only set a value, never null. An empty string throws
                    // FormatException.
                    RemovalDate = DateTimeOffset.Parse(value);
                    return;
                case "description":
                    Description = value;
                    return;
                case "version":
                    Version = value;
                    return;
            }

            // Reached only for names outside the thirteen cases, for example "Name" with a capital
            // letter.
            throw new System.Exception($"Property {property} doesn't belong to class File Store.");
        }
    }
}
