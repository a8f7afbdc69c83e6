/*
 * Serializes, deserializes and deep-clones values of T with Json.NET, all through one shared
 * settings object per T. Those settings embed type names where declared and actual types differ,
 * preserve object references, and send each error to HandleError, which logs it and marks it
 * handled. On reading, embedded type names are resolved through KnownTypesBinder, which admits
 * only T, common value types, generic collections of admitted types, and types from this assembly
 * or whose assembly or namespace name starts with "Dratavo".
 */
using System;
using System.Linq;
using System.Reflection;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Dratavo.IoT.NetStandardCommon
{
    public static class MessageSerializer<T>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        //data members missing from the payload shouldn't cause a failure, just don't set them.
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new KnownTypesBinder(),
            ContractResolver = new DefaultContractResolver() { IgnoreSerializableAttribute = false },
            Error = HandleError
        };

        public static string SerializeToJson(T o)
        {
            return JsonConvert.SerializeObject(o, Settings);
        }

        public static T DeserializeFromJson(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }

        public static T Clone(T original)
        {
            // The copy is a full JSON round trip; because member errors are marked handled, a
            // member that fails is left unset in the copy instead of raising an exception.
            return DeserializeFromJson(SerializeToJson(original));
        }

        private sealed class KnownTypesBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The resolved Type, not the raw name string, is checked, so the decision depends
                // on what the name actually loads.
                var type = base.BindToType(assemblyName, typeName);
                if (!IsAllowed(type))
                {
                    throw new JsonSerializationException("Type is not permitted: " + typeName);
                }
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    // Arrays are judged by their element type, recursively, so Foo[][] is admitted
                    // only if Foo is.
                    return IsAllowed(type.GetElementType());
                }
                if (type.IsGenericType && !type.IsGenericTypeDefinition)
                {
                    var definition = type.GetGenericTypeDefinition();
                    // List<Foo> passes the definition check by namespace and Nullable<int> by its
                    // own rule; any other generic definition must itself pass the check.
                    var definitionAllowed = definition == typeof(Nullable<>)
                        || definition.Namespace == "System.Collections.Generic"
                        || IsAllowed(definition);
                    // Every type argument must also pass, so Dictionary<string, Foo> needs both
                    // string and Foo admitted.
                    return definitionAllowed && type.GetGenericArguments().All(IsAllowed);
                }
                if (type == typeof(T) || type.IsPrimitive || type.IsEnum || type == typeof(string)
                    || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(DateTimeOffset)
                    || type == typeof(TimeSpan) || type == typeof(Guid))
                {
                    return true;
                }
                var assemblyName = type.Assembly.GetName().Name ?? string.Empty;
                // A type in the global namespace has a null Namespace; the empty string then fails
                // the prefix test.
                var typeNamespace = type.Namespace ?? string.Empty;
                return type.Assembly == typeof(MessageSerializer<T>).Assembly
                    || assemblyName.StartsWith("Dratavo", StringComparison.Ordinal)
                    || typeNamespace.StartsWith("Dratavo", StringComparison.Ordinal);
            }
        }

        private static void HandleError(object sender, ErrorEventArgs errorArgs)
        {
            // The Error event is raised again for each parent object as the failure bubbles up;
            // comparing against OriginalObject logs it only once, at the object where it occurred.
            if (errorArgs.CurrentObject == errorArgs.ErrorContext.OriginalObject)
            {
                Log.Warn("Json Serialization", errorArgs.ErrorContext.Error);
            }

            // Marking the error handled makes Json.NET skip the failing member and carry on, so
            // these calls do not throw for member-level errors.
            errorArgs.ErrorContext.Handled = true;
        }
    }
}
