using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;
using Dratavo.RemoteControl.Server.Protocol.Messages;
using Dratavo.RemoteControl.Server.Protocol.Messages.CommManager;
using Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl;
using System;
using System.IO;

namespace Dratavo.RemoteControl.Server.Protocol
{
    /// <summary>
    ///  PocketCommMessage decoder class.
    /// </summary>
    public class PocketCommMessageHandler
    {
        /// <summary>
        /// DecryptionCode is the key for messages sent to the device, and CryptoCode is the key for
        /// decoding messages from the device. Both stay 0 until an init exchange sets them.
        /// </summary>
        private byte DecryptionCode { set; get; } = 0;
        private byte CryptoCode { set; get; } = 0;
        private byte ImageCodecFlags { set; get; } = 0;

        /// <summary>Decodes message from binary stream.</summary>
        /// <param name="stream">Stream with serialized message.</param>
        /// <param name="fromConsole">Is incoming message from console?</param>
        /// <param name="message">Deserialized message.</param>
        /// <returns>False if the stream does not start with a packet tag or the message could not be decoded, true otherwise.</returns>
        public bool Decode(Stream stream, bool fromConsole, out PocketCommMsg message)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            int bytesToRead;
            int messageType;
            message = null;

            // 214 is the only packet tag accepted; any other value makes the call return false
            // without reading a message.
            if (PocketMessage.GetMessageInfo(stream, out bytesToRead, out messageType) != 214)
            {
                return false;
            }

            // we don't have enough data
            if ((int)(stream.Length - stream.Position) < bytesToRead)
            {
                return true;
            }

            switch ((MessageType)messageType)
            {
                case MessageType.PC_INIT:
                    // Init messages are read with key 0 because the keys they carry apply only to
                    // the messages that follow them.
                    if (fromConsole)
                    {
                        // this class should not create these messages,
                        // but it is only here because otherwise we would have to
                        // encode them outside, in the MessageHandler class's switch
                        InitRcMessageRequest irmr = new InitRcMessageRequest();
                        irmr.Deserialize(stream, 0);
                        DecryptionCode = irmr.RequestData.Code;
                        message = irmr;
                    }
                    else
                    {
                        InitRcMessageResponse irmr = new InitRcMessageResponse();
                        irmr.Deserialize(stream, 0);
                        CryptoCode = irmr.ResponseData.DecryptionCode;
                        message = irmr;
                    }
                    return true;

                case MessageType.PC_LOGIN:
                    if (fromConsole)
                    {
                        message = new LoginRequest();
                    }
                    else
                    {
                        message = new LoginMessage();
                    }
                    break;

                case MessageType.PC_FULLSCREEN:
                    message = new FullScreenMessage();
                    break;

                case MessageType.PC_DELTASCREEN:
                    // DeltaScreen takes the codec flags from the most recent FullScreen, so a
                    // delta that arrives before any FullScreen uses flags 0.
                    message = new DeltaScreenMessage() { CodecFlags = ImageCodecFlags};
                    break;

                case MessageType.PC_RESTART:
                    message = new RestartMessage();
                    break;

                case MessageType.PC_MOUSE_EVENT:
                    message = new MouseMessage();
                    break;

                case MessageType.PC_AGENT_RECORD:
                    // Messages from the console are never encrypted; messages from the device use
                    // the CryptoCode learned from the init response.
                    return AgentRecordingMessageHandler.Decode(stream, out message, fromConsole ? (byte)0 : CryptoCode);

                case MessageType.PC_ANNOTATION:
                    return AnnotationMessageHandler.Decode(stream, out message, fromConsole ? (byte)0 : CryptoCode);
                //Dos Messages
                case MessageType.PC_DOS_GET_FILE:
                    message = new DosGetFileResponseMessage();
                    break;
                case MessageType.PC_DOS_GET_FILE_DATA:
                    message = new DosGetFileDataResponseMessage();
                    break;
                case MessageType.PC_DOS_ZIP_FILE:
                    message = new DosCompressFileMessage();
                    break;
                case MessageType.PC_CANCEL_ASYNC:
                    message = new CancelAsyncMessage();
                    break;
                case MessageType.PC_DOS_RENAME:
                    message = new DosRenameFileMessage();
                    break;
                case MessageType.PC_DOS_MKDIR:
                    message = new DosMakeDirectoryMessage();
                    break;
                case MessageType.PC_DOS_DEL:
                    message = new DosDeleteFileMessage();
                    break;
                case MessageType.PC_DOS_RMDIR:
                    message = new DosDeleteFolderMessage();
                    break;
                case MessageType.PC_DOS_EMPTY_FOLDER:
                    message = new DosEmptyFolderMessage();
                    break;
                case MessageType.PC_DOS_SEND_FILE:
                    message = new DosSendFileRequestMessage();
                    break;
                case MessageType.PC_DOS_SEND_FILE_DATA:
                    message = new DosSendFileDataRequestMessage();
                    break;
                case MessageType.PC_AGENT_DUMP_LOG:
                    message = AgentLogMessageHandler(fromConsole);
                    break;
                default:
                    message = new RemoteControlMessage((MessageType)messageType);
                    break;
            }

