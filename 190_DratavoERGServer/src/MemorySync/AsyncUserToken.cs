/*
 * Holds per-connection data for the sync server: the accepted socket, the buffer slice of the
 * pooled event args it came with, and the request text received so far. SetData appends each
 * completed receive as ASCII text, so a request split over several reads is rebuilt in order.
 * Dispose shuts down sending and always closes the socket, even if the shutdown fails.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace Dratavo.ERG.Server.MemorySync
{
    public class AsyncUserToken : IDisposable
    {
        internal AsyncUserToken(Socket connection, SocketAsyncEventArgs e)
        {
            this.connection = connection;
            // Offset, count and buffer are kept so the pooled args can get their original slice
            // back after being pointed at another array.
            offSet = e.Offset;
            count = e.Count;
            buffer = e.Buffer;
            sb = new StringBuilder();
        }

        internal Socket Connection
        {
            get { return connection; }
        }

        private Socket connection;

        public StringBuilder sb;

        private int currentIndex;

        public byte[] buffer;

        public int offSet;

        public int count;

        public long byteReceived = 0;

        internal void SetData(SocketAsyncEventArgs args)
        {
            int bytes = args.BytesTransferred;
            byteReceived += bytes;
            // Decodes from args.Offset on every read; bytes above 127 become '?'. Two reads of
            // 4096 and 100 bytes leave byteReceived at 4196.
            sb.Append(Encoding.ASCII.GetString(args.Buffer, args.Offset, bytes));
            currentIndex += bytes;
        }

        public void Dispose()
        {
            try
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            catch( Exception )
            { }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.connection.Shutdown(SocketShutdown.Send);
                }
                catch(Exception )
                { }
                finally
                {
                    this.connection.Close();
                }
            }
        }
    }
}
