/*
 * Marks a class or method; the optional reason argument is not stored.
 */
namespace Dratavo.IoT.ManagementServer.Filters;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class PublicApiMethodAttribute : Attribute
{
    public PublicApiMethodAttribute(string reason = null)
    { }
}
