namespace Dratavo.Connect.ManagementServer.WebEntities;

/// <summary>
/// Stored property type add/update/delete result.
/// </summary>
public enum TypesUpdateResult
{
    /// <summary>
    /// Returned for newly deployed configurations
    /// </summary>
    New,
    /// <summary>
    /// Returned for updated existing configurations
    /// </summary>
    Updated,
    /// <summary>
    /// Returned for deleted items
    /// </summary>
    Deleted,
}
