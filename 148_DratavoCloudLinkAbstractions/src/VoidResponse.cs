/*
 * An empty class, so any instance holds no data or state.
 */
namespace Dratavo.CloudLink.Abstractions
{
    public class VoidResponse
    {
    }
}
