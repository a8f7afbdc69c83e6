// Stands in for the Lextm.SharpSnmpLib package (not served): SNMP v1/v2c messages (BER-encoded), their parsing,
// get/set over UDP (Messenger), agent discovery (Discoverer) and the user registry the parser takes.
using System.Net;
using System.Net.Sockets;

namespace Lextm.SharpSnmpLib.Security
{
    /// <summary>SNMPv3 users; v1/v2c messages (the only ones supported here) do not need any.</summary>
    public sealed class UserRegistry
    {
    }
}

namespace Lextm.SharpSnmpLib.Messaging
{
    using Lextm.SharpSnmpLib.Security;

    public interface ISnmpMessage
    {
        VersionCode Version { get; }
        SnmpType TypeCode { get; }
        int RequestId { get; }
        byte[] ToBytes();
    }

    public static class SnmpMessageExtension
    {
        public static OctetString Community(this ISnmpMessage message) => message switch
        {
            RequestStyleMessage request => request.CommunityValue,
            TrapV1Message trap => trap.CommunityValue,
            _ => throw new NotSupportedException(message.GetType().Name)
        };

        public static IList<Variable> Variables(this ISnmpMessage message) => message switch
        {
            RequestStyleMessage request => request.VariableList,
            TrapV1Message trap => trap.VariableList,
            _ => throw new NotSupportedException(message.GetType().Name)
        };
    }

    /// <summary>
    /// A v1/v2c message with a request-style PDU: GetRequest, GetNextRequest, SetRequest, Response or TrapV2
    /// (request id, error status, error index, variable bindings).
    /// </summary>
    public abstract class RequestStyleMessage : ISnmpMessage
    {
        protected RequestStyleMessage(SnmpType typeCode, int requestId, VersionCode version, OctetString community, ErrorCode errorStatus, int errorIndex, IList<Variable> variables)
        {
            // This stub refuses SNMPv3 messages. SharpSnmpLib supports them, using the users held
            // in a UserRegistry.
            if (version == VersionCode.V3)
            {
                throw new NotSupportedException("SNMPv3 is not supported");
            }
            TypeCode = typeCode;
            RequestId = requestId;
            Version = version;
            CommunityValue = community;
            ErrorStatus = errorStatus;
            ErrorIndex = errorIndex;
            VariableList = variables;
        }

        public SnmpType TypeCode { get; }
        public int RequestId { get; }
        public VersionCode Version { get; }
        internal OctetString CommunityValue { get; }
        public ErrorCode ErrorStatus { get; }
        public int ErrorIndex { get; }
        internal IList<Variable> VariableList { get; }

        private protected virtual IList<Variable> WireVariables => VariableList;

        public byte[] ToBytes() => Ber.Sequence((int)SnmpType.Sequence,
            new Integer32((int)Version).ToBytes(),
            CommunityValue.ToBytes(),
            Ber.Sequence((int)TypeCode,
                new Integer32(RequestId).ToBytes(),
                new Integer32((int)ErrorStatus).ToBytes(),
                new Integer32(ErrorIndex).ToBytes(),
                MessageFactory.EncodeVariables(WireVariables)));

        public override string ToString() => $"{TypeCode} request id {RequestId}, {VariableList.Count} variable(s)";
    }

    public sealed class GetRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
        : RequestStyleMessage(SnmpType.GetRequestPdu, requestId, version, community, ErrorCode.NoError, 0, variables);

    public sealed class SetRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
        : RequestStyleMessage(SnmpType.SetRequestPdu, requestId, version, community, ErrorCode.NoError, 0, variables);

    public sealed class ResponseMessage(int requestId, VersionCode version, OctetString community, ErrorCode error, int index, IList<Variable> variables)
        : RequestStyleMessage(SnmpType.ResponsePdu, requestId, version, community, error, index, variables);

    /// <summary>
    /// An SNMPv2 trap. On the wire its bindings start with sysUpTime.0 and snmpTrapOID.0 (the enterprise);
    /// its Variables() are the bindings after those two.
    /// </summary>
    public sealed class TrapV2Message : RequestStyleMessage
    {
        internal static readonly ObjectIdentifier SysUpTime = new("1.3.6.1.2.1.1.3.0");
        internal static readonly ObjectIdentifier TrapOid = new("1.3.6.1.6.3.1.1.4.1.0");

        public TrapV2Message(int requestId, VersionCode version, OctetString community, ObjectIdentifier enterprise, uint time, IList<Variable> variables)
            : base(SnmpType.TrapV2Pdu, requestId, version, community, ErrorCode.NoError, 0, variables)
        {
            Enterprise = enterprise;
            TimeStamp = time;
        }

        public ObjectIdentifier Enterprise { get; }
        public uint TimeStamp { get; }

        private protected override IList<Variable> WireVariables =>
            [new Variable(SysUpTime, new TimeTicks(TimeStamp)), new Variable(TrapOid, Enterprise), .. VariableList];
    }

