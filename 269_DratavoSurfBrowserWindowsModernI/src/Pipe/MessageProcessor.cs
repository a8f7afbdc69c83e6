using System;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Logging;
using Dratavo.SurfBrowser.WindowsModern.Pipe;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Pipe
{
    /// <summary>
    /// Hands each message of the device agent (a configuration payload) to the payload service.
    /// The pipe client is started once, when the processor is created; StartProcessing and
    /// StopProcessing only switch the handling of received messages on and off.
    /// </summary>
    internal sealed class MessageProcessor : IMessageProcessor
    {
        private const string ClassName = nameof(MessageProcessor);
        private readonly INamedPipeClient _namedPipeClient;
        private readonly ISurfPayloadService _surfPayloadService;
        private readonly ITraceLogger _logger;
        private volatile bool _isProcessing;

        public MessageProcessor(INamedPipeClient namedPipeClient, ISurfPayloadService surfPayloadService, ITraceLogger logger)
        {
            _namedPipeClient = namedPipeClient ?? throw new ArgumentNullException(nameof(namedPipeClient));
            _surfPayloadService = surfPayloadService ?? throw new ArgumentNullException(nameof(surfPayloadService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _namedPipeClient.MessageReceived += OnMessageReceived;
            _namedPipeClient.Start();
        }

        public void StartProcessing()
        {
            _isProcessing = true;
        }

        public void StopProcessing()
        {
            _isProcessing = false;
        }

        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            if (!_isProcessing)
            {
                return;
            }

            try
            {
                _surfPayloadService.SetPayloadConfig(e.Message);
            }
            catch (Exception ex)
            {
                _logger.Error($"{ClassName} The payload could not be read: {ex.Message}");
            }
        }
    }
}
