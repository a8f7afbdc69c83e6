using Dratavo.XTSocket.Ipc.Models;

namespace Dratavo.XTSocket.Ipc.Interfaces
{
    /// <summary>
    /// Interface to handle responses and errors
    /// </summary>
    internal interface IResponse
    {
        /// <summary>
        ///     Handle an incoming sevent from the XT Socket Data Provider
        /// </summary>
        /// <param name="programId">The program id of the XT Socket Provider</param>
        /// <param name="response">Incoming response as JSON</param>
        void OnEvent(string programId, XTSResponse response);

        /// <summary>
        ///     Set the callback to receive events from the XT Socket Data Provider
        /// </summary>
        /// <param name="xtSockListener"></param>
        void SetListener(XTSockListener xtSockListener);

        /// <summary>
        ///     Called when an XT Socket Data Provider is stopped
        /// </summary>
        /// <param name="programId">The package id of the XT Socket Data Provider</param>
        void OnDisconnected(string programId);
    }
}