    /// <summary>An SNMPv1 trap (enterprise, agent address, generic and specific code, time stamp, bindings).</summary>
    public sealed class TrapV1Message : ISnmpMessage
    {
        public TrapV1Message(VersionCode version, IPAddress agent, OctetString community, ObjectIdentifier enterprise, GenericCode generic, int specific, uint time, IList<Variable> variables)
        {
            Version = version;
            AgentAddress = agent;
            CommunityValue = community;
            Enterprise = enterprise;
            Generic = generic;
            Specific = specific;
            TimeStamp = time;
            VariableList = variables;
        }

        public VersionCode Version { get; }
        public IPAddress AgentAddress { get; }
        internal OctetString CommunityValue { get; }
        public ObjectIdentifier Enterprise { get; }
        public GenericCode Generic { get; }
        public int Specific { get; }
        public uint TimeStamp { get; }
        internal IList<Variable> VariableList { get; }
        public SnmpType TypeCode => SnmpType.TrapV1Pdu;
        public int RequestId => 0;

        public byte[] ToBytes() => Ber.Sequence((int)SnmpType.Sequence,
            new Integer32((int)Version).ToBytes(),
            CommunityValue.ToBytes(),
            Ber.Sequence((int)SnmpType.TrapV1Pdu,
                Enterprise.ToBytes(),
                new IP(AgentAddress).ToBytes(),
                new Integer32((int)Generic).ToBytes(),
                new Integer32(Specific).ToBytes(),
                new TimeTicks(TimeStamp).ToBytes(),
                MessageFactory.EncodeVariables(VariableList)));

        public override string ToString() => $"TrapV1 {Enterprise} generic {Generic} specific {Specific}, {VariableList.Count} variable(s)";
    }

    public static class MessageFactory
    {
        internal static byte[] EncodeVariables(IList<Variable> variables) =>
            Ber.Sequence((int)SnmpType.Sequence, variables.Select(v => Ber.Sequence((int)SnmpType.Sequence, v.Id.ToBytes(), v.Data.ToBytes())).ToArray());

        private static List<Variable> DecodeVariables(ReadOnlyMemory<byte> content) =>
            Ber.ReadAll(content).Select(binding =>
            {
                var parts = Ber.ReadAll(binding.Content);
                return new Variable((ObjectIdentifier)Ber.Decode(parts[0].Tag, parts[0].Content), Ber.Decode(parts[1].Tag, parts[1].Content));
            }).ToList();

        /// <summary>Parses the v1/v2c messages in a datagram.</summary>
        public static IList<ISnmpMessage> ParseMessages(byte[] buffer, UserRegistry registry) => ParseMessages(buffer, 0, buffer.Length, registry);

        /// <summary>
        /// The registry argument is ignored in this stub, which parses v1 and v2c only.
        /// SharpSnmpLib uses the registry to read SNMPv3 messages.
        /// </summary>
        public static IList<ISnmpMessage> ParseMessages(byte[] buffer, int index, int length, UserRegistry registry)
        {
            var messages = new List<ISnmpMessage>();
            foreach (var (tag, content) in Ber.ReadAll(new ReadOnlyMemory<byte>(buffer, index, length)))
            {
                if (tag != (int)SnmpType.Sequence)
                {
                    throw new SnmpException($"Not an SNMP message (tag 0x{tag:X2})");
                }
                messages.Add(ParseMessage(content));
            }
            return messages;
        }

        private static ISnmpMessage ParseMessage(ReadOnlyMemory<byte> content)
        {
            var parts = Ber.ReadAll(content);
            var version = (VersionCode)Ber.ToSigned(parts[0].Content.Span);
            if (version == VersionCode.V3 || parts.Count < 3)
            {
                throw new SnmpException("Only SNMP v1 and v2c messages are supported");
            }
            var community = new OctetString(parts[1].Content.ToArray());
            var pduType = (SnmpType)parts[2].Tag;
            var pdu = Ber.ReadAll(parts[2].Content);
            if (pduType == SnmpType.TrapV1Pdu)
            {
                return new TrapV1Message(version, ((IP)Ber.Decode(pdu[1].Tag, pdu[1].Content)).ToIPAddress(), community,
                    (ObjectIdentifier)Ber.Decode(pdu[0].Tag, pdu[0].Content), (GenericCode)Ber.ToSigned(pdu[2].Content.Span),
                    (int)Ber.ToSigned(pdu[3].Content.Span), (uint)Ber.ToUnsigned(pdu[4].Content.Span), DecodeVariables(pdu[5].Content));
            }

            int requestId = (int)Ber.ToSigned(pdu[0].Content.Span);
            var error = (ErrorCode)Ber.ToSigned(pdu[1].Content.Span);
            int errorIndex = (int)Ber.ToSigned(pdu[2].Content.Span);
            var variables = DecodeVariables(pdu[3].Content);
            switch (pduType)
            {
                case SnmpType.GetRequestPdu:
                    return new GetRequestMessage(requestId, version, community, variables);
                case SnmpType.SetRequestPdu:
                    return new SetRequestMessage(requestId, version, community, variables);
                case SnmpType.ResponsePdu:
                    return new ResponseMessage(requestId, version, community, error, errorIndex, variables);
                case SnmpType.TrapV2Pdu:
                    if (variables.Count < 2 || !variables[1].Id.Equals(TrapV2Message.TrapOid))
                    {
                        throw new SnmpException("TrapV2 without sysUpTime.0 and snmpTrapOID.0 bindings");
                    }
                    return new TrapV2Message(requestId, version, community, (ObjectIdentifier)variables[1].Data,
                        variables[0].Data is TimeTicks ticks ? ticks.ToUInt32() : 0, variables.Skip(2).ToList());
                // This stub throws on GetNextRequest, GetBulkRequest, InformRequest and Report
                // PDUs, while SharpSnmpLib parses them into their own message classes.
                default:
                    throw new SnmpException($"Unsupported PDU type {pduType}");
            }
        }
    }

