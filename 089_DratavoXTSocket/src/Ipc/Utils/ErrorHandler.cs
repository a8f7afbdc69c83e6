/*
 * Runs a callback and wraps its outcome in an XTSResponse for the given key. An XTSException is
 * logged and kept as it is. Any other exception is logged and becomes an XTSException with UNKNOWN
 * status and the exception's type name, and the value then stays null.
 */
using System;
using Dratavo.XTSocket.Error;
using Dratavo.XTSocket.Ipc.models;
using Dratavo.XTSocket.utils;

namespace Dratavo.XTSocket.Ipc.utils
{
    static class ErrorHandler
    {
        public delegate string? Callback();

        public static XTSResponse HandleError(string key, Callback block)
        {
            string? res = null;
            XTSException? exception = null;

            try
            {
                res = block();
            }
            catch (XTSException e)
            {
                Log.E(nameof(ErrorHandler), $"\n{e}");
                exception = e;
            }
            catch (Exception e)
            {
                Log.E(nameof(ErrorHandler), $"\n{e}");
                exception = new XTSException(e.Message, XTSStatus.UNKNOWN, e.GetType().FullName);
            }

            return new XTSResponse(key, res, exception);
        }
    }
}
