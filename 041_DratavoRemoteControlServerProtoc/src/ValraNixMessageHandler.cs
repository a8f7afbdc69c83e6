using System;
using System.IO;
using Dratavo.Comm.Protocol;
using Dratavo.RemoteControl.Server.Protocol.Messages.ValraNix;

namespace Dratavo.RemoteControl.Server.Protocol
{
    /// <summary>
    ///  ValraNixMessage decoder class.
    /// </summary>
    public class ValraNixMessageHandler
    {
        /// <summary>Decodes message from binary stream.</summary>
        /// <param name="stream">Stream with serialized message.</param>
        /// <param name="fromConsole">Is incoming message from console?</param>
        /// <param name="message">Deserialized message; null while the stream does not hold the whole message.</param>
        /// <returns>False if the stream does not start with the ValraNix tag, true otherwise.</returns>
        public bool Decode(Stream stream, bool fromConsole, out ValraNixMessage message)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            message = null;
            long start = stream.Position;
            if (PocketMessage.GetMessageInfo(stream, out int bytesToRead, out int messageType) != ValraNixMessage.ValraNixMessageSignature)
            {
                return false;
            }

            if ((int)(stream.Length - stream.Position) < bytesToRead)
            {
                return true;
            }

            switch ((SACmd)messageType)
            {
                case SACmd.SacVideoRecordingStart: message = new VideoRecordingStart(); break;
                case SACmd.SacVideoRecordingStop: message = new VideoRecordingStop(); break;
                case SACmd.SacVideoRecordingPause: message = new VideoRecordingPause(); break;
                case SACmd.SacVideoRecordingSetup: message = new VideoRecordingSetup(); break;
                case SACmd.SacVideoFileName: message = new VideoFileName(); break;
                case SACmd.SacServerStatus: message = new ServerStatus(); break;
                case SACmd.SacVideoRecording: message = new VideoRecording(); break;
                case SACmd.SacVideoRotation: message = new VideoRecordingRotation(); break;
                case SACmd.SacDeviceCaptureActivityCreated: message = new DeviceCaptureActivityCreated(); break;
                case SACmd.SacDeviceLogRequestCanceled: message = new SacDeviceLogRequestCanceled(); break;
                case SACmd.SacVideoRecordingCancel: message = new VideoRecordingCancel(); break;
                case SACmd.SacDeviceLogsDownloadReady: message = new DeviceLogsDownloadReady(); break;
                case SACmd.SacVideoRecordingDownloadReady: message = new VideoRecordingDownloadReady(); break;
                case SACmd.SacDeviceLogRequestCompleted: message = new DeviceLogRequestCompleted(); break;
                default: message = new ValraNixMessage((SACmd)messageType); break;
            }

            // The message reads its own header, so the stream goes back to where this one began.
            stream.Position = start;
            message.Deserialize(stream);
            return true;
        }
    }
}
