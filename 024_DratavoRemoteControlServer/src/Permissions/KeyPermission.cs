/*
 * Two independent static helpers for the remote-control server. PermissionsClientFactory builds an
 * IMcPrivateService client, either from an IRestApiConfig the caller passes or from the
 * "mobiControlRestApi" entry of the application's "restApis" configuration section. PermissionsMap
 * holds a fixed table that links each PkkCmd protocol command to the RCPermissions value it
 * requires. Its IsMessageAllowed method answers whether a caller's permission set admits a
 * command, and it refuses any command the table does not list. The two classes share no state, and
 * neither needs its calls made in any order.
 */
using System.Collections.Generic;

using Dratavo.RemoteControl.Server.Protocol;
using Dratavo.RemoteControl.Server.Protocol.Messages;
using Dratavo.XSight.Framework.MobiControl.Client;
using Dratavo.XSight.Framework.MobiControl.Client.Models;

namespace Dratavo.RemoteControl.Server.Permissions
{
    using System.Configuration;
    using System.Security.Cryptography.X509Certificates;
    using Dratavo.XSight.Framework.Client;
    using Dratavo.XSight.Framework.Security.Models;

    /// <summary>
    /// Stateless: each call builds a new client, so the caller owns the instance returned and
    /// nothing is cached between calls.
    /// </summary>
    public static class PermissionsClientFactory
    {
        /// <summary>
        /// Takes its settings from the application configuration file rather than from the caller,
        /// and reads them anew through GetConfig on every call.
        /// </summary>
        public static IMcPrivateService CreatePrivateSevice()
        {
            return CreatePrivateService(GetConfig);
        }

        public static IMcPrivateService CreatePrivateService(IRestApiConfig mcConfig)
        {
            // The second argument is a delegate that returns true on every call; what
            // McPrivateServiceClient does with it is decided inside that client.
            return new McPrivateServiceClient(mcConfig, () => true);
        }

        /// <summary>
        /// This is a computed property rather than a stored field, so each read repeats the
        /// configuration section lookup.
        /// </summary>
        private static IRestApiConfig GetConfig
        {
            get
            {
                // GetSection returns null when the file has no "restApis" section; the cast then
                // yields null and the next line throws a NullReferenceException. A section of any
                // other type makes the cast throw InvalidCastException.
                var configs = (RestApiConfigCollection)ConfigurationManager.GetSection("restApis");
                // The entry name is fixed here; what GetConfig returns for a name the collection
                // lacks is decided by RestApiConfigCollection.
                return configs.GetConfig("mobiControlRestApi");
            }
        }
    }

    /// <summary>
    /// The table is built once, during type initialization, with indexer initializers. A command
    /// listed twice, as RCResetCache is, therefore does not throw: the later assignment replaces
    /// the earlier one, here with the same View value. Some commands require a combination of
    /// flags; for example, FileGetDir needs FileSupport | Processes | Packages and FileGetEx needs
    /// FileSupport | JavaDownload.
    /// </summary>
    internal static class PermissionsMap
    {
        #region Static Fields

