// Stand-in for the XSight service contracts the remote-control server uses (RC session store, storage directory,
// comm server, comm tracer, activity and attachment models), not in this tree.
using System;
using System.Collections.Generic;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using log4net;

namespace Dratavo.XSight.Service.RemoteControl.Database.Interface
{
    /// <summary>One running remote-control session of a device on an application server.</summary>
    public class RcSessionData
    {
        public int Id { get; set; }
        public string DeviceId { get; set; }
        public int McConnectionId { get; set; }
        public Guid HostId { get; set; }
        public DateTime StartTime { get; set; }
    }

    public interface IRcSessionDataProvider
    {
        void Insert(RcSessionData data);

        ICollection<RcSessionData> GetByDeviceIdMcConnectionId(string deviceId, int mcConnectionId);

        void Delete(int id);
    }
}

namespace Dratavo.XSight.Framework.Configuration.DirectoryAccessor
{
    public interface IDirectoryAccessorService
    {
        /// <summary>Access to the storage folder until the result is disposed.</summary>
        IDisposable AccessStorageFolder(bool writeAccess);
    }
}

namespace Dratavo.XSight.Framework.CommConnections.Common
{
    /// <summary>The comm server of the application server.</summary>
    public interface ICommServer
    {
        Dratavo.TelnoNex.DeploymentServer.Server Server { get; }
    }
}

namespace Dratavo.XSight.Framework.CommConnections.Common.Tracer
{
    /// <summary>
    /// Traces WebSocket messages when enabled.
    /// </summary>
    public class CommTracerSettingsManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CommTracerSettingsManager));

        public bool Enabled { get; set; }

        public void LogWsToTracer(PocketMessage message, CommDebugMsg.DebugFlags direction, IConnection connection)
        {
            if (Enabled && Log.IsDebugEnabled)
            {
                Log.DebugFormat("{0} {1}: {2}", connection, direction, message);
            }
        }
    }
}

namespace Dratavo.XSight.Framework.Client.Models
{
    public class ResultModel
    {
    }
}

namespace Dratavo.XSight.Service.Contracts.Activity
{
    public class AttachmentActivityModel
    {
    }

    public class DeviceCaptureActivityModel
    {
    }

    public enum DeviceCaptureActivityTypes
    {
    }
}

namespace Dratavo.XSight.Service.Contracts.Attachment
{
    public class AttachmentUploadModel
    {
    }
}
