namespace Dratavo.IoT.Directories.Schema;

/// <summary>
/// Provides a access to the various RootDse attributes schema defaults.
/// </summary>
public class RootDseAttributes(string defaultNamingContextAttributeName)
{
    /// <summary>
    /// Gets the default schema name of the defaultNamingContext attribute.
    /// </summary>
    /// <value>
    /// The defaultNamingContext attribute name.
    /// </value>
    public string DefaultNamingContextAttributeName { get; } = defaultNamingContextAttributeName;
}
