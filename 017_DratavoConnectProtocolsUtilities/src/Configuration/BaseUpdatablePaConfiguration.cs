using System.Reflection;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Utilities.PACommon.Configuration
{
    /// <summary>
    /// Base for adapter settings that turns the comma-separated management and print server lists
    /// into endpoint collections and writes any later change back to the settings file. A derived
    /// class supplies the four list properties and the file format.
    /// </summary>
    public abstract class BaseUpdatablePaConfiguration
    {
        /// <summary>
        /// A list of comma-separated management servers addresses.
        /// Each address tells where to connect all spawned PA instances.
        /// This option makes sense only for multi-thread PA.
        /// Note: this Init/Update mechanism only works for AppSetting.Update, not for EnvSetting.Update!
        /// </summary>
        [Microsoft.Extensions.Configuration.ConfigurationKeyName("pa_connectTo_ms_ip")]
        public abstract string MsAddrs{ get; set; }

        /// <summary>
        /// A list of comma-separated management servers ports.
        /// Each element tells where to connect all spawned PA instances.
        /// This option makes sense only for multi-thread PA.
        /// Note: this Init/Update mechanism only works for AppSetting.Update, not for EnvSetting.Update!
        /// </summary>
        [Microsoft.Extensions.Configuration.ConfigurationKeyName("pa_connectTo_ms_port")]
        public abstract string MsPorts{ get; set; }

        /// <summary>
        /// Null until InitManagementServersList runs.
        /// </summary>
        public IServerInfoCollection ServersCollection{ get; private set; } 


        /// <summary>
        /// A list of comma-separated print servers addresses (if any).
        /// Each address tells where to be ready to connect according to print request data.
        /// Note: this Init/Update mechanism only works for  AppSetting.Update, not for EnvSetting.Update!
        /// </summary>
        [Microsoft.Extensions.Configuration.ConfigurationKeyName("pa_connectTo_ps_ip")]
        public abstract string PsAddrs{ get;set;}

        /// <summary>
        /// A list of comma-separated print servers ports.
        /// Each element tells where to be ready to connect according to print request data
        /// Note: this Init/Update mechanism only works for AppSetting.Update, not for EnvSetting.Update!
        /// </summary>
        [Microsoft.Extensions.Configuration.ConfigurationKeyName("pa_connectTo_ps_port")]
        public abstract string PsPorts{ get;set;}

        /// <summary>
        /// Null until InitPrintServersList runs.
        /// </summary>
        public IServerInfoCollection PrintServersCollection { get; private set; } 


        /// <summary>
        /// Call after MsAddrs and MsPorts are bound. Each call builds a fresh collection, and later
        /// edits to MsAddrs or MsPorts are not picked up.
        /// </summary>
        public void InitManagementServersList()
        {
            this.ServersCollection = InitServersList("ManagementServer", this.MsAddrs, this.MsPorts);
            // Keeps the settings file in step with the collection, so the lists are restored on
            // the next start.
            this.ServersCollection.ServersListUpdated += (added, removed) =>
            {
                ServersListUpdatedHandler("ManagementServer",
                    "pa_connectTo_ms_ip",
                    "pa_connectTo_ms_port",
                    this.ServersCollection,
                    added,
                    removed);
            };
        }

        /// <summary>
        /// Same as InitManagementServersList, for PsAddrs and PsPorts and the print server keys.
        /// </summary>
        public void InitPrintServersList()
        {
            this.PrintServersCollection = InitServersList("PrintServer", this.PsAddrs, this.PsPorts);
            this.PrintServersCollection.ServersListUpdated += (added, removed) =>
            {
                ServersListUpdatedHandler("PrintServer",
                    "pa_connectTo_ps_ip",
                    "pa_connectTo_ps_port",
                    this.PrintServersCollection,
                    added,
                    removed);
            };
        }

        /// <summary>
        /// Pairs hosts and ports by position. Extra entries on the longer list are dropped, and a
        /// bad port skips only that pair. For example, "a, b,c" with "80,x" gives the single
        /// endpoint a:80, and b and c are dropped. A null or empty list gives an empty collection.
        /// </summary>
        private ServerInfoCollection InitServersList(string friendlyName, string addressString, string portString)
        {
            var collection = new ServerInfoCollection(friendlyName);

            // TrimEntries runs before RemoveEmptyEntries, so "a, ,b" yields two hosts and the
            // positions stay aligned with the ports list.
            var addrs = (addressString ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var ports = (portString ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // A mismatch is only logged. Loading still continues with the shorter count.
            if (addrs.Length != ports.Length)
            {
                Log.Error($"{friendlyName} hosts and ports count mismatch. hosts = {addressString ?? ""}, ports = {portString ?? ""}");
            }

            for (int i = 0; i < addrs.Length && i < ports.Length; ++i)
            {
                try
                {
                    // int.Parse throws on non-numeric text. The catch below also covers whatever
                    // AddEndpoint or ServerInfo may throw.
                    collection.AddEndpoint(new ServerInfo(addrs[i], int.Parse(ports[i]), false));
                }
                catch (Exception exc)
                {
                    Log.Error($"Can not add an endpoint to {friendlyName} collection: host = {addrs[i]}, port = {ports[i]}", exc);
                }
            }

            return collection;
        }

        protected Common.Json.JsonConfig JsonConfigUtility { get; } = new Common.Json.JsonConfig(GlobalLogManager.CreateLogWrapper<Common.Json.JsonConfig>());
        /// <summary>
        /// that field will be used when changing config files. No more than one thread can change the file at a time.
        /// </summary>
        private object fileAccessLocker = new object();
        /// <summary>
        /// Rewrites both keys from the full current collection, not from the added and removed
        /// items. This keeps the host and port lists the same length and in the same order.
        /// </summary>
        private void ServersListUpdatedHandler(string name,
            string addressConfigName, 
            string portConfigName,
            IServerInfoCollection collection,
            IEnumerable<ServerInfo> added,
            IEnumerable<ServerInfo> removed)
        {
            Log.Info($"Updating {name} collection inside config file");

            var endpoints = collection.Endpoints.ToArray();
            // An empty collection is never written, so the file keeps its last non-empty lists.
            if (endpoints.Length == 0)
            {
                Log.Error($"{name} collection is empty, can not process it");
                return;
            }

            try
            {
                var update = new Dictionary<string, string>();
                var addrsStr = string.Join(",", endpoints.Select(x => x.Host));
                var portsStr = string.Join(",", endpoints.Select(x => x.Port.ToString()));
                update.Add(addressConfigName, addrsStr);
                update.Add(portConfigName, portsStr);

                // Both collections share this lock, so a management update and a print update
                // never write the file at the same time.
                lock (fileAccessLocker)
                {
                    // Only the XML path goes through AppSettingsUtilities. Everything else writes
                    // the JSON file under its "AppSettings" section.
                    if (UsingXmlAppSettingsConfig)
                    {
                        AppSettingsUtilities.TryUpdateCustomAppConfigData(update);
                    }
                    else
                    {
                        JsonConfigUtility.UpdateJsonConfigFileInProgramData(update, "AppSettings");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error($"Failed to update {name} collection", e);
            }
            
        }

        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Picks the file format that ServersListUpdatedHandler writes to.
        /// </summary>
        public abstract bool UsingXmlAppSettingsConfig { get; }

    }
}
