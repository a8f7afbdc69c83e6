using Dratavo.XSight.Service.Contracts.Activity;
using Dratavo.XSight.Framework.Client.Models;
using System.Collections.Generic;
using Dratavo.XSight.Service.Contracts.Attachment;
using System;

namespace Dratavo.RemoteControl.Server.Interfaces
{
    /// <summary>
    /// Represents a session.
    /// </summary>
    public interface ISession
    {
        /// <summary>
        /// Device ID of device agent/remote control application.
        /// </summary>
        string DeviceId { get; }

        /// <summary>
        /// Gets the valraNix device id.
        /// </summary>
        string ValraNixDeviceId { get; }

        /// <summary>
        /// Gets the <see cref="ClientContext"/> by connection id.
        /// </summary>
        ClientContext GetClientContext(int channelId);

        /// <summary>
        /// API to terminate a session.
        /// </summary>
        void Terminate();

        /// <summary>
        /// Removes the channel from a session.
        /// </summary>
        void RemoveChannel(int channelId);
    }

    /// <summary>
    /// Interface for session manager.
    /// </summary>
    public interface ISessionManager
    {
        /// <summary>
        /// API to access the storage directory.
        /// </summary>
        IDisposable AccessStorageDirectory();

        /// <summary>
        /// Gets the instance of <see cref="ISession"/>.
        /// </summary>
        ISession GetSession(string deviceId);

        /// <summary>
        /// Terminates session using SessionID.
        /// </summary>
        bool TerminateSession(string sessionId);

        /// <summary>
        /// Method to remove a channel.
        /// </summary>
        void RemoveChannel(Core.IChannel channel);

        /// <summary>
        /// Adds the session listener
        /// </summary>
        void AddSessionListener(ISessionListener listener);
        /// <summary>
        /// API to get the configured settings.
        /// </summary>
        RemoteControlSettings ConfigSettings { get; }

        /// <summary>
        /// Sets the configured settings to the service.
        /// </summary>        
        void SetConfigSettings(RemoteControlSettings configSettings);

        /// <summary>
        /// API to update the configured settings.
        /// </summary>
        Action UpdateConfigSettings { get; }

        /// <summary>
        /// API to update the configured settings.
        /// </summary>
        void SetUpdateConfigSettings(Action updateConfigSettings);

        /// <summary>
        /// API to get the session listeners.
        /// </summary>
        IEnumerable<ISessionListener> GetSessionListeners();
    }

    /// <summary>
    /// Interface for session listener.
    /// </summary>
    public interface ISessionListener
    {
        /// <summary>
        /// EventHandler of channel connection.
        /// </summary>
        System.Threading.Tasks.Task SessionConnected(ISession session, int channelId);

        /// <summary>
        /// EventHandler of channel terminate.
        /// </summary>
        System.Threading.Tasks.Task SessionTerminated(ISession session, int channelId);

        /// <summary>
        /// EventHandler of creating an attachment activity.
        /// </summary>
        System.Threading.Tasks.Task<AttachmentActivityModel> CreateAttachmentActivity(ISession session, int channelId,
            string attachmentName, byte[] attachmentData, DeviceCaptureActivityModel deviceCaptureActivity);
        /// <summary>
        /// EventHandler to update the file in an attachment activity (if the attachment is a video/log bundle/other large file uploaded in chunks)
        /// </summary>
        System.Threading.Tasks.Task<ResultModel> CreateAndAttachDeviceLogActivity(ISession session, int channelId,
            IList<AttachmentUploadModel> agentFiles, DeviceCaptureActivityModel deviceCaptureActivity);
        /// <summary>
        /// EventHandler to create a new capture activity.
        /// </summary>
        /// <param name="session">The remote control session.</param>
        /// <param name="channelId">The remote control channel id.</param>
        /// <param name="deviceCaptureActivityTypes">The Device capture activity type.</param>
        /// <param name="captureDescription">The device capture description.</param>
        System.Threading.Tasks.Task<DeviceCaptureActivityModel> CreateDeviceCaptureActivity(ISession session, int channelId,
            DeviceCaptureActivityTypes deviceCaptureActivityTypes, string captureDescription);
        /// <summary>
        /// EventHandler of adding an attachment.
        /// </summary>
        System.Threading.Tasks.Task<bool> HasAddAttachmentPermission(ISession session, int channelId, string ticketId);
        /// <summary>
        /// EventHandler to create a start Video Recording Event.
        /// </summary>
        void StartVideoRecording(ISession session, int channelId);
        /// <summary>
        /// Callback to Generate link to attachment from attachment id. This will open the link and pass it a blob url to download the link.
        /// </summary>
        /// <param name="session">The remote control session.</param>
        /// <param name="channelId">The remote control channel id.</param>
        /// <param name="attachmentActivityId">The attachment Activity ID.</param>
        /// <param name="fileid">The guid of the file attachment.</param>
        /// <param name="filename">The name of file attachment.</param>
        /// <returns>Returns the download URI.</returns>
        System.Threading.Tasks.Task<string> CreateDownload(ISession session, int channelId, int attachmentActivityId, string fileid, string filename);
    }
}
