/*
 * Exceptions carrying a separate message for display to users.
 */
namespace Dratavo.CloudLink.Common
{
    public interface IUserVisibleException
    {
        string UserMessage { get; }
    }
}