        /// <summary>
        /// Defines a mapping of message type to RCPermissions object
        /// </summary>
        private static readonly Dictionary<PkkCmd, RCPermissions> PermissionsMapping = new Dictionary<PkkCmd, RCPermissions>() 
        {
            // RC View Screen permissions
            [PkkCmd.RemControl]                = RCPermissions.View,
            [PkkCmd.RCInfo]                    = RCPermissions.View,
            [PkkCmd.RCInfoEx]                  = RCPermissions.View,
            [PkkCmd.Ack]                       = RCPermissions.View,
            [PkkCmd.RequestScreenSnapshot]     = RCPermissions.View,
            [PkkCmd.SoftkbdPop]                = RCPermissions.View,
            [PkkCmd.SoftkbdStatus]             = RCPermissions.View,
            [PkkCmd.SoftkbdInfo]               = RCPermissions.View,
            [PkkCmd.RCResetCache]              = RCPermissions.View,
            [PkkCmd.RequestUnreportedApps]     = RCPermissions.View,
            [PkkCmd.RCSetRotation]             = RCPermissions.View,

            // RC File Support permissions
            [PkkCmd.FileGetRoot]               = RCPermissions.FileSupport,
            [PkkCmd.FileGetDir]                = RCPermissions.FileSupport | RCPermissions.Processes | RCPermissions.Packages,
            [PkkCmd.FileGetDirEx]              = RCPermissions.FileSupport,
            [PkkCmd.FileCreateDir]             = RCPermissions.FileSupport,
            [PkkCmd.FilePutAttrib]             = RCPermissions.FileSupport,
            [PkkCmd.FileGetAttrib]             = RCPermissions.FileSupport,
            [PkkCmd.FileDelete]                = RCPermissions.FileSupport,
            [PkkCmd.FileRename]                = RCPermissions.FileSupport,
            [PkkCmd.FilePut]                   = RCPermissions.FileSupport,
            [PkkCmd._FileGet]                  = RCPermissions.FileSupport,
            [PkkCmd.FileFind]                  = RCPermissions.FileSupport,
            [PkkCmd.FilePutRARHeader]          = RCPermissions.FileSupport,
            [PkkCmd.FilePutRAREntry]           = RCPermissions.FileSupport,
            [PkkCmd.DbSet2]                    = RCPermissions.FileSupport,
            [PkkCmd.DbGetNextRow]              = RCPermissions.FileSupport,
            [PkkCmd.FileGetPart]               = RCPermissions.FileSupport,
            [PkkCmd.FilePutPart]               = RCPermissions.FileSupport,
            [PkkCmd.FilePutEx]                 = RCPermissions.FileSupport,
            [PkkCmd.FileGetEx]                 = RCPermissions.FileSupport | RCPermissions.JavaDownload,
            [PkkCmd.FileZip]                   = RCPermissions.FileSupport,
            [PkkCmd.FileUnzip]                 = RCPermissions.FileSupport,
            [PkkCmd.FileGetDirLong]            = RCPermissions.FileSupport | RCPermissions.Processes | RCPermissions.Packages,
            [PkkCmd.FileCreateDirLong]         = RCPermissions.FileSupport,
            [PkkCmd.FileDeleteLong]            = RCPermissions.FileSupport,
            [PkkCmd.FilePutLong]               = RCPermissions.FileSupport | RCPermissions.Packages,
            [PkkCmd.FileGetLong]               = RCPermissions.FileSupport | RCPermissions.Packages,
            [PkkCmd.FileFindLong]              = RCPermissions.FileSupport | RCPermissions.Packages,
            [PkkCmd.FileGetAttribLong]         = RCPermissions.FileSupport | RCPermissions.Packages,
            [PkkCmd.RCResetCache]              = RCPermissions.View,

            // RC Windows and Processes permissions
            [PkkCmd.SysGetWindowText]          = RCPermissions.Windows,
            [PkkCmd.ProcCreateNow1]            = RCPermissions.Processes,
            [PkkCmd.ProcCreateNow2]            = RCPermissions.Processes,
            [PkkCmd.SysSetWindowText]          = RCPermissions.Windows,
            [PkkCmd.SysGetWindowTextEx]        = RCPermissions.Windows,
            [PkkCmd.SysSetWindowTextEx]        = RCPermissions.Windows,
            [PkkCmd.SysEnumChildWindows]       = RCPermissions.Windows,
            [PkkCmd.CaptureInput]              = RCPermissions.Windows,
            [PkkCmd.ProcTerminate]             = RCPermissions.Processes,
            [PkkCmd.ProcSendMessage]           = RCPermissions.Processes,
            [PkkCmd.ProcGetProcList1]          = RCPermissions.Processes,
            [PkkCmd.ProcGetProcInfo1]          = RCPermissions.Processes,
            [PkkCmd.ProcGetModules]            = RCPermissions.Processes,
            [PkkCmd.ProcCreateEx1]             = RCPermissions.FileSupport | RCPermissions.Processes | RCPermissions.Packages,
            [PkkCmd.GetScreen]                 = RCPermissions.Windows,

            // RC Properties and Remote Wipe permissions
            [PkkCmd.PropGet1]                  = RCPermissions.Properties,
            [PkkCmd.PropGet2]                  = RCPermissions.Properties,
            [PkkCmd.PropGetList]               = RCPermissions.Properties,
            [PkkCmd.PropGetVar]                = RCPermissions.Properties,
            [PkkCmd.PropStrings]               = RCPermissions.Properties,
            [PkkCmd.FormatEx]                  = RCPermissions.RemoteWipe,
            [PkkCmd.FtDispFormat]              = RCPermissions.RemoteWipe,

            // RC Registry permissions
            [PkkCmd.RegClosePort]              = RCPermissions.Registry,
            [PkkCmd.RegCreateKey]              = RCPermissions.Registry,
            [PkkCmd.RegCreateKeyEx]            = RCPermissions.Registry,
            [PkkCmd.RegEnumKeyEx]              = RCPermissions.Registry,
            [PkkCmd.RegEnumKey]                = RCPermissions.Registry,
            [PkkCmd.RegSetValue]               = RCPermissions.Registry,
            [PkkCmd.RegDelValue]               = RCPermissions.Registry,
            [PkkCmd.RegGetValue]               = RCPermissions.Registry,
            [PkkCmd.RegSetValueExLong]         = RCPermissions.Registry,

            // RC Packages permissions
            [PkkCmd.PkgGetPkgList1]            = RCPermissions.Packages,
            [PkkCmd.PkgGetPkgList2]            = RCPermissions.Packages,
            [PkkCmd.PkgGetPkgList3]            = RCPermissions.Packages,
            [PkkCmd.PkgGetPkgList4]            = RCPermissions.Packages,
            [PkkCmd.PkgGetPkgListDetails]      = RCPermissions.Packages,
            [PkkCmd.PkgGetPkgInfo]             = RCPermissions.Packages,
            [PkkCmd.PkgGetPkgData3]            = RCPermissions.Packages,
            [PkkCmd.PkgStatus1]                = RCPermissions.Packages,
            [PkkCmd._PkgDel]                   = RCPermissions.Packages,
            [PkkCmd._PkgInstall1]              = RCPermissions.Packages,
            [PkkCmd.PkgStatus2]                = RCPermissions.Packages,
            [PkkCmd.PkgCtrl]                   = RCPermissions.Packages,
            [PkkCmd._PkgInstall2]              = RCPermissions.Packages,
            [PkkCmd.PkgUninstall]              = RCPermissions.Packages,

            // RC Remote Control permissions
            [PkkCmd.KeyPress]                  = RCPermissions.RemoteControl,

            [PkkCmd.JavaAuthKey]               = RCPermissions.View,
            [PkkCmd.JavaOpenSession]           = RCPermissions.View,
            [PkkCmd.JavaCloseSession]          = RCPermissions.View,
            [PkkCmd.CommChangeReport]          = RCPermissions.View | RCPermissions.Windows,
            [PkkCmd.GetConnectivityConfig]     = RCPermissions.View,
            [PkkCmd.WiFiSignalStrengthStatus]  = RCPermissions.View,
        };

        #endregion

        #region Public methods

        /// <summary>
        /// Checks if the messageType is enabled under the permissions set
        /// </summary>
        /// <param name="messageType">PKK message</param>
        /// <param name="permissions">The permission set</param>
        /// <returns>bool if permission is enabled</returns>
        public static bool IsMessageAllowed(PkkCmd messageType, RCPermissions permissions)
        {
            RCPermissions requiredPermissions;
            // Deny by default: any PkkCmd without an entry in the table is refused whatever
            // permissions the caller holds. A new protocol command therefore needs an entry here
            // before any client can send it.
            if (!PermissionsMapping.TryGetValue(messageType, out requiredPermissions))
            {
                // defaulting to false
                return false;
            }
            // The whole required value, possibly several flags combined, goes to HasPermission,
            // which decides how a multi-flag requirement is matched. Example: KeyPress maps to
            // RemoteControl, so the answer is
            // permissions.HasPermission(RCPermissions.RemoteControl); for CommChangeReport the
            // argument is View | Windows.
            return permissions.HasPermission(requiredPermissions);
        }

        #endregion
    }   
}
