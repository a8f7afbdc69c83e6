namespace Dratavo.IoT.Installer.Common;

/// <summary>
/// Describes a Windows service as reported by WMI.
/// </summary>
public class WMIServiceDescription
{
    /// <summary>
    /// Initializes a new instance of the <see cref="WMIServiceDescription"/> class.
    /// </summary>
    /// <param name="displayName">Display Name of Service.</param>
    /// <param name="serviceName">Service Name.</param>
    /// <param name="pathname">Path Name - Path on file system to service binaries.</param>
    public WMIServiceDescription(string displayName, string serviceName, string pathname)
    {
        // Values are stored without checks, so null or empty strings pass through unchanged, and
        // the public setters let callers overwrite any of them later.
        DisplayName = displayName;
        ServiceName = serviceName;
        // The path is kept exactly as given; nothing here trims it, removes quotes or arguments,
        // or checks that it exists.
        PathName = pathname;
    }

    /// <summary>
    /// Gets or sets the display name of the Product.
    /// </summary>
    /// <value>Display Name.</value>
    public string DisplayName { get; set; }

    /// <summary>
    /// Gets or sets the Service Name of the product.
    /// </summary>
    /// <value>Service Name.</value>
    public string ServiceName { get; set; }

    /// <summary>
    /// Gets or sets the path on file system to find binaries.
    /// </summary>
    /// <value>Path Name.</value>
    public string PathName { get; set; }
}
