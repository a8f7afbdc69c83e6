/*
 * Telemetry hub that counts callback creation and disposal, failures and lost callbacks; it is
 * disposable.
 */
using System;
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking
{
    public interface IActionResultCallbackTeleHub : ITelemetryHub, IDisposable
    {
        void CallbackCreated();
        void CallbackDisposed();

        void CountFailures();

        void LostCallbackDetected();
    }
}
