namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

/// <summary>
/// Represent a Stored Property Expression database entity.
/// </summary>
public class StoredPropertyExpression
{
    /// <summary>
    /// Database entity ID.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Stored Property foreign key.
    /// </summary>
    public int StoredPropertyId { get; set; }

    /// <summary>
    /// Stored Property expression string that needs to be evaluated.
    /// </summary>
    public string Expression { get; set; }
}
