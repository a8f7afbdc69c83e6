/*
 * Holds a single listener and delivers producer events to it on thread-pool tasks, so a slow or
 * throwing listener does not block the caller of OnEvent or OnDisconnected. Each call reads the
 * listener field once, so replacing it through SetListener does not affect a task already queued.
 */
using Microsoft.Extensions.Logging;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using System;
using System.Threading.Tasks;

namespace Dratavo.XTSocket.Ipc.Controller;

internal class ResponseManager : IResponse
{
    private XTSockListener listener;
    private readonly ILogger<ResponseManager> logger;

    public ResponseManager(ILogger<ResponseManager> logger = null)
    {
        this.logger = logger ?? Microsoft.Extensions.Logging.Abstractions.NullLogger<ResponseManager>.Instance;
    }

    public void OnEvent(string programId, XTSResponse response)
    {
        logger.LogDebug(message: "OnEvent {programId}", programId);

        // With no listener set, the event is logged and dropped before the response is even
        // checked for null.
        var xtSockListener = listener;
        if (xtSockListener == null)
        {
            this.logger.LogDebug($"Listener is not set, could notify event: {{Value}}", response?.value);
            return;
        }

        if (response == null)
        {
            return;
        }

        Task.Run(() => TryTriggeringEvent(response: response, programId: programId, xtSockListener: xtSockListener));
    }

    public void SetListener(XTSockListener xtSockListener)
    {
        listener = xtSockListener;
    }

    public void OnDisconnected(string programId)
    {
        var xtSockListener = listener;
        Task.Run(() =>
        {
            try
            {
                logger.LogDebug(message: $"OnDisconnected {{ProgramId}}", programId);
                // The task is queued even with no listener, in which case nothing is notified.
                xtSockListener?.OnDisconnected(programId);
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, message: "Failed to notify disconnected");
            }
        });
    }

    private void TryTriggeringEvent(XTSResponse response, string programId, XTSockListener xtSockListener)
    {
        try
        {
            if (response.value == null)
            {
                return;
            }

            // Only the exact key "Message" goes to OnMessage; every other key goes to OnEvent, and
            // listener exceptions are logged and swallowed.
            if (response.key == "Message")
            {
                logger.LogDebug(message: $"Message: {{Value}}", response.value);
                xtSockListener.OnMessage(programId, response);
                return;
            }

            this.logger.LogDebug($"Event: {{Value}}", response.value);
            xtSockListener.OnEvent(programId, response);
        }
        catch (Exception ex)
        {
            this.logger.LogWarning(ex, message: "Failed to send event");
        }
    }
}
