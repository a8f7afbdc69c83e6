using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Snmp.Utilities;
using Dratavo.Connect.Protocols.Stacks.Snmp.Utilities.Definitions;
using Dratavo.Connect.Protocols.Stacks.Snmp.Utilities.SnmpEngine;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Stacks.Snmp.Trap
{
    /// <summary>
    /// Turns traps from registered agents into alerts to the transaction engine: every Trap definition of the
    /// agent's API whose template matches the trap sends one alert named after the definition.
    /// </summary>
    internal class SnmpTrapHandler : IMessageHandler<IncomingSnmpTrap>
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        private IConnection<InputNG> TEConnection { get; set; }

        private SnmpConnection SnmpConnection { get; set; }

        /// <summary>
        /// Volatile because Close can run on another thread while traps are being handled.
        /// </summary>
        private volatile bool isClosed;

        public void Init()
        {
        }

        public void Start()
        {
            // A closed handler accepts traps again after Start.
            isClosed = false;
        }

        public void Close()
        {
            isClosed = true;
            // Without an SNMP connection there is no listener to remove.
            SnmpConnection?.RemoveListener(this);
        }

        public void AddConnection(IConnection connection, ConnectionType type = ConnectionType.Snmp)
        {
            switch (type)
            {
                case ConnectionType.TransactionEngine:
                    // A connection of the wrong class throws InvalidCastException here; other
                    // connection types are ignored.
                    TEConnection = (IConnection<InputNG>)connection;
                    break;
                case ConnectionType.Snmp:
                    SnmpConnection = (SnmpConnection)connection;
                    break;
            }
        }

        public IConnection GetConnection(ConnectionType type = ConnectionType.Snmp)
        {
            // Every type other than TransactionEngine returns the SNMP connection.
            return type == ConnectionType.TransactionEngine ? TEConnection : SnmpConnection;
        }

        public void RemoveConnection(ConnectionType type = ConnectionType.Snmp)
        {
            if (type == ConnectionType.TransactionEngine)
            {
                TEConnection = null;
            }
            else
            {
                // Any type other than TransactionEngine clears the SNMP connection.
                SnmpConnection = null;
            }
        }

        /// <summary>
        /// Returns whether the trap gave at least one alert. Traps from agents that are not registered, or with
        /// another community than the agent's read community, are dropped.
        /// </summary>
        public Task<bool> HandleMessageAsync(IncomingSnmpTrap trap, IListenerManager sender)
        {
            // Nothing is sent in these cases, and the result is false.
            if (isClosed || TEConnection == null || trap?.Sender == null)
            {
                return Task.FromResult(false);
            }

            var senderAddress = trap.Sender.Address.MapToIPv4().ToString();
            bool alerted = false;
            foreach (var api in SnmpStateObject.Instance.GetAllApiDefinitions())
            {
                var (apiInstanceId, settings) = SnmpStateObject.Instance.FindSettingsByHostnameOrIp(null, senderAddress, api.Id);
                // The community is compared case-sensitively with the agent's ApiKey.
                if (settings == null || settings.ApiKey != trap.CommunityString)
                {
                    continue;
                }

                // One trap can match several APIs and several definitions; each match sends its
                // own alert with a new transaction id.
                foreach (var trapDef in api.MessageDefinitionsById.Values.Where(d => d.RequestProcessingFlag == RequestProcessingFlag.Trap && d.TrapTemplate != null))
                {
                    var resource = BuildAlertResource(trapDef.TrapTemplate, trap);
                    if (resource == null)
                    {
                        continue;
                    }

                    var alert = new InputNG(trapDef.Name, ConnectionInfo.Default, PAToMSMessageType.Alert)
                    {
                        TransactionId = TransactionHelper.GetTransactionId(),
                        ApiId = api.Id,
                        ApiInstanceId = apiInstanceId,
                        Resource = resource
                    };

                    Log.Debug($"Trap from {senderAddress} matches {trapDef.Name}");
                    TEConnection.Send(alert, this);
                    alerted = true;
                }
            }

            return Task.FromResult(alerted);
        }

        /// <summary>
        /// Null when the trap does not match: another enterprise OID than the template's, a binding index the trap
        /// does not have, or an alert id outside AlertIdsToFilter. The alert id is the v1 specific code when the
        /// template uses specific codes, else the value bound to AlertIdKey.
        /// </summary>
        internal static JsonObject BuildAlertResource(TrapTemplate template, IncomingSnmpTrap trap)
        {
            if (!string.IsNullOrWhiteSpace(template.Oid) && trap.EnterpriseOid?.ToString() != template.Oid.Trim().Trim('.'))
            {
                return null;
            }

            var variables = trap.Variables ?? [];
            var values = new Dictionary<string, object>();
            foreach (var (key, index) in template.VariableBindings ?? [])
            {
                // Indexes are zero-based into the trap variables; one out-of-range index drops the
                // whole trap.
                if (index < 0 || index >= variables.Count)
                {
                    return null;
                }

                values[key] = SnmpTypeMapping.CreateValueFromSnmpData(variables[index].Data);
            }

            object alertId = template.UsesSpecificCodes ? trap.SpecificCode : GetValue(values, template.AlertIdKey);
            // A null or empty filter lets every id through. With a filter set, a non-numeric id is
            // dropped. Example: with filter {5, 7}, "7" passes while "x" and "9" are dropped.
            if (template.AlertIdsToFilter?.Count > 0 && !(int.TryParse(alertId?.ToString(), out var id) && template.AlertIdsToFilter.Contains(id)))
            {
                return null;
            }

            var resource = new JsonObject();
            foreach (var (key, value) in values)
            {
                resource[key] = JsonSerializer.SerializeToNode(value);
            }

            // These keys are written after the bound values, so they overwrite a binding of the
            // same name.
            resource["alert-id"] = alertId?.ToString();
            // When the key is unset or has no value, the current UTC time is used.
            resource["alert-timestamp"] = GetValue(values, template.AlertTimestampKey)?.ToString() ?? DateTimeOffset.UtcNow.ToString();
            resource["alert-level-text"] = GetValue(values, template.AlertDescriptionKey)?.ToString();
            return resource;
        }

        private static object GetValue(Dictionary<string, object> values, string key)
        {
            // A null key yields null instead of throwing.
            return key != null && values.TryGetValue(key, out var value) ? value : null;
        }
    }
}
