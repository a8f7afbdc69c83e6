namespace Dratavo.IoT.Directories.Schema;

/// <summary>
/// Provides a access to the various general schema defaults.
/// </summary>
public class GeneralAttributes(string objectClassAttributeName, string objectClassUserAttributeValue, string objectClassGroupAttributeValue)
{
    /// <summary>
    /// Gets the default schema name of the objectClass attribute.
    /// </summary>
    /// <value>
    /// The object class attribute name.
    /// </value>
    public string ObjectClassAttributeName { get; } = objectClassAttributeName;

    /// <summary>
    /// Gets the default schema name of the value for user objectClass attribute.
    /// </summary>
    /// <value>
    /// The value of the user object class attribute.
    /// </value>
    public string ObjectClassUserAttributeValue { get; } = objectClassUserAttributeValue;

    /// <summary>
    /// Gets the default schema name of the value for group objectClass attribute.
    /// </summary>
    /// <value>
    /// The value of the group object class attribute.
    /// </value>
    public string ObjectClassGroupAttributeValue { get; } = objectClassGroupAttributeValue;
}