            if (message != null)
            {
                // The same key rule as above applies: key 0 for console traffic and CryptoCode for
                // device traffic.
                message.Deserialize(stream, fromConsole ? (byte)0 : CryptoCode);
            }

            // a special handling of fullscreen message - it contains codec type
            if (messageType == (int)MessageType.PC_FULLSCREEN)
            {
                ImageCodecFlags = ((FullScreenMessage)message).CodecFlags;
            }

            return true;
        }

        private static PocketCommMsg AgentLogMessageHandler(bool fromConsole)
        {
            if (fromConsole)
            {
                return new AgentDumpLogRequest();
            }

            return new AgentDumpLogResponse();
        }

        /// <summary>
        /// Serialize message to stream.
        /// </summary>
        /// <param name="message">Message to be serialized into the stream</param>
        /// <param name="toConsole">Is destination console?</param>
        /// <returns>Memory stream.</returns>
        public MemoryStream Encode(PocketCommMsg message, bool toConsole)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            // save the encryption key for encoding the following messages
            InitRcMessageRequest irq = message as InitRcMessageRequest;

            if (irq != null)
            {
                DecryptionCode = irq.RequestData.Code;
            }
            else
            {
                InitRcMessageResponse irq2 = message as InitRcMessageResponse;
                if (irq2 != null)
                {
                    CryptoCode = irq2.ResponseData.DecryptionCode;
                }
            }
            //here DecryptionCode key is not used when sending to the console
            //here CryptoCode key is not used when receiving from the console
            //not like in the Decode, where only one of the two keys is used per message
            return message.Serialize(!toConsole, toConsole ? (byte)0 : DecryptionCode);
        }

        /// <summary>
        /// Executed when a message is sent to specified destination
        /// </summary>
        /// <param name="message">PocketComm message</param>
        public void OnMessageSent(Message message)
        {
            // The init request can also arrive embedded in a start message, so the key is captured
            // from it here as well as in Encode.
            if (message is StartRemoteControlMsg startMsg)
            {
                if (startMsg.OptionalInitRequest != null)
                {
                    DecryptionCode = startMsg.OptionalInitRequest.Code;
                }
            }
        }

        /// <summary>
        /// Executed when a message is received from specified destination
        /// </summary>
        /// <param name="message">PocketComm message</param>
        public void OnMessageReceived(Message message)
        {
            if (message is StartRemoteControlMsg startMsg)
            {
                if (startMsg.OptionalInitResponse != null)
                {
                    CryptoCode = startMsg.OptionalInitResponse.DecryptionCode;
                }
            }
        }
    }
}
