/*
 * Describes a file held in the file store as a CompoundType whose properties are serialized under
 * camelCase JSON names. The view constructor and ToFileStoreView copy the same nine fields to and
 * from the NetStandardCommon FileStoreView, so the two shapes stay in step. GetPropertyType and
 * SetProperty key on those same JSON names: one maps each name to a PropertyType, the other parses
 * a string into the typed property. A property added in one place has to be added in the others to
 * keep them consistent.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Dratavo.IoT.Common.Definitions.DataTypes;
using SFileStoreView = Dratavo.IoT.NetStandardCommon.FileStoreModels.FileStoreView;

namespace Dratavo.IoT.Common.FileStoreModels
{
    /// <summary>
    /// This model class defines what a file store "type" looks like in the data pipeline.
    /// </summary>
    public class FileStoreType : CompoundType
    {
        /// <summary>
        /// Filename with extension.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Download url of the FileStore file
        /// </summary>
        [JsonProperty("url")]
        public string Url { get; set; }

        /// <summary>
        /// Size in octets.
        /// </summary>
        [JsonProperty("size")]
        public long Size { get; set; }

        /// <summary>
        /// Date of the last update.
        /// </summary>
        [JsonProperty("lastModified")]
        public DateTimeOffset LastModified { get; set; }

        /// <summary>
        /// Date of expiry of this file.
        /// </summary>
        [JsonProperty("expiryDate")]
        public DateTimeOffset? ExpiryDate { get; set; }

        /// <summary>
        /// True if this file is expired.
        /// </summary>
        [JsonProperty("expired")]
        public bool Expired { get; set; }

        /// <summary>
        /// True if the file is visible in user interfaces.
        /// </summary>
        [JsonProperty("userVisible")]
        public bool UserVisible { get; set; }

        /// <summary>
        /// True if the file is encrypted.
        /// </summary>
        [JsonProperty("encrypted")]
        public bool Encrypted { get; set; }

        /// <summary>
        /// Hash (sha256) of this file.
        /// </summary>
        [JsonProperty("sha256Hash")]
        public string Sha256Hash { get; set; }


        public FileStoreType()
        {
        }

        /// <summary>
        /// Copies every field from the view one to one; a null view throws NullReferenceException
        /// on the first read.
        /// </summary>
        public FileStoreType(SFileStoreView filestoreView)
        {
          
            this.Name = filestoreView.Name;

            this.Size = filestoreView.Size;
            this.LastModified = filestoreView.LastModified;
            this.Url = filestoreView.Url;
            this.ExpiryDate = filestoreView.ExpiryDate;

            this.Expired = filestoreView.Expired;
     
            this.UserVisible = filestoreView.UserVisible;
            this.Encrypted = filestoreView.Encrypted;

            this.Sha256Hash = filestoreView.Sha256Hash;
        }

        /// <summary>
        /// Builds a new view from the same nine fields, the reverse of the copying constructor, so
        /// a round trip through both keeps every value, including a null ExpiryDate.
        /// </summary>
        public SFileStoreView ToFileStoreView()
        {
            var result = new SFileStoreView
            {
                Name = Name,               
                Size = Size,
                LastModified = LastModified,
                Url = Url,
                ExpiryDate = this?.ExpiryDate,
                Expired = Expired,
                UserVisible = UserVisible,
                Encrypted = Encrypted,
                Sha256Hash = Sha256Hash
            };
            return result;
        }

        public override bool GetPropertyType(string property, out PropertyType propertyType)
        {
            propertyType = PropertyType.@null;
            switch (property)
            {
                case "name":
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
                // The nullable ExpiryDate is reported with the same datetime type as lastModified.
                case "expiryDate":
                    propertyType = PropertyType.datetime;
                    return true;
                case "expired":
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

            }
            return false;
        }

        /// <summary>
        /// Assigns a property from its string form, using the same names as GetPropertyType; an
        /// unknown name throws a plain Exception rather than returning false.
        /// </summary>
        protected override void SetProperty(string property, string value)
        {
            switch (property)
                {
                    case "name":
                       this.Name = value;                 
                        break;
                    case "url":
                        this.Url = value;
                        break;
                    case "size":
                       // Int64.Parse throws FormatException on text such as "12kb" and
                       // OverflowException past the long range, e.g. "9223372036854775808".
                       this.Size = Int64.Parse(value);
                        break;
                    case "lastModified":
                        // DateTimeOffset.Parse reads the text with the current culture, so a
                        // day-month string may be read as month-day on another machine; text
                        // without an offset takes the local offset.
                        this.LastModified = DateTimeOffset.Parse(value);
                        break;
                    case "expiryDate":
                        // Any value that parses yields a date, so this path cannot set ExpiryDate
                        // back to null; an empty string throws FormatException.
                        this.ExpiryDate = DateTimeOffset.Parse(value);
                        break;
                    case "expired":
                        // Boolean.Parse accepts only "true" or "false" in any letter case, with
                        // surrounding whitespace allowed; "1" or "yes" throws FormatException.
                        this.Expired = Boolean.Parse(value);
                        break;
                    case "userVisible":
                        this.UserVisible = Boolean.Parse(value);
                        break;
                    case "encrypted":
                        this.Encrypted = Boolean.Parse(value);
                        break;
                    case "sha256Hash":
                        this.Sha256Hash = value;
                        break;
                    default:
                        throw new Exception($"Property {property} doesn't belong to class File Store.");
                }
            
        }
    }
}
