namespace Dratavo.CertificateManagement.Model;


/// <summary>
///     Represents an EKU.
/// </summary>
public class EkuEntry
{
    /// <summary>
    ///     Gets or sets the id.
    /// </summary>
    /// <value>
    ///     The id.
    /// </value>
    public int Id { get; set; }

    /// <summary>
    ///     Gets or sets the name.
    /// </summary>
    /// <value>
    ///     The name.
    /// </value>
    public string Name { get; set; }

    /// <summary>
    ///     Gets or sets the oid.
    /// </summary>
    /// <value>
    ///     The oid.
    /// </value>
    public string Oid { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether this instance is custom.
    /// </summary>
    /// <value>
    ///     <c>true</c> if this instance is custom; otherwise, <c>false</c>.
    /// </value>
    public bool IsCustom { get; set; }
}
