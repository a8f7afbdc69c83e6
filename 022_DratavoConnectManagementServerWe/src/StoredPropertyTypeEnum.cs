namespace Dratavo.Connect.ManagementServer.WebEntities;

/// <summary>
/// The types of stored properties to filter.
/// </summary>
public enum StoredPropertyTypeEnum
{
    /// <summary>
    /// All.
    /// </summary>
    All = 0,
    /// <summary>
    /// Device type.
    /// </summary>
    DeviceType = 1,
    /// <summary>
    /// Group.
    /// </summary>
    Group = 2,
    /// <summary>
    /// Expression.
    /// </summary>
    Expression = 3
}
