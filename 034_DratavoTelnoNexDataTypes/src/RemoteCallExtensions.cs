/*
 * Gives a connection three ways to invoke a named remote method, with the arguments packed into a
 * RemoteCallMsg. RemoteCallAsync awaits the reply and turns it into a typed result, throwing if
 * the call failed. RemoteExecAsync also awaits the reply but only reports success as a bool.
 * RemoteExec sends a notification without waiting and reports only whether sending threw.
 * GetRemoteCallResult holds the reply checks that RemoteCallAsync uses.
 */
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.TelnoNex.DataTypes.Messages;
using System;
using System.Threading.Tasks;

namespace Dratavo.TelnoNex.DataTypes
{
    public static class RemoteCallExtensions
    {
        #region Methods

        public static async Task<TResult> RemoteCallAsync<TResult>(this ICommConnection connection, string callId, params object[] parameters)
        {
            var callMsg = new RemoteCallMsg(callId, parameters) { EnsureExecution = true };
            var response = await connection.SendRequestAsync(callMsg);
            // A null response skips the result lookup, and the null is cast straight to TResult.
            return (TResult)response?.GetRemoteCallResult(typeof(TResult));
        }

        public static async Task<bool> RemoteExecAsync(this ICommConnection connection, string callId, params object[] parameters)
        {
            var callMsg = new RemoteCallMsg(callId, parameters);
            var response = await connection.SendRequestAsync(callMsg) as RemoteCallMsg;
            // A reply of another message type, a missing reply or a nonzero ErrorCode all yield
            // false rather than an exception.
            return response != null && response.ErrorCode == 0;
        }

        public static bool RemoteExec(this ICommConnection connection, string callId, params object[] parameters)
        {
            var callMsg = new RemoteCallMsg(callId, parameters) { IsNotify = true };

            try
            {
                connection.Send(callMsg);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error($"{connection}: Error sending message {callMsg}");
                Log.Error(ex.ToString());
            }

            return false;
        }

        internal static object GetRemoteCallResult(this Message message, Type? resultType = null)
        {
            if (message is not RemoteCallMsg response)
            {
                throw new InvalidOperationException($"Unexpected response message: {message}");
            }

            if (response.ErrorCode != 0)
            {
                // On failure, the reply's first parameter carries the error text in place of a
                // result.
                string errorMessage = response.GetParameter<string>(0);
                throw new InvalidOperationException($"Error {response.ErrorCode} calling remote method {response.CallId}: {errorMessage}");
            }

            // When no type or void is requested the result is null; otherwise parameter 0 is
            // converted to the requested type.
            return resultType != null && resultType != typeof(void) ? response.GetParameter(0, resultType) : default;
        }

        #endregion
    }
}
