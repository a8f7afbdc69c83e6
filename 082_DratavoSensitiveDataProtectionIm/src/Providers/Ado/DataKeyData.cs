namespace Dratavo.SensitiveDataProtection.Implementation.Providers.Ado;

using System;
using System.CodeDom.Compiler;

[GeneratedCode("DataAccessLayer Generator", "1.0.8061.15525")]
internal class DataKeyData
{
    /// <summary>
    /// Gets or sets the value of the DataKeyId column.
    /// </summary>
    /// <value>The value of the DataKeyId column.</value>
    public int DataKeyId { get; set; }

    /// <summary>
    /// Gets or sets the value of the EncryptionKey column.
    /// </summary>
    /// <value>The value of the EncryptionKey column.</value>
    public byte[]? EncryptionKey { get; set; }

    /// <summary>
    /// Gets or sets the value of the EncryptionAlgorithmId column.
    /// </summary>
    /// <value>The value of the EncryptionAlgorithmId column.</value>
    public short EncryptionAlgorithmId { get; set; }

    /// <summary>
    /// Gets or sets the value of the CreationTime column.
    /// </summary>
    /// <value>The value of the CreationTime column.</value>
    public DateTime CreationTime { get; set; }

    /// <summary>
    /// Gets or sets the value of the MasterKeyId column.
    /// </summary>
    /// <value>The value of the MasterKeyId column.</value>
    public int? MasterKeyId { get; set; }
}
