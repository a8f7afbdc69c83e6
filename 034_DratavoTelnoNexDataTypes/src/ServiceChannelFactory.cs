/*
 * Builds client-side proxies and service-side dispatchers for remote method calls over an
 * ICommConnection, emitting the types as IL at runtime. On the client, CreateChannel emits a
 * sealed subclass of Proxy that implements interface T. Each interface method packs its arguments
 * into an object array and forwards them, with a string key, to one of Proxy's Call, Exec or
 * Notify variants. On the service side, RegisterService and RegisterMethod emit ReverseProxy
 * subclasses whose Call unpacks the array and invokes the real method; these are stored in a
 * static dictionary or in a connection's UserContext, and GetMethodProxy searches both. Both sides
 * must build the same key from GetMethodNamePostfix, and polymorphic types must be registered
 * before SerializerOptions is first read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.TelnoNex.DataTypes.Messages;

namespace Dratavo.TelnoNex.DataTypes
{
  /// <summary>
  /// Create a service channel factory with proxy for client to access a method
  /// and reverse proxy for the service side to make the call
  /// </summary>
  public static class ServiceChannelFactory
  {
    /// <summary>
    /// Auto support for polymorphic types (derived from base type instances)
    /// </summary>
    public static bool AutoSupportPolymorphicTypes { get; set; }

    /// <summary>
    /// Is High priority message
    /// </summary>
    public static bool HighPriorityMessage { get; set; }

    /// <summary>
    /// ReverseProxy.PreExecute hands this value to the registered authorizer before a guarded
    /// method runs.
    /// </summary>
    public static ICommConnection CurrentConnection => RemoteCallMsg.CurrentConnection;

    /// <summary>
    /// Filled by RegisterPolymorphicType and copied into the options only once, when
    /// s_serializerOptions is first evaluated, so types registered after that point never reach
    /// SerializerOptions.
    /// </summary>
    private static readonly List<JsonConverter> PolymorphicConverters = new List<JsonConverter>();

    internal static JsonSerializerOptions SerializerOptions => s_serializerOptions.Value;

    /// <summary>
    /// The Lazy builds the options on first access and returns the same instance afterwards,
    /// holding whatever converters were registered by then.
    /// </summary>
    private static readonly Lazy<JsonSerializerOptions> s_serializerOptions = new Lazy<JsonSerializerOptions>(() =>
    {
      JsonSerializerOptions options = new JsonSerializerOptions();

      PolymorphicConverters.ForEach(c => options.Converters.Add(c));

      return options;
    });

    /// <summary>
    /// Writes a value of T as an object with two string properties: "$type" holds the runtime
    /// type's assembly-qualified name, and "$value" holds that value's own JSON as an escaped
    /// string, for example {"$type":"N.Derived, Asm","$value":"{\"X\":1}"}. Read reverses this, so
    /// a derived instance comes back as its own type rather than as T.
    /// </summary>
    private class PolymorphicConverter<T> : JsonConverter<T>
    {
      private const string TypeName = "$type";
      private const string ValueName = "$value";

      public override bool CanConvert(Type typeToConvert)
      {
        // IsSubclassOf follows only the class chain, so when T is an interface only T itself
        // matches, not the classes that implement it.
        return typeToConvert == typeof(T) || typeToConvert.IsSubclassOf(typeof(T));
      }

      /// <summary>
      /// Accepts only the exact layout Write produces: StartObject, then "$type" with a string,
      /// then "$value" with a string. Any other property order, an extra property or a non-string
      /// value throws JsonException.
      /// </summary>
      public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
      {
        // verify data
        if (reader.TokenType != JsonTokenType.StartObject)
        {
          throw new JsonException("Token " + reader.TokenType + " is not StartObject");
        }
        reader.Read();
        if (reader.TokenType != JsonTokenType.PropertyName)
        {
          throw new JsonException("Token " + reader.TokenType + " is not PropertyName");
        }
        var name = reader.GetString();
        if (name != TypeName)
        {
          throw new JsonException("Property name " + name + " is not " + TypeName);
        }
        reader.Read();
        if (reader.TokenType != JsonTokenType.String)
        {
          throw new JsonException("Type is not string");
        }
        name = reader.GetString();
        // Resolves the assembly-qualified name that Write stored; if the type cannot be loaded,
        // GetType returns null and a JsonException is thrown.
        Type targetType = Type.GetType(name)
          ?? throw new JsonException("Unknown target type " + name);
        // The named type must be T or derive from it, so a payload cannot make the converter build
        // a type outside T's hierarchy.
        if (targetType != typeof(T) && !targetType.IsSubclassOf(typeof(T)))
        {
          throw new JsonException("Invalid target type " + name);
        }
        reader.Read();
        if (reader.TokenType != JsonTokenType.PropertyName)
        {
          throw new JsonException("Token " + reader.TokenType + " is not PropertyName");
        }
        var valueName = reader.GetString();
        if (valueName != ValueName)
        {
          throw new JsonException("Property name " + valueName + " is not " + ValueName);
        }
        reader.Read();
        if (reader.TokenType != JsonTokenType.String)
        {
          throw new JsonException("Value is not string");
        }

        // The inner string is parsed as a separate JSON document with this converter removed;
        // otherwise the runtime type would match CanConvert again and expect another "$type"
        // wrapper.
        T value = (T)JsonSerializer.Deserialize(reader.GetString(), targetType, RemoveThisConverter(options));

        // Moves the reader from the "$value" string to the closing EndObject, because a converter
        // must leave the reader on the last token of the value it consumed.
        reader.Read();

        return value;
      }

      public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
      {
        writer.WriteStartObject();

        // Uses the runtime type so that properties declared only on a derived class are serialized
        // too, not just those of T.
        writer.WriteString(TypeName, value.GetType().AssemblyQualifiedName);
        var serialized = JsonSerializer.Serialize(value, value.GetType(), RemoveThisConverter(options));
        writer.WriteString(ValueName, serialized);

        writer.WriteEndObject();
      }

      /// <summary>
      /// Copies the options so the shared instance is left unchanged, then drops this converter so
      /// the nested call serializes the plain object instead of recursing forever. Null options
      /// give null.
      /// </summary>
      private JsonSerializerOptions RemoveThisConverter(JsonSerializerOptions options)
      {
        // make safe copy
        if (options == null)
        {
          return null;
        }
        var copy = new JsonSerializerOptions(options);
        copy.Converters.Remove(this);
        return copy;
      }
    }

    /// <summary>
    /// Register a base type whose derived instances are serialized together with their type.
    /// </summary>
    /// <typeparam name="T">Base type.</typeparam>
    public static void RegisterPolymorphicType<T>()
    {
      // Has effect only if called before SerializerOptions is first read; see
      // PolymorphicConverters.
      PolymorphicConverters.Add(new PolymorphicConverter<T>());
    }

    /// <summary>
    /// Make a service channel creator for the specified interface.
    /// </summary>
    /// <typeparam name="T">Interface type.</typeparam>
    /// <param name="connection">Message connection.</param>
    /// <param name="useFullName">publish full name of service type or use type name only</param>
    /// <returns>Service channel.</returns>
    public static T CreateChannel<T>(ICommConnection connection, bool useFullName = false) where T : class
    {
      // Defaults: no waited execution for void methods, no null-argument checks, and no binary
      // payload.
      return CreateChannel<T>(connection, false, false, useFullName, false);
    }

    /// <summary>
    /// Make a service channel creator for the specified interface.
    /// </summary>
    /// <typeparam name="T">Interface type.</typeparam>
    /// <param name="connection">Message connection.</param>
    /// <returns>Service channel.</returns>
    public static T CreateChannel<T>(ICommConnection connection,
                                     bool ensureExecution,
                                     bool checkNullArgument,
                                     bool useFullName,
                                     bool binaryPayload) where T : class
    {
      Type type = typeof(T);

      // GetAllPublicMethods can return the same interface method more than once through inherited
      // interfaces. Distinct removes the repeats so IL generation does not define the same method
      // twice and SetParameterTypes does not hit duplicate keys.
      var methods = GetAllPublicMethods(type).Distinct().ToArray();
      // Prefix of every call key. For interface IFoo in namespace A.B, the method Add(int, string)
      // becomes "IFoo.Add.Int32.String", or "A.B.IFoo.Add.Int32.String" when useFullName is set.
      string nameSpace = (useFullName ? type.FullName : type.Name) ?? "";
      // The cache key holds only the settings baked into the emitted IL (interface, null checks,
      // key prefix). ensureExecution and binaryPayload are per-instance properties set below, so
      // one generated type serves every combination, and each call still gets a fresh instance.
      Proxy newChannel = Activator.CreateInstance(s_channels.GetOrAdd($"{type.FullName}.{checkNullArgument}.{useFullName}", _ =>
      {
        // The proxy derives from Proxy, so the emitted methods can call its public Call, Exec and
        // Notify members on "this".
        var tb = CreateDynamicModule().DefineType(type.FullName + "Proxy", TypeAttributes.Sealed, typeof(Proxy), new Type[] { type });
        foreach (var method in methods)
        {
          GenerateProxyMethod(tb, method, nameSpace + "." + GetMethodNamePostfix(method), checkNullArgument);
        }
        return tb.CreateTypeInfo();
      })) as Proxy;
      if (newChannel != null)
      {
        // These are set after construction because the generated type has only the default
        // constructor.
        newChannel.Connection = connection;
        newChannel.EnsureExecution = ensureExecution;
        newChannel.BinaryPayload = binaryPayload;
        // Builds the key-to-parameter-types map used when creating RemoteCallMsg; its keys are
        // formed the same way as the methodKey strings emitted above.
        newChannel.SetParameterTypes(methods, nameSpace);
      }
      return newChannel as T;
    }

    /// <summary>
    /// Make a service channel creator for the specified interface.
    /// </summary>
    /// <typeparam name="T">Interface type.</typeparam>
    /// <param name="manager">Connection manager.</param>
    /// <param name="serverId">ServerId.</param>
    /// <returns>Service channel.</returns>
    [Obsolete("Chance of race conditions")]
    [ExcludeFromCodeCoverage]
    public static T CreateChannel<T>(ServerConnectionManager manager,
                                     int serverId,
                                     bool throwErrorOnNoConnection = true,
                                     Action<T> onChannelConnected = null) where T : class
    {
      if (manager == null)
      {
        throw new ArgumentNullException(nameof(manager));
      }

      // The channel starts without a connection, with waited execution and binary payload enabled;
      // the manager's callbacks attach the connection later.
      var channel = CreateChannel<T>(null, true, false, false, true);
      if (channel is Proxy proxyChannel)
      {
        // Shared by the event handler and the check at the end, and raised with Interlocked, so
        // onChannelConnected runs at most once even if both paths fire.
        var called = 0;
        // The handler receives every connection the manager opens and keeps only the one the
        // manager currently maps to serverId.
        manager.OnConnected += (sender, connection) =>
        {
          if (manager.GetConnection(serverId) == connection)
          {
            proxyChannel.Connection = connection;
            if (onChannelConnected is not null &&
                Interlocked.Increment(ref called) == 1)
            {
              onChannelConnected(channel);
            }
          }
        };
        // Proxy consults this when a call finds no live connection. It refreshes Connection from
        // the manager, then either lets the caller skip the call (false) or throws.
        proxyChannel.OnNoConnection = () =>
        {
          proxyChannel.Connection = manager.GetConnection(serverId);
          if (proxyChannel.Connection?.DataLink?.IsConnected != true)
          {
            if (!throwErrorOnNoConnection)
            {
              return false;
            }
            throw new InvalidOperationException("Not connected");
          }
          return true;
        };
        // Read after both handlers are installed, so a connection that already exists is picked up
        // immediately.
        proxyChannel.Connection = manager.GetConnection(serverId);
        if (onChannelConnected is not null &&
            proxyChannel.Connection?.DataLink?.IsConnected == true &&
            Interlocked.Increment(ref called) == 1)
        {
          onChannelConnected(channel);
        }
      }

      return channel;
    }

    /// <summary>
    /// Make a service channel creator for the specified interface.
    /// </summary>
    /// <typeparam name="T">Interface type.</typeparam>
    /// <param name="manager">Connection manager.</param>
    /// <param name="serverId">ServerId.</param>
    /// <param name="addresses">Server address info.</param>
    /// <param name="name">Server name.</param>
    /// <param name="waitConnectionTimeout">
    ///   Limits a Wait For Client Operation.
    ///   Default behaviour is to return immediately.
    /// </param>
    /// <param name="throwErrorOnNoConnection">Throws an exception when proxy is not connected.</param>
    /// <returns>Service channel.</returns>
    public static T CreateChannel<T>(ServerConnectionManager manager,
                                     int serverId,
                                     IEnumerable<(string host, int port)> addresses,
                                     string name = null,
                                     TimeSpan waitConnectionTimeout = default,
                                     bool throwErrorOnNoConnection = true,
                                     Action<T> onChannelConnected = null) where T : class
    {
      if (manager == null)
      {
        throw new ArgumentNullException(nameof(manager));
      }

      var channel = CreateChannel<T>(null, true, false, false, true);
      // T is constrained only to class, so the cast goes through object; the generated channel
      // type always derives from Proxy.
      var proxyChannel = (Proxy)(object)channel;
      // Unlike the obsolete overload, onChannelConnected runs on every matching connection event,
      // including reconnects, and is not called for a connection that existed before this method.
      manager.OnConnected += (object _, ICommConnection connection) =>
      {
        if (manager.GetConnection(serverId) == connection)
        {
          proxyChannel.Connection = connection;
          onChannelConnected?.Invoke(channel);
        }
      };
      // Same contract as in the other manager overload: refresh from the manager, then return
      // false or throw when there is still no live data link.
      proxyChannel.OnNoConnection = () =>
      {
        proxyChannel.Connection = manager.GetConnection(serverId);
        if (!proxyChannel.IsConnected)
        {
          if (!throwErrorOnNoConnection)
          {
            return false;
          }
          throw new InvalidOperationException("Channel not connected");
        }
        return true;
      };
      // The default zero timeout leaves GetConnectionAsync null, so a disconnected call goes
      // straight to OnNoConnection. InfiniteTimeSpan waits without limit; any other value is
      // passed as milliseconds, for example 5 seconds becomes 5000.
      if (waitConnectionTimeout != default)
      {
        proxyChannel.GetConnectionAsync = () =>
        {
          var connection = manager.GetConnectionAsync(serverId);
          return waitConnectionTimeout == System.Threading.Timeout.InfiniteTimeSpan
               ? connection
               : connection.TimeoutWait((int)waitConnectionTimeout.TotalMilliseconds);
        };
      }
      // The server is added last, so the handlers above are already attached when the manager
      // starts working with it.
      manager.AddServer(serverId, name, addresses);

      return channel;
    }

    /// <summary>
    /// Check connected
    /// </summary>
    /// <param name="channel"></param>
    /// <returns></returns>
    public static bool IsChannelConnected(object channel)
    {
      // Anything that is not a Proxy, including null, reports false.
      return channel is Proxy proxyChannel && proxyChannel.IsConnected;
    }

    /// <summary>
    /// Register a method for other side to call later.
    /// </summary>
    /// <param name="callId">Method id.</param>
    /// <param name="method">Method to invoke.</param>
    public static void RegisterMethod(string callId, Delegate method)
    {
      if (method == null)
      {
        throw new ArgumentNullException(nameof(method));
      }
      // Stored under callId exactly as given, with no type prefix, and replaces any earlier entry
      // with that id. A delegate whose method is not public gets a null Proxy, and only the
      // delegate itself is kept.
      _methodProxies[callId] = new MethodProxyInfo(
          GetMethodReverseProxy(method.Method, method.Target),
          method.Method.GetParameters()?.Select(i => i.ParameterType)?.ToArray(),
          method.Method.ReturnType,
          method,
          null);
    }

    /// <summary>
    /// Register a service instance for remote accessing.
    /// </summary>
    /// <typeparam name="T">Service interface type.</typeparam>
    /// <param name="service">Service instance.</param>
    /// <param name="useFullName">publish full name of service type or use type name only</param>
    public static void RegisterService<T>(T service, bool useFullName = false) where T : class
    {
      // Registers into the process-wide table, with no authorizer and no instance factory.
      RegisterService(service, useFullName, null, null, _methodProxies);
    }

    /// <summary>
    /// Register a service instance for remote accessing.
    /// </summary>
    /// <typeparam name="T">Service interface type.</typeparam>
    /// <param name="getInstance">Service instance factory.</param>
    /// <param name="useFullName">publish full name of service type or use type name only</param>
    public static void RegisterService<T>(Func<T> getInstance, bool useFullName = false, Action<ICommConnection> authorizer = null) where T : class
    {
      // No instance is passed, so the reverse proxies get a null Target; the factory is stored in
      // each entry's GetTarget instead.
      RegisterService<T>(null, useFullName, getInstance, authorizer, _methodProxies);
    }

    /// <summary>
    /// Register a service instance for remote accessing.
    /// </summary>
    /// <typeparam name="T">Service interface type.</typeparam>
    /// <param name="service">Service instance.</param>
    /// <param name="useFullName">publish full name of service type or use type name only</param>
    public static void RegisterService<T>(T service, bool useFullName, Action<ICommConnection> authorizer)
      where T : class
    {
      RegisterService(service, useFullName, null, authorizer, _methodProxies);
    }

    /// <summary>
    /// Register a service instance for remote accessing on specified connection.
    /// </summary>
    /// <typeparam name="T">Service interface type.</typeparam>
    /// <param name="useFullName">publish full name of service type or use type name only</param>
    /// <param name="service">Service instance.</param>
    /// <param name="connection">Connection.</param>
    public static void RegisterServiceOnConnection<T>(T service, bool useFullName, ICommConnection connection) where T : class
    {
      if (connection == null)
      {
        throw new ArgumentNullException(nameof(connection));
      }

      if (service == null)
      {
        throw new ArgumentNullException(nameof(service));
      }

      // The dictionary is created the first time a service is registered on this connection. Any
      // other object already in UserContext causes a throw, so UserContext cannot be used for
      // anything else on such a connection.
      connection.UserContext ??= new ConcurrentDictionary<string, MethodProxyInfo>();
      if (!(connection.UserContext is ConcurrentDictionary<string, MethodProxyInfo> proxies))
      {
        throw new InvalidOperationException($"UserContext is a type of {connection.UserContext?.GetType()}");
      }
      RegisterService(service, useFullName, null, null, proxies);
    }

    /// <summary>
    /// Register a service instance for remote accessing.
    /// </summary>
    /// <param name="service">Service instance.</param>
    /// <param name="methodProxies">Dictionary to register into.</param>
    /// <param name="useFullName">publish full name of service type or use type name only</param>
    private static void RegisterService<T>(T service, bool useFullName, Func<object> getService, Action<ICommConnection> authorizer,
                                           IDictionary<string, MethodProxyInfo> methodProxies)
      where T : class
    {
      // Each public method is keyed as "Type.Method.ParamTypes", matching the keys the client
      // proxy sends. A later registration with the same key replaces the earlier one, and repeated
      // methods from inherited interfaces just overwrite their own entry.
      int methodCount = 0;
      foreach (var method in GetAllPublicMethods(typeof(T)))
      {
        var methodKey = (useFullName ? typeof(T).FullName : typeof(T).Name) + "." + GetMethodNamePostfix(method);
        methodProxies[methodKey] = new MethodProxyInfo(
            GetMethodReverseProxy(method, service, authorizer),
            method.GetParameters()?.Select(parameter => parameter.ParameterType)?.ToArray(),
            method.ReturnType,
            null,
            getService);
        Log.Info($"RegisterService: Method {methodKey} registered");
        methodCount++;
      }
      Log.Info($"RegisterService: {methodCount} methods registered for type {typeof(T).Name}");
    }

    /// <summary>
    /// Get all public methods for the specified type.
    /// </summary>
    /// <param name="type">Target type.</param>
    /// <returns>Public methods.</returns>
    private static IEnumerable<MethodInfo> GetAllPublicMethods(Type type)
    {
      // Visits every interface the type reports, recursively and base first, then the type's own
      // methods. For an interface, GetInterfaces already returns indirect ancestors, so the
      // recursion yields some methods more than once; callers deal with the repeats.
      foreach (var subType in type.GetInterfaces())
      {
        foreach (var mi in GetAllPublicMethods(subType))
        {
          yield return mi;
        }
      }

      // DeclaredOnly with Instance leaves out static methods and methods inherited from base
      // classes; inherited interface members come from the recursion above.
      foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.Instance))
      {
        yield return method;
      }
    }

    /// <summary>
    /// Get the method name with parameter information.
    /// </summary>
    /// <param name="method">Target method.</param>
    /// <returns>Method name including parameter info.</returns>
    private static string GetMethodNamePostfix(MethodInfo method)
    {
      // Builds the name part of a call key. For example, Send(int id, List<string> names) gives
      // "Send.Int32.List`1.String". Parameter names and namespaces do not appear.
      var parameters = method.GetParameters() ?? Array.Empty<ParameterInfo>();

      var builder = new StringBuilder();
      builder.Append(method.Name);
      foreach (var parameter in parameters)
      {
        builder.Append('.');
        builder.Append(GetTypeName(parameter.ParameterType));
      }
      return builder.ToString();
    }

    /// <summary>
    /// Uses short names and only one level of generic arguments: List&lt;List&lt;int&gt;&gt; gives
    /// "List`1.List`1", and int[] gives "Int32[]". Types differing only in namespace or in deeper
    /// nesting produce the same text.
    /// </summary>
    private static string GetTypeName(Type type)
    {
      string typeName = type.Name;
      if (type.IsGenericType)
      {
        foreach (var subType in type.GetGenericArguments())
        {
          typeName += ('.' + subType.Name);
        }
      }

      return typeName;
    }

    /// <summary>
    /// Get method reverse proxy with dynamic method.
    /// </summary>
    /// <param name="method">Method to access.</param>
    /// <param name="target">Target instance.</param>
    /// <returns></returns>
    private static IReverseProxy GetMethodReverseProxy(MethodInfo method, object target, Action<ICommConnection> authorizer = null)
    {
      // Returns null for a non-public method, and the caller stores that null in the entry.
      if (method?.IsPublic != true)
      {
        return null;
      }

      var parameterTypes = method.GetParameters()?.Select(parameter => parameter.ParameterType)?.ToArray() ?? Array.Empty<Type>();
      var objArray = new[] { typeof(object[]) };
      // The cache key holds everything baked into the IL: declaring type, name, return type,
      // static flag, whether an authorizer check is emitted, and parameter types. Target and the
      // authorizer delegate are set per instance afterwards, so one type serves many targets.
      var tb = string.Format("{0}.{1}.{2}.{3}.{4}.", method.DeclaringType.AssemblyQualifiedName, method.Name, GetTypeName(method.ReturnType), method.IsStatic, authorizer != null);
      tb += string.Join(".", parameterTypes.Select(GetTypeName));
      ReverseProxy newService = Activator.CreateInstance(s_channels.GetOrAdd(tb, _ =>
      {
        // Type names can repeat, but each type is defined in its own new dynamic assembly, so they
        // never collide.
        var dynamicType = CreateDynamicModule().DefineType(method.DeclaringType.Name + method.Name + "ReverseProxy", TypeAttributes.Sealed,
                                                           typeof(ReverseProxy), new[] { typeof(IReverseProxy) });
        // Emits Call(object[]): it optionally runs PreExecute, loads Target for instance methods,
        // pushes each array element and unboxes value types, calls the method, then boxes a
        // value-type result or returns null for void. For example, int Add(int, int) with [2, 3]
        // returns a boxed 5.
        var ilGenerator = dynamicType.DefineMethod("Call", MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual,
                                                   typeof(object), objArray).GetILGenerator();
        // Methods marked AllowAnonymous skip the check. Otherwise, an authorizer that throws stops
        // the call before the target method runs.
        if (authorizer is not null && !method.GetCustomAttributes<AllowAnonymousAttribute>().Any())
        {
          ilGenerator.Emit(OpCodes.Ldarg_0);
          ilGenerator.Emit(OpCodes.Callvirt, typeof(ReverseProxy).GetMethod(nameof(ReverseProxy.PreExecute)));
        }
        if (!method.IsStatic)
        {
          ilGenerator.Emit(OpCodes.Ldarg_0);
          ilGenerator.Emit(OpCodes.Call, typeof(ReverseProxy).GetProperty(nameof(ReverseProxy.Target)).GetGetMethod());
        }
        // Element i of the array must hold parameter i's value, in declaration order, as the
        // client proxy packs it.
        for (int i = 0; i < parameterTypes.Length; i++)
        {
          ilGenerator.Emit(OpCodes.Ldarg_1);
          ilGenerator.Emit(OpCodes.Ldc_I4, i);
          ilGenerator.Emit(OpCodes.Ldelem_Ref);
          if (parameterTypes[i].IsValueType)
          {
            ilGenerator.Emit(OpCodes.Unbox_Any, parameterTypes[i]);
          }
        }
        if (!method.IsStatic)
        {
          ilGenerator.Emit(OpCodes.Callvirt, method);
        }
        else
        {
          ilGenerator.Emit(OpCodes.Call, method);
        }
        // Void methods return null; reference-type results are returned without boxing.
        if (method.ReturnType == typeof(void))
        {
          ilGenerator.Emit(OpCodes.Ldnull);
        }
        else if (method.ReturnType.IsValueType)
        {
          ilGenerator.Emit(OpCodes.Box, method.ReturnType);
        }
        ilGenerator.Emit(OpCodes.Ret);

        // Emits Await(object). For Task<T> results it calls AwaitTask<T>, turning the task into a
        // Task<object>; for any other return type the argument is returned as it is.
        ilGenerator = dynamicType.DefineMethod("Await", MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual,
                                               typeof(Task<object>), new[] { typeof(object) }).GetILGenerator();
        ilGenerator.Emit(OpCodes.Ldarg_1);
        if (IsPromise(method.ReturnType) && method.ReturnType.IsGenericType)
        {
          var awaitTaskMethod = typeof(ReverseProxy).GetMethod(nameof(ReverseProxy.AwaitTask), BindingFlags.Public | BindingFlags.Static);
          ilGenerator.Emit(OpCodes.Call, awaitTaskMethod.MakeGenericMethod(method.ReturnType.GenericTypeArguments));
        }
        ilGenerator.Emit(OpCodes.Ret);

        // Same as Await, but for ValueTask<T> results through AwaitValueTask<T>.
        ilGenerator = dynamicType.DefineMethod("ValueAwait", MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual,
          typeof(ValueTask<object>), new[] { typeof(object) }).GetILGenerator();
        ilGenerator.Emit(OpCodes.Ldarg_1);
        if (IsValuePromise(method.ReturnType) && method.ReturnType.IsGenericType)
        {
          var awaitTaskMethod = typeof(ReverseProxy).GetMethod(nameof(ReverseProxy.AwaitValueTask), BindingFlags.Public | BindingFlags.Static);
          ilGenerator.Emit(OpCodes.Call, awaitTaskMethod.MakeGenericMethod(method.ReturnType.GenericTypeArguments));
        }
        ilGenerator.Emit(OpCodes.Ret);

        return dynamicType.CreateTypeInfo();
      })) as ReverseProxy;
      if (newService != null)
      {
        // Per-instance state, set after creation because the cached type has only a default
        // constructor.
        newService.Target = target;
        newService.PreExecutor = authorizer;
      }
      return (IReverseProxy)newService;
    }

    /// <summary>
    /// Implemented only by the emitted types: Call runs the method with unpacked arguments, and
    /// Await and ValueAwait turn a returned task into a boxed result.
    /// </summary>
    public interface IReverseProxy
    {
      object Call(object[] parameters);
      Task<object> Await(object task);
      ValueTask<object> ValueAwait(object task);
    }


    /// <summary>
    /// Base class of the emitted dispatchers. Its members are public because the IL emitted into a
    /// separate dynamic assembly calls them directly.
    /// </summary>
    public class ReverseProxy
    {
      public object Target { get; set; }

      public Action<ICommConnection> PreExecutor { get; set; }

      /// <summary>
      /// Casts and awaits, boxing the result into a Task&lt;object&gt;; an argument of another type
      /// raises InvalidCastException.
      /// </summary>
      public static async Task<object> AwaitTask<T>(object task)
      {
        return await (Task<T>)task;
      }

      public static async ValueTask<object> AwaitValueTask<T>(object task)
      {
        return await (ValueTask<T>)task;
      }

      /// <summary>
      /// Passes the connection of the current remote call to the authorizer; when there is no
      /// authorizer, nothing happens.
      /// </summary>
      public void PreExecute()
      {
        PreExecutor?.Invoke(CurrentConnection);
      }
    }

    /// <summary>
    /// Create a remote interface method proxy that is to invoke the method
    /// resides in interface member.
    /// </summary>
    /// <param name="tb">Type builder of the proxy.</param>
    /// <param name="method">Interface method to implement.</param>
    /// <param name="methodKey">Method name and parameter info for the proxy method.</param>
    /// <param name="nullCheck">Throw on null reference arguments.</param>
    private static void GenerateProxyMethod(TypeBuilder tb, MethodInfo method,
                                            string methodKey,
                                            bool nullCheck)
    {
      var isVoid = method.ReturnType == typeof(void);
      var isPromise = IsPromise(method.ReturnType);
      var isValuePromise = IsValuePromise(method.ReturnType);
      // A method is one-way only when it returns void, Task or ValueTask and carries
      // OneWayOperationAttribute, or an attribute whose full name is
      // System.ServiceModel.OperationContractAttribute with IsOneWay true. That attribute is
      // matched through reflection by name, so its assembly does not need to be referenced.
      // Task<T> methods are never one-way.
      var isOneWay = (isVoid || method.ReturnType == typeof(Task) || method.ReturnType == typeof(ValueTask))
                     && (method.GetCustomAttributes<OneWayOperationAttribute>().Any()
                         || method.GetCustomAttributes().Any(a =>
                           string.Equals(a.GetType().FullName, "System.ServiceModel.OperationContractAttribute", StringComparison.Ordinal)
                           && (a.GetType().GetProperty("IsOneWay")?.GetValue(a) as bool?) == true
                         ));
      Log.Info($"GenerateProxyMethod - {methodKey}, IsOneWay: {isOneWay}");
      var parameterTypes = method.GetParameters()?.Select(parameter => parameter.ParameterType)?.ToArray() ?? Array.Empty<Type>();
      // Picks the Proxy member to forward to. Void maps to Notify or Exec. Task maps to
      // NotifyAsync, CallAsync<T> for Task<T>, or ExecAsync. ValueTask maps likewise to the Value*
      // members. Anything else maps to Call<T>. For example, a non-one-way Task<int> Get()
      // forwards to CallAsync<Int32>.
      var serviceCallMethodName = isVoid ? (isOneWay ? nameof(Proxy.Notify) : nameof(Proxy.Exec))
        : isPromise ? isOneWay ? nameof(Proxy.NotifyAsync) : method.ReturnType.IsGenericType ? nameof(Proxy.CallAsync) : nameof(Proxy.ExecAsync)
        : isValuePromise ? isOneWay ? nameof(Proxy.ValueNotifyAsync) : method.ReturnType.IsGenericType ? nameof(Proxy.ValueCallAsync) : nameof(Proxy.ValueExecAsync)
        : nameof(Proxy.Call);
      // Each of these names is declared only once on Proxy, so a lookup by name alone is
      // unambiguous.
      var classMethod = typeof(Proxy).GetMethod(serviceCallMethodName) ?? throw new MissingMethodException(serviceCallMethodName);
      if (classMethod.IsGenericMethod)
      {
        // The generic argument is the T inside Task<T> or ValueTask<T>, or the return type itself
        // for Call<T>.
        classMethod = classMethod.MakeGenericMethod(isPromise || isValuePromise ? method.ReturnType.GetGenericArguments() : new[] { method.ReturnType });
      }
      // FamANDAssem (0x2) combined with Family (0x4) gives 0x6, which is Public, as an interface
      // implementation requires. The method is matched to the interface method by name and
      // signature.
      var methodBuilder = tb.DefineMethod(method.Name, MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual,
                                          method.ReturnType, parameterTypes);
      var parameters = method.GetParameters();
      var ilGenerator = methodBuilder.GetILGenerator();
      var parameterArray = ilGenerator.DeclareLocal(typeof(object[]));
      ilGenerator.DeclareLocal(typeof(object));
      // Argument 0 is "this", so parameter i is loaded with Ldarg i+1 and stored at index i of a
      // new array sized to the parameter count.
      ilGenerator.Emit(OpCodes.Ldc_I4, parameterTypes.Length);
      ilGenerator.Emit(OpCodes.Newarr, typeof(object));
      ilGenerator.Emit(OpCodes.Stloc_S, parameterArray);
      for (var i = 0; i < parameterTypes.Length; i++)
      {
        ilGenerator.Emit(OpCodes.Ldloc_S, parameterArray);
        ilGenerator.Emit(OpCodes.Ldc_I4, i);
        ilGenerator.Emit(OpCodes.Ldarg, i + 1);
        if (parameterTypes[i].IsValueType)
        {
          ilGenerator.Emit(OpCodes.Box, parameterTypes[i]);
        }
        else if (nullCheck)
        {
          // Ceq consumes the argument, so after the null test it is loaded again. The array and
          // index stay on the stack across the branch, so Stelem_Ref still receives the array, the
          // index and the value. A null argument throws ArgumentNullException carrying the
          // parameter name.
          var notEqual = ilGenerator.DefineLabel();
          ilGenerator.Emit(OpCodes.Ldnull);
          ilGenerator.Emit(OpCodes.Ceq);
          ilGenerator.Emit(OpCodes.Brfalse_S, notEqual);

          var parameterName = parameters != null && parameters.Length > i ? parameters[i].Name : string.Empty;
          ilGenerator.Emit(OpCodes.Ldstr, parameterName);
          ilGenerator.Emit(OpCodes.Newobj, typeof(ArgumentNullException).GetConstructor(BindingFlags.Instance | BindingFlags.Public,
                                                                                     null, new[] { typeof(string) }, null));
          ilGenerator.Emit(OpCodes.Throw);
          ilGenerator.MarkLabel(notEqual);
          ilGenerator.Emit(OpCodes.Ldarg, i + 1);
        }
        ilGenerator.Emit(OpCodes.Stelem_Ref);
      }
      // Calls the chosen Proxy member with this, the call key and the array, and returns its
      // result directly; that member's return type matches the interface method's.
      ilGenerator.Emit(OpCodes.Ldarg_0);
      ilGenerator.Emit(OpCodes.Ldstr, methodKey);
      ilGenerator.Emit(OpCodes.Ldloc_S, parameterArray);
      ilGenerator.Emit(OpCodes.Call, classMethod);
      ilGenerator.Emit(OpCodes.Ret);
    }

    internal static MethodProxyInfo GetMethodProxy(string callId, ICommConnection connection)
    {
      // The process-wide table is searched first, so a global entry hides a per-connection entry
      // with the same key. The connection must not be null whenever the key is not global.
      if (!_methodProxies.TryGetValue(callId, out MethodProxyInfo proxyInfo))
      {
        if (!(connection.UserContext is ConcurrentDictionary<string, MethodProxyInfo> proxies) ||
            !proxies.TryGetValue(callId, out proxyInfo))
        {
          return null;
        }

        return proxyInfo;
      }

      return proxyInfo;
    }

    /// <summary>
    /// One cache for both generated proxy types and reverse-proxy types; the two kinds of key have
    /// different shapes.
    /// </summary>
    private static readonly ConcurrentDictionary<string, TypeInfo> s_channels = new ConcurrentDictionary<string, TypeInfo>();
    private static readonly ConcurrentDictionary<string, MethodProxyInfo> _methodProxies = new ConcurrentDictionary<string, MethodProxyInfo>();

    /// <summary>
    /// Parameters and ReturnType describe the target's signature. Method is set only for
    /// RegisterMethod entries, and GetTarget only for factory-based registrations.
    /// </summary>
    internal record MethodProxyInfo(IReverseProxy Proxy, Type[] Parameters, Type ReturnType, System.Delegate Method, Func<object> GetTarget);

    /// <summary>
    /// Service proxy.
    /// </summary>
    public class Proxy
    {

      /// <summary>
      /// Connection.
      /// </summary>
      public ICommConnection Connection { get; set; }
      /// <summary>
      /// Affects only Exec: when true, a void call is sent as a request and waits for the reply;
      /// when false, it is sent and forgotten.
      /// </summary>
      public bool EnsureExecution { get; set; }

      /// <summary>
      /// Binary Payload is prepared for transmission.
      /// </summary>
      public bool BinaryPayload { get; set; }
      /// <summary>
      /// When set, a disconnected async call first awaits this to obtain a connection; when null,
      /// that step is skipped.
      /// </summary>
      public Func<Task<ICommConnection>> GetConnectionAsync { get; set; } = null;

      /// <summary>
      /// Call timeout in milliseconds.(60 seconds by default)
      /// </summary>
      public int TimeoutMilliseconds { get; set; } = 60 * 1000;

      /// <summary>
      /// Returning true lets a disconnected call proceed and false makes it return a default
      /// result; a null delegate counts as true.
      /// </summary>
      public Func<bool> OnNoConnection { get; set; }

      public bool IsConnected => Connection?.DataLink?.IsConnected == true;

      public void SetParameterTypes(MethodInfo[] methods, string nameSpace)
      {
        // Keys are built exactly like the emitted methodKey. Two methods producing the same key
        // make ToDictionary throw, and a callId missing from the map throws when it is indexed.
        _methodParameters = new ReadOnlyDictionary<string, Type[]>(methods.Distinct().ToDictionary(m => nameSpace + "." + GetMethodNamePostfix(m), m => m.GetParameters()?.Select(i => i.ParameterType)?.ToArray()));
      }

      /// <summary>
      /// Issue request to other side with answer.
      /// </summary>
      /// <typeparam name="T">Result type.</typeparam>
      /// <param name="callId">Service id.</param>
      /// <param name="parameters">Function parameters.</param>
      /// <returns>Method result.</returns>
      public T Call<T>(string callId, params object[] parameters)
      {
        // When not connected, it blocks on the connect attempt. If the channel is still not
        // connected, it returns default(T), for example 0 for int or null for reference types.
        if (!IsConnected && !IsConnectedSyncWrapper())
        {
          return default;
        }

        var message = new RemoteCallMsg(callId, parameters, _methodParameters?[callId])
        {
          EnsureExecution = true,
          BinaryPayload = BinaryPayload,
          Properties = GetProperties()
        };
        // The send itself has no timeout; WaitForResult applies TimeoutMilliseconds.
        var result = WaitForResult(Connection.SendRequestAsync(message), callId);
        return (T)result.GetRemoteCallResult(typeof(T));
      }

      /// <summary>
      /// Issue request to other side without answer.
      /// </summary>
      /// <param name="callId">Service id.</param>
      /// <param name="parameters">Function parameters.</param>
      public Task NotifyAsync(string callId, params object[] parameters)
      {
        // Runs synchronously, including any blocking connect attempt, and returns an already
        // completed task.
        Notify(callId, parameters);
        return Task.CompletedTask;
      }

      /// <summary>
      /// Issue request to other side.
      /// </summary>
      /// <param name="callId">Service id.</param>
      /// <param name="parameters">Function parameters.</param>
      public async Task ExecAsync(string callId, params object[] parameters)
      {
        bool isConnected = IsConnected;
        // A channel that stays disconnected returns without sending. Otherwise the reply is
        // awaited and passed to GetRemoteCallResult, and the value is discarded.
        if (!isConnected)
        {
          isConnected = await IsConnectedAsync();
        }
        if (isConnected)
        {
          var result = await SendRequestAsync(callId, parameters);
          _ = result.GetRemoteCallResult(typeof(void));
        }
      }

      /// <summary>
      /// Issue request to other side.
      /// </summary>
      /// <typeparam name="T">Result type.</typeparam>
      /// <param name="callId">Service id.</param>
      /// <param name="parameters">Function parameters.</param>
      /// <returns>Method result.</returns>
      public async Task<T> CallAsync<T>(string callId, params object[] parameters)
      {
        bool isConnected = IsConnected;
        if (!isConnected)
        {
          isConnected = await IsConnectedAsync();
        }
        if (isConnected)
        {
          var message = await SendRequestAsync(callId, parameters);
          return (T)message.GetRemoteCallResult(typeof(T));
        }

        // Reached only when no connection could be obtained.
        return default;
      }

      /// <summary>
      /// Issue request to other side without answer.
      /// </summary>
      /// <param name="callId">Service id.</param>
      /// <param name="parameters">Function parameters.</param>
      public ValueTask ValueNotifyAsync(string callId, params object[] parameters)
      {
        Notify(callId, parameters);
        // The default ValueTask is already completed.
        return default;
      }

      /// <summary>
      /// Issue request to other side.
      /// </summary>
      /// <param name="callId">Service id.</param>
      /// <param name="parameters">Function parameters.</param>
      public async ValueTask ValueExecAsync(string callId, params object[] parameters)
      {
        await ExecAsync(callId, parameters);
      }

      /// <summary>
      /// Issue request to other side.
      /// </summary>
      /// <typeparam name="T">Result type.</typeparam>
      /// <param name="callId">Service id.</param>
      /// <param name="parameters">Function parameters.</param>
      /// <returns>Method result.</returns>
      public async ValueTask<T> ValueCallAsync<T>(string callId, params object[] parameters)
      {
        var result = await CallAsync<T>(callId, parameters);
        return result;
      }

      /// <summary>
      /// Force connect, SendRequestAsync does the actual connect
      /// </summary>
      /// <returns></returns>
      private async Task<bool> IsConnectedAsync()
      {
        // Connection is replaced with the awaited result even if that connection is not live; in
        // that case the code falls through to OnNoConnection.
        if (GetConnectionAsync?.Invoke() is Task<ICommConnection> getConnectionTask)
        {
          Connection = await getConnectionTask;
          if (IsConnected)
          {
            return true;
          }
        }

        return OnNoConnection is null || OnNoConnection();
      }

      private bool IsConnectedSyncWrapper()
      {
        try
        {
          // Blocks the calling thread until the async check finishes, then unwraps
          // AggregateException so callers see the original exception, for example the one thrown
          // by OnNoConnection.
          return IsConnectedAsync().Result;
        }
        catch (AggregateException ex)
        {
          throw ex.InnerException ?? ex;
        }
      }

      /// <summary>
      /// Wait and check result.
      /// </summary>
      /// <param name="resultTask">Task to wait.</param>
      /// <returns></returns>
      private Message WaitForResult(Task<Message> resultTask, string callId)
      {
        try
        {
          // Waits at most TimeoutMilliseconds (60000 by default). A null reply is treated the same
          // as a timeout.
          if (!resultTask.Wait(TimeoutMilliseconds) ||
              resultTask.Result == null)
          {
            throw new TimeoutException($"{Connection} timed out calling {callId}");
          }
          return resultTask.Result;
        }
        catch (AggregateException e)
        {
          throw e.InnerException ?? e;
        }
      }

      /// <summary>
      ///  Force to call async version of SendRequestAsync in ICommConnection class
      ///  here we should enforce async process  send request with call id and parameters to service
      ///  and wait for the result
      /// </summary>
      /// <param name="callId"></param>
      /// <param name="parameters"></param>
      /// <returns></returns>
      private async Task<Message> SendRequestAsync(string callId, params object[] parameters)
      {
        var message = new RemoteCallMsg(callId, parameters, _methodParameters?[callId])
        {
          EnsureExecution = true,
          BinaryPayload = BinaryPayload,
          Properties = GetProperties()
        };
        // The timeout is passed to the connection here, and a null reply becomes a
        // TimeoutException.
        return await Connection.SendRequestAsync(message, TimeoutMilliseconds) ??
          throw new TimeoutException($"{Connection} timed out calling {callId}");
      }

      private string GetProperties()
      {
        // Message.CurrentProperties is serialized with default options, not SerializerOptions, so
        // registered polymorphic converters do not apply to it.
        if (Message.CurrentProperties == null)
        {
          return null;
        }

        return JsonSerializer.Serialize(Message.CurrentProperties);
      }

      public void Exec(string callId, params object[] parameters)
      {
        if (!IsConnected && !IsConnectedSyncWrapper())
        {
          return;
        }

        var message = new RemoteCallMsg(callId, parameters, _methodParameters?[callId])
        {
          IsRequest = EnsureExecution,
          EnsureExecution = EnsureExecution,
          BinaryPayload = BinaryPayload,
          Properties = GetProperties()
        };
        // The waited path surfaces the reply through GetRemoteCallResult. The Send path returns at
        // once and never sees the outcome.
        if (EnsureExecution)
        {
          var result = WaitForResult(Connection.SendRequestAsync(message), callId);
          _ = result.GetRemoteCallResult(typeof(void));
        }
        else
        {
          Connection.Send(message);
        }
      }

      public void Notify(string callId, params object[] parameters)
      {
        // After a failed connect attempt the message is dropped without any error; when sent, it
        // is never a request and nothing waits for a reply.
        if (IsConnected || IsConnectedSyncWrapper())
        {
          var message = new RemoteCallMsg(callId, parameters, _methodParameters?[callId])
          {
            IsRequest = false,
            EnsureExecution = false,
            BinaryPayload = BinaryPayload,
            Properties = GetProperties()
          };
          Connection.Send(message);
        }
      }

      /// <summary>
      /// Null until SetParameterTypes runs; until then messages are built with null parameter
      /// types.
      /// </summary>
      private ReadOnlyDictionary<string, Type[]> _methodParameters;
    }

    private static bool IsPromise(Type type)
    {
      // Also true for Task<T>, since it derives from Task.
      return type == typeof(Task) || type.IsSubclassOf(typeof(Task));
    }

    private static ModuleBuilder CreateDynamicModule()
    {
      // Each call creates a new run-only dynamic assembly, so emitted types with the same name
      // live in separate assemblies.
      AssemblyBuilder asmBuilder = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("DratavoBinarySerializerBuilder"), AssemblyBuilderAccess.Run);
      return asmBuilder.DefineDynamicModule("DratavoBinarySerializerModule");
    }

    private static bool IsValuePromise(Type type)
    {
      // ValueTask<T> is a struct and not a subclass of ValueTask, so the generic type definition
      // is checked explicitly.
      return type == typeof(ValueTask) ||
             (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ValueTask<>));
    }
  }
}
