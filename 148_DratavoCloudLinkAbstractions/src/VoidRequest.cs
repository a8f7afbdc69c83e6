/*
 * An empty class; an instance carries no data at all.
 */
namespace Dratavo.CloudLink.Abstractions
{
    public class VoidRequest
    {
    }
}
