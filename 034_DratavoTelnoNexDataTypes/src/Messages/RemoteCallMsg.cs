/*
 * Carries a remote method call named by a CallId string, and its reply. Parameters are encoded as
 * JSON (System.Text.Json, or Newtonsoft with type names when
 * ServiceChannelFactory.AutoSupportPolymorphicTypes is set) or, when the BinaryPayload flag is
 * set, as DratavoBinarySerializer output. On receipt the raw JSON or bytes are stored and turned
 * into typed values only when GetParameter or GetParameters supplies target types. Process looks
 * the CallId up through ServiceChannelFactory, invokes it with CurrentConnection set, and awaits
 * task results. It then replies with the result or error if EnsureExecution is set, or
 * acknowledges before running otherwise.
 */
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.TelnoNex.DataTypes.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    public class RemoteCallMsg : Message
    {
        /// <summary>
        /// Bits of PayloadFlags, which is sent in the payload; HasFlag requires every bit of the
        /// given mask to be set.
        /// </summary>
        const uint FLAG_ENSURE_EXECUTION = 0x1;
        const uint FLAG_BINARY_PAYLOAD = 0x2;

        /// <summary>
        /// AsyncLocal lets the value set in Process flow into the invoked method and its awaits
        /// without flowing back to Process's caller or into unrelated calls.
        /// </summary>
        static readonly AsyncLocal<ICommConnection> sm_connection = new AsyncLocal<ICommConnection>();

        /// <summary>
        /// Holds the outgoing parameters, or the reply's single result or error string; on the
        /// receiving side it is filled lazily from JSON by GetParameter.
        /// </summary>
        readonly List<object> m_params;
        /// <summary>
        /// Optional declared types used only by binary serialization: entry i types parameter i,
        /// and the parameter's runtime type is used when no entry exists.
        /// </summary>
        readonly Type[] m_parameterTypes;
        /// <summary>
        /// Received JSON text, kept as-is until a parameter is requested.
        /// </summary>
        string m_callParamsJson;
        /// <summary>
        /// Newtonsoft token array, parsed once from m_callParamsJson on the first polymorphic
        /// lookup.
        /// </summary>
        JArray m_callParamsTokens;
        /// <summary>
        /// Received binary parameters: every byte after the flags up to the end of the stream.
        /// </summary>
        byte[] m_callParamsBinary;
        /// <summary>
        /// CommVersion of the reader the bytes came from, reused so they decode with the same
        /// version later.
        /// </summary>
        CommVersion m_binarySerializationVersion;

        public RemoteCallMsg() : base(55)
        {
            m_params = new List<object>();
            // Priority follows a static ServiceChannelFactory setting read at construction, so
            // changing that setting later leaves existing instances as they are.
            Priority = ServiceChannelFactory.HighPriorityMessage ? MessageHeader.MessagePriority.High : MessageHeader.MessagePriority.Intermediate;
            IsServiceCall = true;
        }

        public RemoteCallMsg(string callId, params object[] parameters) : this()
        {
            CallId = callId;
            m_params.AddRange(parameters);
        }

        /// <summary>
        /// parameterTyps is stored as given; it is consulted only when the payload is serialized in
        /// binary mode.
        /// </summary>
        public RemoteCallMsg(string callId, object[] parameters, Type[] parameterTyps) : this(callId, parameters)
        {
            m_parameterTypes = parameterTyps;
        }

        /// <summary>
        /// Builds a reply. An error becomes a single string parameter and sets ErrorCode from its
        /// HResult, with a fixed code when HResult is 0. A null result without an error leaves no
        /// parameters.
        /// </summary>
        RemoteCallMsg(string callId, object result, Exception error = null, Type returnType = null) : this()
        {
            CallId = callId;
            if (error != null)
            {
                m_params.Add($"Exception {error.GetType().Name}: {error.Message}");
                ErrorCode = (uint)(error.HResult == 0 ? unchecked((int)0xA0004005) : error.HResult);
            }
            else if (result != null)
            {
                m_params.Add(result);
                if (returnType != null)
                {
                    if (returnType.IsGenericType)
                    {
                        // Task<T> and ValueTask<T> are unwrapped to T so the result is serialized
                        // as the awaited value's type; for example, Task<int> becomes int.
                        if ((returnType.GetGenericTypeDefinition() == typeof(Task<>) || returnType.GetGenericTypeDefinition() == typeof(ValueTask<>)) &&
                           returnType.GenericTypeArguments?.Length == 1)
                        {
                            returnType = returnType.GenericTypeArguments[0];
                        }
                    }

                    m_parameterTypes = new[] { returnType };
                }
            }
        }
        public static ICommConnection CurrentConnection => sm_connection.Value;
        public bool EnsureExecution
        {
            get { return HasFlag(FLAG_ENSURE_EXECUTION); }
            set { SetFlag(FLAG_ENSURE_EXECUTION, value); }
        }

        public bool BinaryPayload
        {
            get { return HasFlag(FLAG_BINARY_PAYLOAD); }
            set { SetFlag(FLAG_BINARY_PAYLOAD, value); }
        }

        [MessageLog]
        public string CallId { get; set; }

        /// <summary>
        /// Sent right after CallId, so the receiver knows the parameter format before reading the
        /// rest.
        /// </summary>
        protected uint PayloadFlags { get; set; }

        /// <summary>
        /// Drops outgoing parameters and every cached received form, so a reused instance starts
        /// with no parameters; the readonly m_parameterTypes keeps its constructor value.
        /// </summary>
        public override void Clear()
        {
            CallId = null;
            PayloadFlags = 0;
            m_params.Clear();
            m_callParamsJson = null;
            m_callParamsTokens = null;
            m_callParamsBinary = null;
            m_binarySerializationVersion = 0;
        }

        public void AddParameter(object param)
        {
            m_params.Add(param);
        }

        /// <summary>
        /// Binary payloads can only be decoded as a whole, so index 0 decodes just the first value
        /// through GetParameters and any other index throws.
        /// </summary>
        public object GetParameter(int index, Type parameterType)
        {
            if (BinaryPayload)
            {
                if (index != 0)
                {
                    throw new InvalidOperationException("Must use GetParameters() for BinaryPayload");
                }

                return GetParameters(new[] { parameterType })?[0];
            }

            // On first JSON access in polymorphic mode, every call reads straight from the token
            // array and m_params stays empty. Otherwise the whole list is deserialized once into
            // m_params, and its elements may be JsonElement values that are converted further
            // down.
            if (m_params.Count == 0 && !string.IsNullOrEmpty(m_callParamsJson))
            {
                if (ServiceChannelFactory.AutoSupportPolymorphicTypes)
                {
                    return GetPolymorphicParameter(index, parameterType);
                }
                else
                {
                    m_params.AddRange(JsonSerializer.Deserialize<List<object>>(m_callParamsJson, ServiceChannelFactory.SerializerOptions));
                }
            }

            // Missing trailing parameters come back as null rather than throwing; for example,
            // index 2 of a two-item list.
            if (index >= m_params.Count)
            {
                return null;
            }

            var param = m_params[index];
            if (parameterType != null)
            {
                // In polymorphic mode this path only sees locally added values, so mismatched
                // types are coerced. Enums are parsed from their text, so 2 becomes the member
                // with value 2. Strings are reparsed as JSON strings into the target type, and
                // anything else goes through Convert.ChangeType.
                if (ServiceChannelFactory.AutoSupportPolymorphicTypes)
                {
                    if (param != null && param.GetType() != parameterType && !param.GetType().IsSubclassOf(parameterType))
                    {
                        if (parameterType.IsEnum)
                        {
                            param = Enum.Parse(parameterType, param.ToString());
                        }
                        else if (param is string str)
                        {
                            //This is to support older JSON serialized calls (time out value is received as string and target method parameter is defined as Int)
                            param = JsonConvert.DeserializeObject('\"' + str + '\"', parameterType);
                        }
                        else
                        {
                            param = Convert.ChangeType(param, parameterType);
                        }
                    }
                }
                else if (param is JsonElement je)
                {
                    // Without polymorphic support, JSON values are bound to the target type only
                    // at this point, using the shared SerializerOptions.
                    param = JsonSerializer.Deserialize(je, parameterType, ServiceChannelFactory.SerializerOptions);
                }
            }
            return param;
        }

        private object GetPolymorphicParameter(int index, Type parameterType)
        {
            // Parsed on first use and cached, so later indexes reuse the same array.
            m_callParamsTokens ??= JArray.Parse(m_callParamsJson);
            if (index >= m_callParamsTokens.Count)
            {
                return null;
            }

            var token = m_callParamsTokens[index];
            if (token.Type == JTokenType.Null)
            {
                return null;
            }

            if (parameterType == null)
            {
                return token.ToObject<object>();
            }

            // TypeNameHandling.Auto lets $type names in the JSON select a derived type, and the
            // binder limits which names resolve. A new serializer is built for each call because
            // the binder holds the parameter type.
            var serializer = Newtonsoft.Json.JsonSerializer.Create(new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, SerializationBinder = new ParameterTypeBinder(parameterType) });
            return token.ToObject(parameterType, serializer);
        }

        /// <summary>
        /// Accepts a type named in the JSON only if Permits allows it for the expected parameter
        /// type, or if it lives in this assembly; any other name throws JsonSerializationException
        /// and the parameter read fails.
        /// </summary>
        private sealed class ParameterTypeBinder : DefaultSerializationBinder
        {
            readonly Type m_parameterType;

            public ParameterTypeBinder(Type parameterType)
            {
                m_parameterType = parameterType;
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = base.BindToType(assemblyName, typeName);
                if (Permits(m_parameterType, type) || type.Assembly == typeof(RemoteCallMsg).Assembly)
                {
                    return type;
                }
                throw new JsonSerializationException($"Type {typeName} is not permitted for parameter of type {m_parameterType}.");
            }

            // Items of an array or generic parameter (e.g. List<Base>) may name a type derived from the item type.
            static bool Permits(Type expected, Type type)
            {
                // A type matches when it is assignable to a non-object expected type, or when it
                // comes from the same assembly as the expected type; for object only the assembly
                // test applies.
                if ((expected != typeof(object) && expected.IsAssignableFrom(type)) || type.Assembly == expected.Assembly)
                {
                    return true;
                }
                // The search then recurses through element types and generic arguments. For
                // Dictionary<string, Shape[]>, the check reaches Shape through the second argument
                // and then its element type.
                if (expected.HasElementType && Permits(expected.GetElementType(), type))
                {
                    return true;
                }
                foreach (var argument in expected.GetGenericArguments())
                {
                    if (Permits(argument, type))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public T GetParameter<T>(int index)
        {
            var parameter = GetParameter(index, typeof(T));
            // Null becomes default(T), so a missing value-type parameter reads as 0 or false;
            // anything else is cast directly and throws if it was not converted to T.
            return parameter == null ? default : (T)parameter;
        }

        /// <summary>
        /// The array length follows parameterTypes, not the received count, and null types give an
        /// empty array.
        /// </summary>
        public object[] GetParameters(Type[] parameterTypes)
        {
            var parameters = new object[parameterTypes != null ? parameterTypes.Length : 0];
            if (BinaryPayload)
            {
                try
                {
                    // Every call decodes again from the stored bytes with the stored version.
                    // Values are read in order, and slots after the end of the stream stay null;
                    // for example, three types with two encoded values leave the third null.
                    using var memStream = MemoryStreamManager.Allocate(m_callParamsBinary, 0, m_callParamsBinary.Length);
                    using var reader = DratavoStreamReader.GetReader(memStream, m_binarySerializationVersion);
                    for (var i = 0; i < parameters.Length; i++)
                    {
                        parameters[i] = memStream.Position < memStream.Length ? DratavoBinarySerializer.ReadObject(reader, parameterTypes[i]) : null;
                    }
                }
                catch (Exception e)
                {
                    Log.Error($"{Connection}: RemoteCallMsg: Error receiving remote call request {ToString()}");
                    Log.Error(e.ToString());
                    foreach (var param in m_params)
                    {
                        Log.Info("RemoteCallMsg: Parameter datatype - " + (param?.GetType().Name ?? "null"));
                    }
                    // The rethrow keeps the original exception for the caller after the context
                    // has been logged.
                    throw;
                }
            }
            else
            {
                // JSON mode resolves each slot independently through GetParameter, with the same
                // null-for-missing rule.
                for (var i = 0; i < parameters.Length; i++)
                {
                    parameters[i] = GetParameter(i, parameterTypes[i]);
                }
            }

            return parameters;
        }

        public async override void Process()
        {
            // Replies arrive through this same type but are not executed here.
            if (IsResponse)
            {
                return;
            }

            try
            {
                // Without EnsureExecution, the sender gets a NoExecutionAck before the method runs
                // and never receives the result; with it, the reply built below carries the result
                // or error.
                if (IsRequest && !EnsureExecution)
                {
                    Connection.SendReply(new CommInfoMsg
                    {
                        InfoType = CommInfoMsg.CommInfoType.NoExecutionAck,
                        ErrorCode = 0,
                        SourceMessageType = Type,
                        SequentialId = SequentialId
                    });
                }
                object result = null;
                Exception err = null;
                Type returnType = null;
                try
                {
                    // An unknown CallId throws NotImplementedException, which the catch below
                    // captures and returns as the error reply when EnsureExecution is set.
                    var methodProxy = ServiceChannelFactory.GetMethodProxy(CallId, Connection);
                    if (methodProxy != null)
                    {
                        var proxy = methodProxy.Proxy;
                        returnType = methodProxy.ReturnType;
                        var parameters = GetParameters(methodProxy.Parameters);
                        // For reverse proxies, the target instance is fetched for every call and
                        // assigned before invoking.
                        if (methodProxy.GetTarget != null)
                        {
                            if (proxy is ServiceChannelFactory.ReverseProxy rp)
                            {
                                rp.Target = methodProxy.GetTarget();
                            }
                        }
                        sm_connection.Value = Connection;
                        if (proxy != null)
                        {
                            result = proxy.Call(parameters);
                        }
                        else
                        {
                            result = methodProxy.Method.DynamicInvoke(parameters);
                        }
                        // With a proxy and a generic return type, the proxy awaits and unwraps the
                        // task. Otherwise the task is awaited and Result is read by reflection,
                        // which leaves null for a plain Task.
                        if (result is Task task)
                        {
                            if (proxy != null && returnType.IsGenericType)
                            {
                                result = await proxy.Await(result);
                            }
                            else
                            {
                                await task;
                                result = returnType.IsGenericType ? returnType.GetProperty("Result")?.GetValue(task) : null;
                            }
                        }
                        else if (result is ValueTask)
                        {
                            await (ValueTask)result;
                            result = null;
                        }
                        else if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(ValueTask<>))
                        {
                            if (proxy != null && returnType.IsGenericType)
                            {
                                result = await proxy.ValueAwait(result);
                            }
                            else
                            {
                                result = returnType.IsGenericType ? returnType.GetProperty("Result")?.GetValue(result) : null;
                            }
                        }
                    }
                    else
                    {
                        throw new NotImplementedException($"{CallId} not registered as a method");
                    }

                }
                catch (Exception e)
                {
                    err = e;
                    Log.Error($"{Connection}: {e.GetType()} was captured when processing RemoteCallMsg {CallId}");
                    Log.Error($"{Connection}: {e}");
                }

                // Cleared after the catch, so both the success and failure paths reset it before
                // replying.
                sm_connection.Value = null;
                if (IsRequest && EnsureExecution)
                {
                    // The reply copies the request's SequentialId and BinaryPayload flag, so the
                    // result is encoded in the same format the request used.
                    var reply = new RemoteCallMsg(CallId, result, err, returnType)
                    {
                        SequentialId = SequentialId,
                        BinaryPayload = BinaryPayload
                    };
                    Connection.SendReply(reply);
                }

                // A disposable result is disposed after SendReply returns, and also when no reply
                // was sent.
                if (result is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
            catch (Exception e)
            {
                Log.Error($"{Connection}: {e.GetType()} was captured when sending reponse of RemoteCallMsg {CallId}");
                Log.Error(e.ToString());
            }
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            // CallId and the flags are written first and read back first, before the format they
            // select.
            writer.Write(CallId);
            writer.Write(PayloadFlags);
            if (BinaryPayload)
            {
                try
                {
                    var index = -1;
                    foreach (var param in m_params)
                    {
                        // index is pre-incremented, so parameter i uses m_parameterTypes[i] when
                        // the array is long enough, then its runtime type, then object for null.
                        // With two parameters and one type, the second uses its runtime type.
                        Type returnType = (m_parameterTypes?.Length ?? 0) > ++index ? m_parameterTypes[index] : null;
                        DratavoBinarySerializer.Serialize(writer, param, returnType ?? param?.GetType() ?? typeof(object));
                    }
                }
                catch (Exception e)
                {
                    Log.Error($"{Connection}: RemoteCallMsg: Error sending remote call request {ToString()}");
                    Log.Error(e.ToString());
                    foreach (var param in m_params)
                    {
                        Log.Info("RemoteCallMsg: Parameter datatype - " + (param?.GetType().Name ?? "null"));
                    }
                    throw;
                }
            }
            else
            {
                // Polymorphic mode writes Newtonsoft JSON with $type names where Auto requires
                // them, which GetPolymorphicParameter reads back; otherwise System.Text.Json is
                // used with the shared options.
                var callParamsJson = ServiceChannelFactory.AutoSupportPolymorphicTypes
                    ? JsonConvert.SerializeObject(m_params, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto })
                    : JsonSerializer.Serialize(m_params, ServiceChannelFactory.SerializerOptions);

                writer.Write(callParamsJson);
            }
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            CallId = reader.ReadDratavoString();
            PayloadFlags = reader.ReadUInt32();
            if (BinaryPayload)
            {
                // Binary parameters take all remaining bytes of the stream, so nothing can follow
                // them in the payload; they are decoded only when GetParameters supplies types.
                m_callParamsBinary = new byte[reader.BaseStream.Length - reader.BaseStream.Position];
                reader.Read(m_callParamsBinary, 0, m_callParamsBinary.Length);
                m_binarySerializationVersion = reader.CommVersion;
            }
            else
            {
                m_callParamsJson = reader.ReadDratavoString();
            }
        }

        protected bool HasFlag(uint flag) => (PayloadFlags & flag) == flag;
        protected void SetFlag(uint value, bool set)
        {
            if (set)
            {
                PayloadFlags |= value;
            }
            else
            {
                // Clears only the given bits and leaves other flags unchanged.
                PayloadFlags &= ~value;
            }
        }
    }
}