    /// <summary>The agent answered with an error status.</summary>
    public class ErrorException : SnmpException
    {
        public ErrorException(ResponseMessage response) : base($"Error status {response.ErrorStatus} at index {response.ErrorIndex}")
        {
            Response = response;
        }

        public ResponseMessage Response { get; }
    }

    public static class Messenger
    {
        private static int nextRequestId = Random.Shared.Next(1, int.MaxValue / 2);

        public static int NextRequestId => Interlocked.Increment(ref nextRequestId);

        /// <summary>Gets the variables from the agent; an error status throws <see cref="ErrorException"/>.</summary>
        public static async Task<IList<Variable>> GetAsync(VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, CancellationToken token = default)
        {
            var response = await RequestAsync(new GetRequestMessage(NextRequestId, version, community, variables), endpoint, token).ConfigureAwait(false);
            return response.VariableList;
        }

        /// <summary>Sets the variables on the agent; an error status throws <see cref="ErrorException"/>.</summary>
        public static async Task<IList<Variable>> SetAsync(VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, CancellationToken token = default)
        {
            var response = await RequestAsync(new SetRequestMessage(NextRequestId, version, community, variables), endpoint, token).ConfigureAwait(false);
            return response.VariableList;
        }

        /// <summary>Sends the request and waits (until cancelled) for the response with its request id.</summary>
        private static async Task<ResponseMessage> RequestAsync(ISnmpMessage request, IPEndPoint endpoint, CancellationToken token)
        {
            using var udp = new UdpClient(endpoint.AddressFamily);
            await udp.SendAsync(request.ToBytes(), endpoint, token).ConfigureAwait(false);
            while (true)
            {
                var received = await udp.ReceiveAsync(token).ConfigureAwait(false);
                var response = MessageFactory.ParseMessages(received.Buffer, null).OfType<ResponseMessage>().FirstOrDefault(r => r.RequestId == request.RequestId);
                if (response == null)
                {
                    continue;
                }
                if (response.ErrorStatus != ErrorCode.NoError)
                {
                    throw new ErrorException(response);
                }
                return response;
            }
        }
    }

    public sealed class AgentFoundEventArgs(IPEndPoint agent, Variable variable) : EventArgs
    {
        public IPEndPoint Agent { get; } = agent;
        /// <summary>The agent's sysDescr.0.</summary>
        public Variable Variable { get; } = variable;
    }

    /// <summary>Finds agents by sending a sysDescr.0 get to a (broadcast) address and reporting every answer.</summary>
    public sealed class Discoverer
    {
        private static readonly ObjectIdentifier SysDescr = new("1.3.6.1.2.1.1.1.0");

        public event EventHandler<AgentFoundEventArgs> AgentFound;

        /// <summary>Runs until the token is cancelled, which ends it with <see cref="OperationCanceledException"/>.</summary>
        public async Task DiscoverAsync(VersionCode version, IPEndPoint broadcastAddress, OctetString community, CancellationToken token)
        {
            using var udp = new UdpClient(broadcastAddress.AddressFamily) { EnableBroadcast = true };
            var request = new GetRequestMessage(Messenger.NextRequestId, version, community, [new Variable(SysDescr)]);
            await udp.SendAsync(request.ToBytes(), broadcastAddress, token).ConfigureAwait(false);
            while (true)
            {
                var received = await udp.ReceiveAsync(token).ConfigureAwait(false);
                try
                {
                    foreach (var response in MessageFactory.ParseMessages(received.Buffer, null).OfType<ResponseMessage>().Where(r => r.RequestId == request.RequestId))
                    {
                        AgentFound?.Invoke(this, new AgentFoundEventArgs(received.RemoteEndPoint, response.VariableList.FirstOrDefault()));
                    }
                }
                catch (SnmpException)
                {
                    // not an SNMP answer
                }
            }
        }
    }
}
