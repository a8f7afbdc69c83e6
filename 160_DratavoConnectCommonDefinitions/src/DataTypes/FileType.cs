using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Common.Definitions.DataTypes
{
  /// <summary>
  /// A file value whose Content, Size and Sha256 are all derived from one byte array in Init:
  /// base64 text, byte count and base64 SHA-256 digest.
  /// </summary>
  public class FileType : CompoundType
  {
    public FileType() { }

    /// <summary>
    /// Creates a new instance of FileType from provided information about the file.
    /// </summary>
    /// <param name="name"> Name of the file</param>
    /// <param name="contentType"> mime type of the file</param>
    /// <param name="content"> Binary content of the file</param>
    public FileType(string name, string contentType, byte[] content)
    {
      // An empty name is rejected as well as a null one, both with ArgumentNullException.
      if (string.IsNullOrEmpty(name))
      {
        throw new ArgumentNullException("Argument name is invalid.");
      }

      // An empty array is accepted and gives Size 0 with an empty Content.
      if (content == null)
      {
        throw new ArgumentNullException("Argument content is invalid.");
      }

      Init(name, contentType, content);
    }

    /// <summary>
    /// Creates a new instance of FileType from provided information about the file.
    /// </summary>
    /// <param name="name"> Name of the file</param>
    /// <param name="contentType"> mime type of the file</param>
    /// <param name="content"> Content of the file in string representation.
    ///  This can be (non) base64 representation of content.
    /// </param>
    public FileType(string name, string contentType, string content)
    {
      if (string.IsNullOrEmpty(name))
      {
        throw new ArgumentNullException("Argument name is invalid.");
      }

      if (content == null)
      {
        throw new ArgumentNullException("Argument content is invalid.");
      }

      // Check if string is not in base64 format.
      if (content.Length % 4 != 0
          || content.Contains(" ")
          || content.Contains("\t")
          || content.Contains("\r")
          || content.Contains("\n"))
      {
        // Text that cannot be base64 is stored as its UTF-8 bytes. Base64 cannot have a length
        // that is not a multiple of 4 or contain whitespace, so "abc" is kept as 3 bytes.
        Init(name, contentType, Encoding.UTF8.GetBytes(content));
      }
      else
      {
        byte[] bytes = null;

        try
        {
          // Any text that passes the shape check is decoded. "abcd" becomes 3 bytes, so plain text
          // that happens to be valid base64 is stored decoded, not as typed.
          bytes = Convert.FromBase64String(content);
        }
        catch (Exception)
        {
          // Text of the right length that still is not base64, such as "ab!d", is kept as UTF-8
          // bytes.
          bytes = Encoding.UTF8.GetBytes(content);
        }

        Init(name, contentType, bytes);
      }
    }

    /// <summary>
    /// Creates a new instance of FileType from provided information about the file.
    /// </summary>
    /// <param name="name"> Name of the file</param>
    /// <param name="contentType"> mime type of the file</param>
    /// <param name="content"> Content of the file in string representation.
    ///  This can be (non) base64 representation of content.
    /// </param>
    [JsonConstructor]
    [Newtonsoft.Json.JsonConstructor]
    public FileType(string name, string contentType, string content, int size, string sha256)
      : this(name, contentType, content)
    {
      // The chained constructor has already rebuilt Content, Size and Sha256 from the text. Size
      // counts decoded bytes, so the stated size must match that count, not the string length.
      if (size != Size)
      {
        throw new ArgumentException("Argument size is invalid.");
      }

      if (string.IsNullOrEmpty(sha256))
      {
        throw new ArgumentNullException("Argument sha256 is invalid.");
      }

      // The stated hash must equal the computed base64 digest exactly, character for character.
      if (Sha256 != sha256)
      {
        throw new ArgumentException("Argument sha256 is not equal to content sha256 hash.");
      }
    }

    [JsonInclude]
    [Newtonsoft.Json.JsonProperty("type")]
    [JsonPropertyName("type")]
    public string ContentType { get; private set; }

    [JsonInclude]
    [Newtonsoft.Json.JsonProperty("name")]
    [JsonPropertyName("name")]
    public string Name { get; private set; }

    [JsonInclude]
    [Newtonsoft.Json.JsonProperty("hash")]
    [JsonPropertyName("hash")]
    public string Sha256 { get; private set; }

    [JsonInclude]
    [Newtonsoft.Json.JsonProperty("content")]
    [JsonPropertyName("content")]
    public string Content { get; private set; }

    [JsonInclude]
    [Newtonsoft.Json.JsonProperty("size")]
    [JsonPropertyName("size")]
    public int Size { get; private set; }

    public override bool GetPropertyType(string property, out PropertyType propertyType)
    {
      propertyType = PropertyType.@null;

      switch (property)
      {
        case "type":
          propertyType = PropertyType.@string;
          return true;
        case "name":
          propertyType = PropertyType.@string;
          return true;
        case "hash":
          propertyType = PropertyType.@string;
          return true;
        case "content":
          propertyType = PropertyType.@string;
          return true;
        case "size":
          propertyType = PropertyType.integer;
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Assigns the raw value only. Size and Sha256 are not recomputed from Content here.
    /// </summary>
    protected override void SetProperty(string property, string value)
    {
      switch (property)
      {
        case "type":
          ContentType = value;
          break;
        case "name":
          Name = value;
          break;
        case "hash":
          Sha256 = value;
          break;
        case "content":
          Content = value;
          break;
        case "size":
          // int.Parse throws on non-numeric or out-of-range text.
          Size = int.Parse(value);
          break;
        default:
          throw new ArgumentException($"Property {property} doesn't belong to class {nameof(FileType)}.");
      }
    }

    public bool Equals(byte[] sha)
    {
      // Only a 32-byte digest, the SHA-256 length, can match. It is base64-encoded before the
      // comparison.
      if (sha == null || sha.Length != 32)
      {
        return false;
      }

      return Sha256 == Convert.ToBase64String(sha);
    }

    public bool Equals(string sha)
    {
      if (string.IsNullOrEmpty(sha))
      {
        return false;
      }

      return Sha256 == sha;
    }

    public byte[] ContentFromBase64ToBytes()
    {
      // Throws FormatException if Content is not base64, for example after SetProperty stored
      // arbitrary text.
      return Convert.FromBase64String(Content);
    }

    private void Init(string name, string contentType, byte[] content)
    {
      ContentType = contentType;
      Name = name;
      Content = Convert.ToBase64String(content);
      // Size is the raw byte count: 3 bytes give a 4-character Content and Size 3.
      Size = content.Length;

      // calculate SHA256
      var s = new SHA256Managed();
      var hash = s.ComputeHash(content, 0, content.Length);
      Sha256 = Convert.ToBase64String(hash);
    }
  }
}
