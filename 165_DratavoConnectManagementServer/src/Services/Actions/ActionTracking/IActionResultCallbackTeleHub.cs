/*
 * Disposable telemetry hub that counts callback creation and disposal, failures, and detected lost
 * callbacks.
 */
using Dratavo.Connect.Telemetry;
using System;

namespace Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

public interface IActionResultCallbackTeleHub : ITelemetryHub, IDisposable
{
    void CallbackCreated();
    void CallbackDisposed();
    void CountFailures();
    void LostCallbackDetected();
}
