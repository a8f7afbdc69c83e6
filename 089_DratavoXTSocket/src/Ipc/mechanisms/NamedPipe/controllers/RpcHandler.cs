/*
 * Serves an Ipc implementation as a JSON RPC endpoint over a named-pipe server. Each incoming
 * message is deserialized into a RequestMsg and dispatched by its function name, under a lock, to
 * the matching adapter method. The result goes back through the same server as a ResponseMsg that
 * echoes the request's function and id. Disposal unhooks the server events and drops both
 * references.
 */
using System;
using Newtonsoft.Json;
using Dratavo.XTSocket.Ipc.controller;
using Dratavo.XTSocket.Ipc.interfaces;
using Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.adapters;
using Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.models;
using Dratavo.XTSocket.NamedPipes;
using Dratavo.XTSocket.utils;
using static Dratavo.XTSocket.utils.Log;
using NPServer = Dratavo.XTSocket.NamedPipes.PipeServer;

namespace Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.controllers;

[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public class RpcHandler : Disposable
{
    private IpcServerAdapter? iRequest;
    private PipeServer? server;
    /// <summary>
    /// Serializes dispatch, so only one adapter call runs at a time even if messages arrive on
    /// several threads.
    /// </summary>
    private readonly object lockObj = new();

    public RpcHandler(Ipc.interfaces.Ipc iRequest, NPServer pipeServer)
    {
        this.iRequest = new IpcServerAdapter(iRequest);
        this.server = pipeServer;
        // These handlers stay attached until DisposeManaged detaches them.
        server.MessageReceived += ServerOnMessageReceived;
        server.MessengerConnected += ServerOnMessengerConnected;
    }

    private void ServerOnMessengerConnected(object? sender, bool e)
    {
        I(nameof(RpcHandler), $"Client connected?: {e}");
    }

    private void ServerOnMessageReceived(object? b, MessageReceivedEventArgs e)
    {
        D(nameof(RpcHandler), "got msg: " + e.message);
        var request = JsonConvert.DeserializeObject<RequestMsg>(e.message);
        var response = CallMethod(request);
        SendResponse(request, response);
    }

    private void SendResponse(RequestMsg request, object response)
    {
        // The reply echoes the request id, so a client can match each response to its request.
        var msg = new ResponseMsg
        {
            function = request.function,
            id = request.id,
            output = response
        };
        // After disposal the server is null, and the reply is dropped without an error.
        server?.Send(JsonConvert.SerializeObject(msg));
    }

    private object CallMethod(RequestMsg request)
    {
        lock (lockObj)
        {
            // An unknown function name throws ArgumentOutOfRangeException, which leaves the
            // message handler with no response sent. After disposal iRequest is null, so every
            // known name yields a null output.
            return request.function switch
            {
                "GetSchema" => iRequest?.GetSchema(request),
                "Subscribe" => iRequest?.Subscribe(request),
                "GetInfo" => iRequest?.GetInfo(request),
                "Init" => iRequest?.Init(request),
                "RequestData" => iRequest?.RequestData(request),
                "IsValidationEnabled" => iRequest?.IsValidationEnabled(request),
                "GetSocketVersion" => iRequest?.GetSocketVersion(request),
                _ => throw new ArgumentOutOfRangeException(request.function)
            };
        }
    }


    protected override void DisposeManaged()
    {
        if (server != null)
        {
            server.MessageReceived -= ServerOnMessageReceived;
            server.MessengerConnected -= ServerOnMessengerConnected;
        }

        // The fields are cleared even when server was already null, so calling this again does
        // nothing further.
        server = null;
        iRequest = null;
    }
}
