using System.Threading;

namespace Dratavo.Comm
{
    /// <summary>
    /// Hands out the numbers that name connections ("#1", "#2", ...) so log lines of one connection
    /// can be told apart.
    /// </summary>
    public class ConnectionIdManager
    {
        private int lastId;

        public int NewId()
        {
            return Interlocked.Increment(ref lastId);
        }
    }
}
