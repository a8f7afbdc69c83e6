namespace Dratavo.IoT.Directories.Schema;

/// <summary>
/// Represents the set of general, RootDse, user and group attributes of the directory schema.
/// </summary>
public class Schema
{
    /// <summary>
    /// Every attribute set is required; a null argument throws before any property is assigned.
    /// </summary>
    public Schema(GeneralAttributes generalAttributes, RootDseAttributes rootDseAttributes, UserAttributes userAttributes, GroupAttributes groupAttributes)
    {
        // Fail fast here so later schema lookups never need to guard against missing attribute
        // sets.
        GeneralAttributes = generalAttributes ?? throw new ArgumentNullException(nameof(generalAttributes));
        RootDseAttributes = rootDseAttributes ?? throw new ArgumentNullException(nameof(rootDseAttributes));
        UserAttributes = userAttributes ?? throw new ArgumentNullException(nameof(userAttributes));
        GroupAttributes = groupAttributes ?? throw new ArgumentNullException(nameof(groupAttributes));
    }

    /// <summary>
    /// Gets general attributes.
    /// </summary>
    public GeneralAttributes GeneralAttributes { get; }

    /// <summary>
    /// Gets RootDse attributes.
    /// </summary>
    public RootDseAttributes RootDseAttributes { get; }

    /// <summary>
    /// Gets user attributes.
    /// </summary>
    public UserAttributes UserAttributes { get; }

    /// <summary>
    /// Gets group attributes.
    /// </summary>
    public GroupAttributes GroupAttributes { get; }
}
