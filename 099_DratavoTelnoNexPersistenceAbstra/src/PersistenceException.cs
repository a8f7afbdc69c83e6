/*
 * An exception type for persistence errors that carries only a message.
 */
namespace Dratavo.TelnoNex.Persistence.Abstractions
{
    public sealed class PersistenceException : System.Exception
    {
        public PersistenceException(string message)
            : base(message)
        {
        }
    }
}
