using System;
using System.Collections.Concurrent;
using System.Net.Security;
using System.Threading.Tasks;
using CommCommon;
using Dratavo.Comm.Protocol;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;

namespace Dratavo.Connect.Protocols.Tests;

/// <summary>
/// The transaction engine's end of the adapter link as ProtocolAdapterServer opens it: a ConnectServer on 127.0.0.1
/// with mutual TLS, which records the adapter's info message and the messages the adapter sends (answers by
/// transaction, unsolicited messages such as NewDevices by message id).
/// </summary>
internal sealed class TransactionEngineStub : IDisposable
{
    private readonly ConnectServer server;
    private readonly TaskCompletionSource<ProtocolAdapterInfoMessage> paInfo = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly ConcurrentDictionary<uint, TaskCompletionSource<MessageFromPAtoMS>> expected = new();
    private readonly ConcurrentDictionary<string, TaskCompletionSource<MessageFromPAtoMS>> byMessageId = new();
    private ICommConnection adapter;

    public TransactionEngineStub(TestCertificates certs, int port)
    {
        var validator = new CertificateHandler($"TransactionEngine@{port}");
        validator.AddCACertificate(certs.Root);
        RemoteCertificateValidationCallback callback = validator.ValidateCertificateIgnoreRemoteAddress;

        MessageFactory.Register(typeof(ProtocolAdapterInfoMessage));
        MessageFactory.Register(typeof(MessageFromPAtoMS));
        MessageProcessorFactory.GlobalInstance.Register<ProtocolAdapterInfoMessage>(m =>
        {
            adapter = m.Connection;
            paInfo.TrySetResult(m);
            return true;
        }, true);
        MessageProcessorFactory.GlobalInstance.Register<MessageFromPAtoMS>(m =>
        {
            if (m.trids is { Count: > 0 } && expected.TryRemove(m.trids[0], out var waiter))
            {
                waiter.TrySetResult(m);
            }
            Received(m.mid ?? string.Empty).TrySetResult(m);
            return true;
        }, true);

        server = new ConnectServer(port, certs.Server, callback);
        server.Start();
    }

    public Task<ProtocolAdapterInfoMessage> AdapterInfo => paInfo.Task;

    /// <summary>
    /// The first message the adapter sends with this message id.
    /// </summary>
    public TaskCompletionSource<MessageFromPAtoMS> Received(string messageId) => byMessageId.GetOrAdd(messageId, _ => new(TaskCreationOptions.RunContinuationsAsynchronously));

    /// <summary>
    /// Sends the message to the adapter; the task completes with the adapter's answer to its transaction.
    /// </summary>
    public Task<MessageFromPAtoMS> Send(InputNG message)
    {
        var answer = expected.GetOrAdd(message.TransactionId, _ => new TaskCompletionSource<MessageFromPAtoMS>(TaskCreationOptions.RunContinuationsAsynchronously)).Task;
        message.UnixTransactionExpiryTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 120_000;
        adapter.Send(new MessageFromServer { cid = paInfo.Task.Result.Cid, aMessage = message.Serialize() });
        return answer;
    }

    public void Dispose() => server.Stop();
}
