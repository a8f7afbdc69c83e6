/*
 * Defines the shared request/response flow for message handlers. ProcessMessage turns an incoming
 * JSON string into an Input and passes it to the subclass's ProcessConnectMessages. It then sends
 * any reply, as JSON, through the IHandler given to SetMsgHandler. Subclasses supply
 * initialisation, start, close and the Success and Error reply builders. SetMsgHandler must be
 * called before any message produces a reply, because replies are written to ConnectionHandler.
 */
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using log4net;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt
{
    /// <summary>
    /// Base message handler. Processes the messages coming from the server connection and
    /// sends the responses back through the connection handler.
    /// </summary>
    public abstract class MessageHandler: IHandler
    {
        protected MessageHandler()
        {
        }

        protected abstract void LoadStoredData();

        /// <summary>
        /// IHandler pointing to server connection.
        /// </summary>
        protected IHandler ConnectionHandler { get; set; }

        /// <summary>
        /// State object.
        /// </summary>
        public PAObject StateObject { get; set; } = PAObject.Instance;

        public abstract void Init();
        public abstract void Start();
        public abstract void Close();

        public async Task ProcessMessage(string json)
        {
            Input rmsg = null;
            Input msg = null;
            // Any exception from deserialising or from the subclass is caught and turned into an
            // Error reply. A failing message therefore still answers the sender instead of
            // faulting the caller.
            var capturedException = default(ExceptionDispatchInfo);
            try
            {
                msg = Input.Deserialize(json);

                Log.Debug($"Processing message {msg}");
                rmsg = await ProcessConnectMessages(msg).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error("Command failed with exception", ex);
                capturedException = ExceptionDispatchInfo.Capture(ex);
            }

            if (capturedException != null)
            {
                rmsg = Error(capturedException.SourceException.Message);
            }

            if (rmsg != null)
            {
                // msg is null when deserialisation failed, and the Error reply is then sent
                // without the request's identifiers.
                if (msg != null)
                {
                    rmsg.DeviceId = msg.DeviceId;
                    rmsg.TransactionId = msg.TransactionId;
                    rmsg.ApiId = msg.ApiId;
                    rmsg.DeviceType = msg.DeviceType;
                    // ApiInstanceId is copied only when the request carries a non-empty one;
                    // otherwise whatever value the subclass set is kept.
                    if (!string.IsNullOrEmpty(msg.ApiInstanceId))
                    {
                        rmsg.ApiInstanceId = msg.ApiInstanceId;
                    }
                }
                await ConnectionHandler.ProcessMessage(rmsg.Serialize()).ConfigureAwait(false);
            }
            else
            {
                // A null reply from the subclass means nothing is sent back for this message.
                Log.Debug("No immediate response for the message " + json);
            }
        }

        public void SetMsgHandler(IHandler handler)
        {
            this.ConnectionHandler = handler;
        }

        #region Helper methods

        protected abstract Task<Input> ProcessConnectMessages(Input msg);

        protected abstract Input Success(string msg);

        protected abstract Input Error(string msg);

        #endregion

		static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
