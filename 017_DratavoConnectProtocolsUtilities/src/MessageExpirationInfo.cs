/*
 * Holds one transaction's expiration time, as Unix milliseconds compared against the current time,
 * and the connection it belongs to. Dispose releases nothing here but lets subclasses override
 * Dispose(bool).
 */
using System;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Utilities.PACommon
{
    public class MessageExpirationInfo : IDisposable
    {
        public MessageExpirationInfo(long expirationTime, IConnectionInfo connection)
        {
            ExpirationTime = expirationTime;
            Connection = connection;
        }

        public long ExpirationTime { get; set; }

        public IConnectionInfo Connection { get; set; }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
