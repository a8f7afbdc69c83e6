namespace Dratavo.Connect.ManagementServer.Filters;

/// <summary>
/// Marks a method as a valid input method for openapi conversion.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class PublicApiMethodAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PublicApiMethodAttribute"/> class.
    /// </summary>
    /// <param name="reason">The reason why this is public.</param>
    public PublicApiMethodAttribute(string reason = null)
    {
        
    }
}
