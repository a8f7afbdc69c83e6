namespace Dratavo.Connect.ManagementServer.WebEntities;

using System.Collections.Generic;
using System.Linq;
using System.Text;

// The Config*Purposes and ConfigCertificateFormats enums live in their own files (ConfigEncryptionKeyPurposes.cs ...),
// as in the IoT twin; the copies repeated here had other members and numbers.

/// <summary>
/// Full system configuration: cluster, keys, databases and certificates.
/// </summary>
public class ConfigSystemView
{
    [Newtonsoft.Json.JsonProperty("msClusterInfo")]
    [System.Text.Json.Serialization.JsonPropertyName("msClusterInfo")]
    public ConfigMsClusterView MsClusterInfo { get; set; }

    [Newtonsoft.Json.JsonProperty("encryptionKeys")]
    [System.Text.Json.Serialization.JsonPropertyName("encryptionKeys")]
    public IEnumerable<ConfigEncryptionKeyView> EncryptionKeys { get; set; }

    [Newtonsoft.Json.JsonProperty("databases")]
    [System.Text.Json.Serialization.JsonPropertyName("databases")]
    public IEnumerable<ConfigDatabaseView> Databases { get; set; }

    [Newtonsoft.Json.JsonProperty("certificates")]
    [System.Text.Json.Serialization.JsonPropertyName("certificates")]
    public IEnumerable<ConfigCertificateView> Certificates { get; set; }

    /// <summary>
    /// Every collection and MsClusterInfo must be set, or this throws NullReferenceException; the
    /// key value, database credentials and certificate passwords and values are left out of the
    /// text.
    /// </summary>
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.AppendLine($"cluster host name: {MsClusterInfo.ClusterHostname}");
        // Only the count of keys is written, never their values.
        builder.AppendLine($"{EncryptionKeys.Count()} encryption keys");
        builder.AppendLine($"{Databases.Count()} databases:");

        foreach (ConfigDatabaseView database in Databases)
        {
            // A database with a null DbName or ServerHost throws here, because ToString is called
            // on the value.
            builder.AppendLine($"  name: {database.DbName.ToString()}");
            builder.AppendLine($"  host: {database.ServerHost.ToString()}");
            builder.AppendLine($"  purpose: {database.Purpose.ToString()}");
        }

        builder.AppendLine($"{Certificates.Count()} certificates:");
        foreach (ConfigCertificateView certificate in Certificates)
        {
            builder.AppendLine($"  purpose: {certificate.Purpose.ToString()}");
            builder.AppendLine($"  format: {certificate.FormatTypeId.ToString()}");
            builder.AppendLine($"  thumb: {certificate.Thumbprint}");
            // Thumbprint and store flag identify the certificate without writing its value or
            // password.
            builder.AppendLine($"  from store: {certificate.LoadedFromStore}");
        }

        return builder.ToString();
    }
}

/// <summary>
/// Key value is plain text in this shape, so anything that logs or returns it exposes the key.
/// </summary>
public class ConfigEncryptionKeyView
{
    /// <summary>
    /// Gets a value indicating purpose for the encryption key.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("purpose")]
    [System.Text.Json.Serialization.JsonPropertyName("purpose")]
    public ConfigEncryptionKeyPurposes Purpose { get; set; }

    /// <summary>
    /// Gets a value indicating the encryption key.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("key")]
    [System.Text.Json.Serialization.JsonPropertyName("key")]
    public string Key { get; set; }
}

/// <summary>
/// Cluster-wide host name shared by the management server nodes.
/// </summary>
public class ConfigMsClusterView
{
    [Newtonsoft.Json.JsonProperty("clusterHostname")]
    [System.Text.Json.Serialization.JsonPropertyName("clusterHostname")]
    public string ClusterHostname { get; set; }
}

/// <summary>
/// Database connection settings; the user and password are meant for when integrated security is
/// off.
/// </summary>
public class ConfigDatabaseView
{
    /// <summary>
    /// Gets a value indicating purpose for the database.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("purpose")]
    [System.Text.Json.Serialization.JsonPropertyName("purpose")]
    public ConfigDatabasePurposes Purpose { get; set; }

    /// <summary>
    /// Gets a value indicating whether Windows Integrated security should be used to connect to the database.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("useWindowsIntegratedSecurity")]
    [System.Text.Json.Serialization.JsonPropertyName("useWindowsIntegratedSecurity")]
    public bool UseWindowsIntegratedSecurity { get; set; }

    /// <summary>
    /// Gets a value indicating the hostname of the database server.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("serverHost")]
    [System.Text.Json.Serialization.JsonPropertyName("serverHost")]
    public string ServerHost { get; set; }

    /// <summary>
    /// Gets a value indicating the Windows username to connect to the databse with.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("userId")]
    [System.Text.Json.Serialization.JsonPropertyName("userId")]
    public string UserId { get; set; }

    /// <summary>
    /// Gets a value indicating the Windows password for username/account to connect to the databse with.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("userPassword")]
    [System.Text.Json.Serialization.JsonPropertyName("userPassword")]
    public string UserPassword { get; set; }

    /// <summary>
    /// Gets a value indicating the name of the database on the database server.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("dbName")]
    [System.Text.Json.Serialization.JsonPropertyName("dbName")]
    public string DbName { get; set; }
}

/// <summary>
/// Certificate either referenced by thumbprint in a store or carried directly as PEM text in Value.
/// </summary>
public class ConfigCertificateView
{
    /// <summary>
    /// The purpose of the certificate usage.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("purpose")]
    [System.Text.Json.Serialization.JsonPropertyName("purpose")]
    public ConfigCertificatePurposes Purpose { get; set; }

    /// <summary>
    /// The format of the certificate as we understand it.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("formatTypeId")]
    [System.Text.Json.Serialization.JsonPropertyName("formatTypeId")]
    public ConfigCertificateFormats FormatTypeId { get; set; }

    /// <summary>
    /// The 256-bit SHA256 hex string thumbprint of the certificate.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("thumbprint")]
    [System.Text.Json.Serialization.JsonPropertyName("thumbprint")]
    public string Thumbprint { get; set; }

    /// <summary>
    /// The password of the certificate if fetching from store.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("password")]
    [System.Text.Json.Serialization.JsonPropertyName("password")]
    public string Password { get; set; }

    /// <summary>
    /// Is load from store required or is it a direct PEM encoded string.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("loadedFromStore")]
    [System.Text.Json.Serialization.JsonPropertyName("loadedFromStore")]
    public bool LoadedFromStore { get; set; }

    /// <summary>
    /// The string value of the certificate.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("value")]
    [System.Text.Json.Serialization.JsonPropertyName("value")]
    public string Value { get; set; }
}
