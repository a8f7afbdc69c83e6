/*
 * Turns objects into a compact binary form on a DratavoStreamWriter and back from a
 * DratavoStreamReader by generating IL for each type on first use. The public entry points map a
 * type to its registered polymorphic base, then fetch from a shared cache three dynamic methods
 * for it: one that writes, one that fills an existing instance, and one that creates a new
 * instance. The emitters choose per type between custom serializers, the primitive table, struct
 * fields, MemoryStream blobs, collections and member-by-member objects. Nested reference members
 * call back into the public methods at run time. Polymorphic registrations are read at call time
 * and also while IL is emitted, so they must be made before a type is first used, or be followed
 * by ClearAll.
 */
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DataTypes.Serialization
{
    /// <summary>
    /// Provides static methods that can be used to serialize/deserialize an object into/from a stream.
    /// </summary>
    public static class DratavoBinarySerializer
    {
        /// <summary>
        /// Serialize a specified object into a stream.
        /// </summary>
        /// <param name="writer">the target stream</param>
        /// <param name="value">the specified object to be serialized</param>
        /// <param name="valueType">the type of the specified object</param>
        public static void Serialize(DratavoStreamWriter writer, object value, Type valueType)
        {
            // The serializer is chosen by the declared type after mapping it to a registered
            // polymorphic base, not by the runtime type of value, so the reading side must ask for
            // the same type. The serializer is generated before the writer is checked for null, so
            // generation errors such as a recursive type surface first.
            var (serialize, _, _) = SerializerCache(RetrieveBaseType(valueType));
            serialize(writer ?? throw new ArgumentNullException(nameof(writer)), value);
        }

        /// <summary>
        /// Serialize a specified object into a stream.
        /// </summary>
        /// <param name="writer">the target stream</param>
        /// <param name="value">the specified object to be serialized</param>
        public static void Serialize(DratavoStreamWriter writer, object value) => Serialize(writer, value, value?.GetType() ?? typeof(object));

        /// <summary>
        /// Serialize a specified object into a stream.
        /// </summary>
        /// <typeparam name="T">the object type</typeparam>
        /// <param name="writer">the target stream</param>
        /// <param name="value">the specified object to be serialized</param>
        public static void Serialize<T>(DratavoStreamWriter writer, T value) => Serialize(writer, value, typeof(T));

        /// <summary>
        /// De-serialize an object from a stream
        /// </summary>
        /// <param name="reader">the source stream</param>
        /// <param name="value">the object to be de-serialized from the stream</param>
        /// <param name="valueType">the type of the de-serialized object</param>
        public static void Deserialize(DratavoStreamReader reader, object value, Type valueType)
        {
            // Fills the existing instance rather than creating one. The generated body reads
            // nothing for value types, primitive-table types and types that cannot be serialized.
            // It leaves the instance untouched when the stream's presence flag is false.
            var (_, deserialize, _) = SerializerCache(RetrieveBaseType(valueType));
            deserialize(reader ?? throw new ArgumentNullException(nameof(reader)), value ?? throw new ArgumentNullException(nameof(value)));
        }

        /// <summary>
        /// De-serialize an object from a stream
        /// </summary>
        /// <param name="reader">the source stream</param>
        /// <param name="value">the object to be de-serialized from the stream</param>
        /// <exception cref="EndOfStreamException">the source stream doesn't have enough data</exception>
        public static void Deserialize(DratavoStreamReader reader, object value) => Deserialize(reader, value, value?.GetType());

        /// <summary>
        /// De-serialize an object from a stream
        /// </summary>
        /// <typeparam name="T">the object type</typeparam>
        /// <param name="reader">the source stream</param>
        /// <param name="value">the object to be de-serialized from the stream</param>
        /// <exception cref="EndOfStreamException">the source stream doesn't have enough data</exception>
        public static void Deserialize<T>(DratavoStreamReader reader, T value) where T : class => Deserialize(reader, value, typeof(T));

        /// <summary>
        /// De-serialize an object from a stream
        /// </summary>
        /// <param name="reader">the source reader</param>
        /// <param name="type">the type of the de-serialized object</param>
        /// <returns>The de-serialized object</returns>
        /// <exception cref="EndOfStreamException">the source stream doesn't have enough data</exception>
        public static object Deserialize(DratavoStreamReader reader, Type type)
        {
            // Uses the third delegate, which constructs the result. For a reference type whose
            // presence flag is false it returns null, and for a value type it returns the boxed
            // value.
            var (_, _, deserialize) = SerializerCache(RetrieveBaseType(type));
            return deserialize(reader ?? throw new ArgumentNullException(nameof(reader)));
        }

        /// <summary>
        /// De-serialize the object from the stream
        /// </summary>
        /// <param name="reader">the source reader</param>
        /// <typeparam name="T">the object type to be de-serialized</typeparam>
        /// <returns>The de-serialized object</returns>
        /// <exception cref="EndOfStreamException">the source stream doesn't have enough data</exception>
        public static T Deserialize<T>(DratavoStreamReader reader) => (T)Deserialize(reader, typeof(T));

        /// <summary>
        /// Serialize a specified object into a stream.
        /// </summary>
        /// <param name="writer">the target stream</param>
        /// <param name="value">the specified object to be serialized</param>
        public static void WriteObject(this DratavoStreamWriter writer, object value) => Serialize(writer, value);

        /// <summary>
        /// Serialize a specified object into a stream.
        /// </summary>
        /// <typeparam name="T">the object type</typeparam>
        /// <param name="writer">the target stream</param>
        /// <param name="value">the specified object to be serialized</param>
        public static void WriteObject<T>(this DratavoStreamWriter writer, T value) => Serialize(writer, value);

        /// <summary>
        /// De-serialize an object from a stream
        /// </summary>
        /// <param name="reader">the source stream</param>
        /// <param name="type">the type of the de-serialized object</param>
        /// <exception cref="EndOfStreamException">the source stream doesn't have enough data</exception>
        public static object ReadObject(this DratavoStreamReader reader, Type type) => Deserialize(reader, type);

        /// <summary>
        /// De-serialize an object from a stream
        /// </summary>
        /// <typeparam name="T">the object type</typeparam>
        /// <param name="reader">the source stream</param>
        /// <exception cref="EndOfStreamException">the source stream doesn't have enough data</exception>
        public static T ReadObject<T>(this DratavoStreamReader reader) => (T)Deserialize(reader, typeof(T));

        /// <summary>
        /// Register a polymorphic type
        /// </summary>
        /// <param name="type">The polymorphic type</param>
        public static void RegisterPolymorphicType(Type type) => _polymorphicTypes.Add(type);

        /// <summary>
        /// Clear the type cache and polymorphic types
        /// </summary>
        public static void ClearAll()
        {
            // Both collections are cleared together because generated serializers have polymorphic
            // decisions compiled into them. A registration change only takes effect for types
            // whose serializers are regenerated after this call.
            _cache.Clear();
            _polymorphicTypes.Clear();
        }
        #region Implementation
        /// <summary>
        /// Called from generated IL, which looks the method up by name through reflection, so its
        /// name and signature must stay as they are. When type is registered as polymorphic, it
        /// writes the assembly-qualified name of the runtime type. For a strict subclass it then
        /// hands the value to that subclass's own serializer and returns true. For an exact match
        /// it returns false after the name is written, and the generated base serializer goes on to
        /// write the members inline.
        /// </summary>
        [Obfuscation(Exclude = true)]
        internal static bool SerializePolymorphicType(DratavoStreamWriter writer, object value, Type type)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            if (value == null)
                throw new ArgumentNullException(nameof(value));

            if (IsPolymorphicType(type ?? throw new ArgumentNullException(nameof(type))))
            {
                // The name is written before the subclass check, so even an exact-type value
                // carries its name, which the reader needs to tell the two cases apart.
                var targetType = value.GetType();
                writer.Write(targetType.AssemblyQualifiedName);

                // IsSubclassOf is false for the type itself, so an instance of the exact
                // registered type falls through to the false return.
                if (targetType.IsSubclassOf(type))
                {
                    var (serialize, _, _) = SerializerCache(targetType);
                    serialize(writer, value);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counterpart of SerializePolymorphicType for creating a new instance, also found by name
        /// from generated IL. Reads the type name, resolves it with Type.GetType, and rejects names
        /// that do not resolve or that name neither the expected type nor a subclass. A subclass is
        /// built by its own creating delegate. Null means the name was the expected type itself,
        /// and the generated caller then constructs the object and reads the base members.
        /// </summary>
        [Obfuscation(Exclude = true)]
        internal static object DeserializePolymorphicType(DratavoStreamReader reader, Type type)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            if (IsPolymorphicType(type ?? throw new ArgumentNullException(nameof(type))))
            {
                var targetTypeName = reader.ReadDratavoString();
                var targetType = Type.GetType(targetTypeName) ?? throw new SerializationException($"Unknown target type {targetTypeName}");
                if (targetType != type && !targetType.IsSubclassOf(type))
                    throw new SerializationException($"Target type {targetTypeName} is not a {type}");

                if (targetType.IsSubclassOf(type))
                {
                    var (_, _, deserialize) = SerializerCache(targetType);
                    return deserialize(reader);
                }
            }

            // The generated caller treats null as "not handled here" and continues with the
            // expected type's own members.
            return null;
        }

        /// <summary>
        /// Same as the creating overload, but fills the supplied instance through the subclass's
        /// filling delegate and returns true. False tells the generated caller to fill the members
        /// of the expected type itself. The generated code pushes reader, type and value in that
        /// order to match this signature.
        /// </summary>
        [Obfuscation(Exclude = true)]
        internal static bool DeserializePolymorphicType(DratavoStreamReader reader, Type type, object value)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            if (value == null)
                throw new ArgumentNullException(nameof(value));

            if (IsPolymorphicType(type ?? throw new ArgumentNullException(nameof(type))))
            {
                var targetTypeName = reader.ReadDratavoString();
                var targetType = Type.GetType(targetTypeName) ?? throw new SerializationException($"Unknown target type {targetTypeName}");
                if (targetType != type && !targetType.IsSubclassOf(type))
                    throw new SerializationException($"Target type {targetTypeName} is not a {type}");

                if (targetType.IsSubclassOf(type))
                {
                    var (_, deserialize, _) = SerializerCache(targetType);
                    deserialize(reader, value);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Called from generated collection readers before anything is allocated: a count must lie
        /// between zero and the number of bytes left in the underlying stream. For example, with
        /// Position 10 and Length 14, a count of 4 passes, while a count of 5 or -1 throws
        /// SerializationException.
        /// </summary>
        [Obfuscation(Exclude = true)]
        internal static void CheckDataLength(DratavoStreamReader reader, int length)
        {
            var stream = reader.BaseStream;
            if (length < 0 || length > (int)(stream.Length - stream.Position))
                throw new SerializationException($"Data length {length} is out of stream range {stream.Position} of {stream.Length}");
        }

        /// <summary>
        /// Returns the three generated delegates for a type, keyed by the type's full name.
        /// GetOrAdd may run the factory more than once under contention, but only the stored Lazy
        /// is evaluated, and Lazy's default thread-safe mode builds the serializer at most once per
        /// key. If generation throws, Lazy caches that exception, so later calls for the same type
        /// rethrow it until ClearAll removes the entry.
        /// </summary>
        private static (SerializeDelegate, DeserializeDelegate, DeserializeDelegate2) SerializerCache(Type type)
        {
#pragma warning disable IDE0027 // Use expression body for accessors
            return _cache.GetOrAdd(type?.FullName ?? throw new ArgumentNullException(nameof(type)),
                                   t => new Lazy<(SerializeDelegate, DeserializeDelegate, DeserializeDelegate2)>(() => CreateSerializer(type))).Value;
#pragma warning restore IDE0027 // Use expression body for accessors
        }

        /// <summary>
        /// Shared by all threads. Entries are only removed all at once, by ClearAll.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Lazy<(SerializeDelegate, DeserializeDelegate, DeserializeDelegate2)>> _cache =
            new ConcurrentDictionary<string, Lazy<(SerializeDelegate, DeserializeDelegate, DeserializeDelegate2)>>();

        /// <summary>
        /// Types in this table are written and read by a single stream call with no leading
        /// presence flag, including the reference types string and byte[]. Enums are mapped to the
        /// entry of their underlying integer type. Each writer is looked up by its exact parameter
        /// type, so adding a type here needs matching Write and Read methods on the stream classes.
        /// </summary>
        private static readonly Dictionary<Type, (MethodInfo Reader, MethodInfo Writer)> PrimitiveSerializers =
            new Dictionary<Type, (MethodInfo, MethodInfo)>
            {
                { typeof(bool), (typeof(DratavoStreamReader).GetMethod(nameof(DratavoStreamReader.ReadBoolean)), typeof(DratavoStreamWriter).GetMethod(nameof(DratavoStreamWriter.Write), new[] { typeof(bool) })) },
                { typeof(byte), (typeof(DratavoStreamReader).GetMethod(nameof(DratavoStreamReader.ReadByte)), typeof(DratavoStreamWriter).GetMethod(nameof(DratavoStreamWriter.Write), new[] { typeof(byte) })) },
                { typeof(sbyte), (typeof(DratavoStreamReader).GetMethod(nameof(DratavoStreamReader.ReadSByte)), typeof(DratavoStreamWriter).GetMethod(nameof(DratavoStreamWriter.Write), new[] { typeof(sbyte) })) },
                { typeof(byte[]), (typeof(DratavoStreamReader).GetMethod(nameof(DratavoStreamReader.ReadBlob)), typeof(DratavoStreamWriter).GetMethod(nameof(DratavoStreamWriter.WriteBlob), new[] { typeof(byte[]) })) },
                { typeof(char), (typeof(DratavoStreamReader).GetMethod(nameof(DratavoStreamReader.ReadChar)), typeof(DratavoStreamWriter).GetMethod(nameof(DratavoStreamWriter.Write), new[] { typeof(char) })) },
                { typeof(double), (typeof(DratavoStreamReader).GetMethod(nameof(DratavoStreamReader.ReadDouble)), typeof(DratavoStreamWriter).GetMethod(nameof(DratavoStreamWriter.Write), new[] { typeof(double) })) },
                { typeof(float), (typeof(DratavoStreamReader).GetMethod(nameof(DratavoStreamReader.ReadSingle)), typeof(DratavoStreamWriter).GetMethod(nameof(DratavoStreamWriter.Write), new[] { typeof(float) })) },
                { typeof(short), (typeof(DratavoStreamReader).GetMethod(nameof(DratavoStreamReader.ReadInt16)), typeof(DratavoStreamWriter).GetMethod(nameof(DratavoStreamWriter.Write), new[] { typeof(short) })) },
                { typeof(int), (typeof(DratavoStreamReader).GetMethod(nameof(DratavoStreamReader.ReadInt32)), typeof(DratavoStreamWriter).GetMethod(nameof(DratavoStreamWriter.Write), new[] { typeof(int) })) },
                { typeof(long), (typeof(DratavoStreamReader).GetMethod(nameof(DratavoStreamReader.ReadInt64)), typeof(DratavoStreamWriter).GetMethod(nameof(DratavoStreamWriter.Write), new[] { typeof(long) })) },
                { typeof(string), (typeof(DratavoStreamReader).GetMethod(nameof(DratavoStreamReader.ReadDratavoString)), typeof(DratavoStreamWriter).GetMethod(nameof(DratavoStreamWriter.Write), new[] { typeof(string) })) },
                { typeof(ushort), (typeof(DratavoStreamReader).GetMethod(nameof(DratavoStreamReader.ReadUInt16)), typeof(DratavoStreamWriter).GetMethod(nameof(DratavoStreamWriter.Write), new[] { typeof(ushort) })) },
                { typeof(uint), (typeof(DratavoStreamReader).GetMethod(nameof(DratavoStreamReader.ReadUInt32)), typeof(DratavoStreamWriter).GetMethod(nameof(DratavoStreamWriter.Write), new[] { typeof(uint) })) },
                { typeof(ulong), (typeof(DratavoStreamReader).GetMethod(nameof(DratavoStreamReader.ReadUInt64)), typeof(DratavoStreamWriter).GetMethod(nameof(DratavoStreamWriter.Write), new[] { typeof(ulong) })) },
                { typeof(DateTime), (typeof(DratavoStreamReader).GetMethod(nameof(DratavoStreamReader.ReadDateTime)), typeof(DratavoStreamWriter).GetMethod(nameof(DratavoStreamWriter.Write), new[] { typeof(DateTime) })) },
                { typeof(Guid), (typeof(DratavoStreamReader).GetMethod(nameof(DratavoStreamReader.ReadGuid)), typeof(DratavoStreamWriter).GetMethod(nameof(DratavoStreamWriter.Write), new[] { typeof(Guid) })) },
                { typeof(DratavoKeyString), (typeof(DratavoStreamReader).GetMethod(nameof(DratavoStreamReader.ReadKeyString)), typeof(DratavoStreamWriter).GetMethod(nameof(DratavoStreamWriter.Write), new[] { typeof(DratavoKeyString) })) },
                { typeof(DateTimeOffset), (typeof(DratavoStreamReader).GetMethod(nameof(DratavoStreamReader.ReadDateTimeOffset)), typeof(DratavoStreamWriter).GetMethod(nameof(DratavoStreamWriter.Write), new[] { typeof(DateTimeOffset) })) },
                { typeof(TimeSpan), (typeof(DratavoStreamReader).GetMethod(nameof(DratavoStreamReader.ReadTimeSpan)), typeof(DratavoStreamWriter).GetMethod(nameof(DratavoStreamWriter.Write), new[] { typeof(TimeSpan) })) },
            };

        /// <summary>
        /// Registered base types for which a type name is written ahead of the data. It is
        /// consulted at call time by RetrieveBaseType and at IL-generation time by
        /// IsPolymorphicType.
        /// </summary>
        private static readonly HashSet<Type> _polymorphicTypes = new HashSet<Type>();

        /// <summary>
        /// Fills an already constructed instance passed as value.
        /// </summary>
        private delegate void DeserializeDelegate(DratavoStreamReader reader, object value);

        /// <summary>
        /// Creates and returns a new instance, or null for an absent reference.
        /// </summary>
        private delegate object DeserializeDelegate2(DratavoStreamReader reader);

        /// <summary>
        /// Writes value; for value types the generated body unboxes it to the cached type first.
        /// </summary>
        private delegate void SerializeDelegate(DratavoStreamWriter writer, object value);

        private static bool IsPolymorphicType(Type type) => _polymorphicTypes.Contains(type);

        /// <summary>
        /// Maps a type to the registered polymorphic type it equals or derives from, so that a
        /// derived instance is written through the base serializer together with its type name.
        /// When more than one registered type matches, such as both a base and a derived class,
        /// which one is returned depends on the set's enumeration order. Unregistered types come
        /// back unchanged.
        /// </summary>
        private static Type RetrieveBaseType(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            foreach (var tA in _polymorphicTypes)
            {
                if (tA == type || type.IsSubclassOf(tA))
                    return tA;
            }

            return type;
        }

        /// <summary>
        /// Walks the type graph depth-first, with parents holding only the current path, and throws
        /// when a type reappears on that path. For example, class Node with a Node Next property
        /// fails. So does Node holding a List&lt;Node&gt;, because the generic argument leads back
        /// to Node. Two members of the same type side by side pass, since each is removed from the
        /// path when its walk ends.
        /// </summary>
        private static void CheckRecursiveReference(Type type, HashSet<Type> parents)
        {
            // Types with a registered custom serializer are treated as leaves, so their members
            // are never walked.
            if (CustomSerializerManager.Contains(type))
                return;

            if (parents.Contains(type))
                throw new SerializationException($"Type {type} is recursively referenced");

            parents.Add(type);
            // For generic types only the type arguments are walked, not the members of the generic
            // type itself.
            if (type.IsGenericType)
            {
                foreach (var innerType in type.GetGenericArguments())
                {
                    CheckRecursiveReference(innerType, parents);
                }
            }
            else if (type.IsArray)
            {
                CheckRecursiveReference(type.GetElementType(), parents);
            }
            else if (!type.IsPrimitive && !type.IsEnum)
            {
                var innerTypes = new HashSet<Type>();
                var fieldOrProperties = VersionTolerantMembers(type, out var keyed);
                // Value types also contribute their public fields, matching what
                // SerializeMemberValue writes for structs.
                if (type.IsValueType && !type.IsPrimitive && !type.IsEnum)
                    fieldOrProperties = fieldOrProperties.Union(type.GetFields(BindingFlags.Instance | BindingFlags.Public));
                foreach (var member in fieldOrProperties)
                {
                    var memberType = (member as PropertyInfo)?.PropertyType ?? (member as FieldInfo)?.FieldType;
                    if (memberType != null)
                        innerTypes.Add(memberType);
                }

                foreach (var innerType in innerTypes)
                    CheckRecursiveReference(innerType, parents);
            }

            parents.Remove(type);
        }

        /// <summary>
        /// Selects and orders the members that make up an object's wire format. The serializer and
        /// deserializer both call it, so they agree on order. keyed tells the callers to write and
        /// expect an int key before each member.
        /// </summary>
        private static IEnumerable<MemberInfo> VersionTolerantMembers(Type type, out bool keyed)
        {
            var attribute = type.GetCustomAttribute<DratavoDataContractAttribute>(false);
            keyed = attribute?.SerializeKey == true;

            // BindingFlags.Default is zero, so inherited public members are included as well
            // unless the attribute asks for declared-only members or the type derives from
            // Message.
            var flags = (attribute?.DeclaredOnly == true || type.IsSubclassOf(typeof(Message)) ? BindingFlags.DeclaredOnly : BindingFlags.Default)
                        | BindingFlags.Instance | BindingFlags.Public;

            // The untagged mode orders by property name, so renaming or adding a property changes
            // the position of every member after it in the stream.
            if (!keyed && attribute?.DataMemberOnly != true)
            {
                // A property qualifies when it has a parameterless getter, a serializable type,
                // and either a public setter or a class type outside the primitive table; the
                // deserializer fills the latter in place through the getter.
                return type.GetProperties(flags)
                           .Where(p => p.CanRead && CanSerialize(p.PropertyType)
                                       && p.GetMethod.GetParameters().Length == 0
                                       && ((p.SetMethod?.IsPublic ?? false)
                                           || (p.PropertyType.IsClass && !PrimitiveSerializers.ContainsKey(p.PropertyType))))
                           .OrderBy(p => p.Name);
            }

            // In tagged mode only members marked with DratavoDataMemberAttribute are included,
            // ordered by key and then by name; a member with no key sorts last.
            return type.GetMembers(flags)
                       .Where(m => m.GetCustomAttribute<DratavoDataMemberAttribute>(false) != null)
                       .OrderBy(m => m.GetCustomAttribute<DratavoDataMemberAttribute>(false)?.Key ?? int.MaxValue)
                       .ThenBy(m => m.Name);
        }

        /// <summary>
        /// Collections pass even when they are interfaces such as IList&lt;T&gt;. Any other
        /// interface, Delegate and delegate types are excluded, and members of those types are
        /// skipped.
        /// </summary>
        private static bool CanSerialize(Type type)
        {
            return (IsCollection(type) || (!type.IsInterface && type != typeof(Delegate) && !type.IsSubclassOf(typeof(Delegate))));
        }

        /// <summary>
        /// True for anything implementing non-generic IEnumerable, which includes string; the
        /// generated bodies route string through the primitive table before the collection check.
        /// The interface IEnumerable itself lists no interfaces and so is not treated as a
        /// collection.
        /// </summary>
        private static bool IsCollection(Type type)
        {
            var interfaces = type.GetInterfaces();
            return interfaces != null && interfaces.Contains(typeof(System.Collections.IEnumerable));
        }

        /// <summary>
        /// Used only for keyed members, to decide whether a null check can skip them.
        /// </summary>
        private static bool IsPotentialNull(Type type) => type.IsClass || IsCollection(type);

        /// <summary>
        /// Returns the first DratavoCustomSerializerAttribute that names a serializer type, either
        /// on the member or on the type itself when a Type is passed. Attributes that carry only a
        /// ConditionalType are left to CheckFilteredValueInternal.
        /// </summary>
        private static Type GetCustomSerializer(MemberInfo info)
        {
            var attribute = info?.GetCustomAttributes<DratavoCustomSerializerAttribute>(false)?.Where(i => i.SerializerType != null).FirstOrDefault();
            return attribute?.SerializerType;
        }


        /// <summary>
        /// Builds the three dynamic methods for one type. The recursion check rejects
        /// self-referencing types before any IL is emitted.
        /// </summary>
        private static (SerializeDelegate, DeserializeDelegate, DeserializeDelegate2) CreateSerializer(Type type)
        {
            Log.Info($"DratavoBinarySerializer.CreateSerializer: {type}");
            CheckRecursiveReference(type, new HashSet<Type>());

            // Example: a nested type A.B+C gives the method names SerializeA_B_C, DeserializeA_B_C
            // and DeserializeA_B_C2.
            var typeName = type.FullName.Replace('.', '_').Replace('+', '_');
            // Each method is associated with this class's module. Argument 0 is the writer or
            // reader and argument 1 the object, which is what the Ldarg_0 and Ldarg_1 in all
            // emitters refer to.
            var serializeMethod = new DynamicMethod($"Serialize{typeName}", typeof(void), new[] { typeof(DratavoStreamWriter), typeof(object) }, typeof(DratavoBinarySerializer).Module);
            CreateSerializerBody(serializeMethod.GetILGenerator(), type);
            var deserializeMethod = new DynamicMethod($"Deserialize{typeName}", typeof(void), new[] { typeof(DratavoStreamReader), typeof(object) }, typeof(DratavoBinarySerializer).Module);
            CreateDeserializerBody1(deserializeMethod.GetILGenerator(), type);
            var deserialize2Method = new DynamicMethod($"Deserialize{typeName}2", typeof(object), new[] { typeof(DratavoStreamReader) }, typeof(DratavoBinarySerializer).Module);
            CreateDeserializerBody2(deserialize2Method.GetILGenerator(), type);

            return ((SerializeDelegate)serializeMethod.CreateDelegate(typeof(SerializeDelegate)),
                    (DeserializeDelegate)deserializeMethod.CreateDelegate(typeof(DeserializeDelegate)),
                    (DeserializeDelegate2)deserialize2Method.CreateDelegate(typeof(DeserializeDelegate2)));
        }

        /// <summary>
        /// Emits the writer with a fixed order of precedence: custom serializer, value type,
        /// primitive-table type, non-serializable type. Otherwise it writes a bool presence flag
        /// followed by polymorphic, MemoryStream, collection or member-by-member output. Example:
        /// an int[] holding 5 and 6 is written as true, 2, 5, 6, and a null reference of any such
        /// type as a single false.
        /// </summary>
        private static void CreateSerializerBody(ILGenerator gen, Type type)
        {
            // The value stays on the evaluation stack for whichever branch follows. Value types
            // are unboxed so the custom and struct paths get the typed value.
            gen.Emit(OpCodes.Ldarg_1);
            if (type.IsValueType)
                gen.Emit(OpCodes.Unbox_Any, type);
            // The type itself is passed as the MemberInfo, so a custom serializer attribute on the
            // type declaration, or a registration with CustomSerializerManager, replaces all
            // built-in handling.
            if (TryCustomSerializer(gen, type, type))
            {
                gen.Emit(OpCodes.Ret);
                return;
            }

            if (type.IsValueType)
            {
                SerializeMemberValue(gen, type);
                gen.Emit(OpCodes.Ret);
                return;
            }

            // Reference types in the primitive table, string and byte[], are written with no
            // presence flag, so their null handling is whatever the stream methods do.
            var isPrimitive = PrimitiveSerializers.ContainsKey(type);
            if (isPrimitive)
            {
                InternalSerializePrimitiveValue(gen, type);
                gen.Emit(OpCodes.Ret);
                return;
            }

            // Non-collection interfaces and delegates write nothing. The value is popped to keep
            // the stack balanced.
            if (!CanSerialize(type))
            {
                gen.Emit(OpCodes.Pop);
                gen.Emit(OpCodes.Ret);
                return;
            }

            var label2 = gen.DefineLabel();
            var label1 = gen.DefineLabel();
            // Comparing the reference unsigned-greater-than null yields 1 for a non-null value. A
            // null writes false and jumps to the end; anything else writes true and continues.
            gen.Emit(OpCodes.Ldnull);
            gen.Emit(OpCodes.Cgt_Un);
            gen.Emit(OpCodes.Brtrue_S, label1);
            gen.Emit(OpCodes.Ldarg_0);
            gen.Emit(OpCodes.Ldc_I4_0);
            gen.Emit(OpCodes.Callvirt, PrimitiveSerializers[typeof(bool)].Writer);
            gen.Emit(OpCodes.Br, label2);

            gen.MarkLabel(label1);
            gen.Emit(OpCodes.Ldarg_0);
            gen.Emit(OpCodes.Ldc_I4_1);
            gen.Emit(OpCodes.Callvirt, PrimitiveSerializers[typeof(bool)].Writer);

            // This check runs at generation time, so the type must already be registered when its
            // serializer is first built. A true result means the subclass serializer has written
            // everything, and the rest is skipped.
            if (IsPolymorphicType(type))
            {
                gen.Emit(OpCodes.Ldarg_0);
                gen.Emit(OpCodes.Ldarg_1);
                gen.Emit(OpCodes.Ldtoken, type);
                gen.Emit(OpCodes.Call, typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle), new[] { typeof(RuntimeTypeHandle) }));
                gen.Emit(OpCodes.Call, typeof(DratavoBinarySerializer).GetMethod(nameof(SerializePolymorphicType), BindingFlags.Static | BindingFlags.NonPublic));
                gen.Emit(OpCodes.Brtrue, label2);
            }

            // MemoryStream and its subclasses are written as one blob. Other collections need to
            // be arrays or generic types.
            if (type == typeof(MemoryStream) || type.IsSubclassOf(typeof(MemoryStream)))
            {
                CreateMemoryStreamSerializerByteArray(gen);
            }
            else if (IsCollection(type))
            {
                CreateCollectionSerializer(gen, type);
            }
            else
            {
                CreateDratavoObjectSerializerInternal(gen, type);
            }

            gen.MarkLabel(label2);
            gen.Emit(OpCodes.Ret);
        }

        /// <summary>
        /// Emits the filling delegate. It reads nothing for value types, primitive-table types and
        /// non-serializable types, since those cannot be filled in place. Otherwise it reads the
        /// presence flag and returns without changes when the flag is false.
        /// </summary>
        private static void CreateDeserializerBody1(ILGenerator gen, Type type)
        {
            var label2 = gen.DefineLabel();
            if (!CanSerialize(type) || type.IsValueType || PrimitiveSerializers.ContainsKey(type))
            {
                gen.Emit(OpCodes.Ret);
                return;
            }

            // Reads the presence flag written by CreateSerializerBody; a zero flag branches
            // straight to the return.
            MostPrimitiveDeserializer(gen, typeof(bool), fromMemoryStream: false);
            gen.Emit(OpCodes.Ldc_I4_0);
            gen.Emit(OpCodes.Ceq);
            gen.Emit(OpCodes.Brtrue, label2);
            // When the polymorphic helper reports true, the subclass has been filled and the
            // method returns. On false the stream held the exact type's name, and the members are
            // read below.
            if (IsPolymorphicType(type))
            {
                var label1 = gen.DefineLabel();
                gen.Emit(OpCodes.Ldarg_0);
                gen.Emit(OpCodes.Ldtoken, type);
                gen.Emit(OpCodes.Call, typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle), new[] { typeof(RuntimeTypeHandle) }));
                gen.Emit(OpCodes.Ldarg_1);
                gen.Emit(OpCodes.Call, typeof(DratavoBinarySerializer).GetMethod(nameof(DeserializePolymorphicType), BindingFlags.Static | BindingFlags.NonPublic, null,
                         new[] { typeof(DratavoStreamReader), typeof(Type), typeof(object) }, null));
                gen.Emit(OpCodes.Ldc_I4_0);
                gen.Emit(OpCodes.Ceq);
                gen.Emit(OpCodes.Brtrue_S, label1);
                gen.Emit(OpCodes.Br, label2);
                gen.MarkLabel(label1);
            }

            // The instance is pushed so each branch below fills it and leaves it on the stack. The
            // collection branch is told to reuse this instance rather than allocate one, so
            // Add-based collections receive the items on top of what they already hold.
            gen.Emit(OpCodes.Ldarg_1);
            if (type == typeof(MemoryStream) || type.IsSubclassOf(typeof(MemoryStream)))
            {
                CreateMemoryStreamDeserializerByteArray(gen);
            }
            else if (IsCollection(type))
            {
                CreateCollectionDeserializer(gen, type, true);
            }
            else
            {
                CreateDratavoObjectDeserializerInternal(gen, type);
            }

            // The filled instance is not a return value here, so it is popped before the shared
            // return.
            gen.Emit(OpCodes.Pop);
            gen.MarkLabel(label2);
            gen.Emit(OpCodes.Ret);
        }

        /// <summary>
        /// Emits the creating delegate, which mirrors CreateSerializerBody case for case so that
        /// each form is read exactly as it was written. Custom results and value types are boxed
        /// because the delegate returns object.
        /// </summary>
        private static void CreateDeserializerBody2(ILGenerator gen, Type type)
        {
            if (TryCustomDeserializer(gen, type, type))
            {
                if (type.IsValueType)
                    gen.Emit(OpCodes.Box, type);
                gen.Emit(OpCodes.Ret);
                return;
            }
            // Non-serializable types read nothing and yield null, matching the writer that wrote
            // nothing.
            if (!CanSerialize(type))
            {
                gen.Emit(OpCodes.Ldnull);
                gen.Emit(OpCodes.Ret);
                return;
            }
            if (type.IsValueType)
            {
                DeserializeMemberValue(gen, type, null, fromMemoryStream: false);
                gen.Emit(OpCodes.Box, type);
                gen.Emit(OpCodes.Ret);
                return;
            }
            // Primitive-table types are read directly with no presence flag, as they were written.
            var isPrimitive = PrimitiveSerializers.ContainsKey(type);
            if (isPrimitive)
            {
                MostPrimitiveDeserializer(gen, type, fromMemoryStream: false);
                gen.Emit(OpCodes.Ret);
                return;
            }

            var label2 = gen.DefineLabel();
            var label1 = gen.DefineLabel();
            // A zero flag pushes null and jumps to the shared return.
            MostPrimitiveDeserializer(gen, typeof(bool), fromMemoryStream: false);
            gen.Emit(OpCodes.Ldc_I4_0);
            gen.Emit(OpCodes.Ceq);
            gen.Emit(OpCodes.Brfalse, label2);
            gen.Emit(OpCodes.Ldnull);
            gen.Emit(OpCodes.Br, label1);
            gen.MarkLabel(label2);

            // A non-null result from the helper is a fully read subclass instance and is returned.
            // Null means the stream named the expected type itself, so construction falls through
            // to the code below.
            if (IsPolymorphicType(type))
            {
                var label3 = gen.DefineLabel();
                var local = gen.DeclareLocal(typeof(object));
                gen.Emit(OpCodes.Ldarg_0);
                gen.Emit(OpCodes.Ldtoken, type);
                gen.Emit(OpCodes.Call, typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle), new[] { typeof(RuntimeTypeHandle) }));
                gen.Emit(OpCodes.Call, typeof(DratavoBinarySerializer).GetMethod(nameof(DeserializePolymorphicType), BindingFlags.Static | BindingFlags.NonPublic, null,
                         new[] { typeof(DratavoStreamReader), typeof(Type) }, null));
                gen.Emit(OpCodes.Stloc_S, local);
                gen.Emit(OpCodes.Ldloc_S, local);
                gen.Emit(OpCodes.Ldnull);
                gen.Emit(OpCodes.Cgt_Un);
                gen.Emit(OpCodes.Brfalse_S, label3);
                gen.Emit(OpCodes.Ldloc_S, local);
                gen.Emit(OpCodes.Br, label1);
                gen.MarkLabel(label3);
            }

            // A new stream is created and the blob is written into it. Its Position is left at the
            // end of the data, so a caller must seek back before reading it.
            if (type == typeof(MemoryStream) || type.IsSubclassOf(typeof(MemoryStream)))
            {
                gen.Emit(OpCodes.Newobj, type.GetConstructor(BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null));
                CreateMemoryStreamDeserializerByteArray(gen);
            }
            else if (IsCollection(type))
            {
                CreateCollectionDeserializer(gen, type, false);
            }
            else
            {
                // A public parameterless constructor is required. Without one, the exception is
                // thrown while the serializer is being generated, which happens on first use of
                // the type.
                var ci = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
                if (ci == null)
                    throw new SerializationException($"Cannot instantiate type {type}");
                gen.Emit(OpCodes.Newobj, ci);
                CreateDratavoObjectDeserializerInternal(gen, type);
            }

            gen.MarkLabel(label1);
            gen.Emit(OpCodes.Ret);
        }

        /// <summary>
        /// Evaluates a member's conditional attributes against the object on the stack, which is
        /// consumed. Each conditional type is instantiated with Activator and its When is called.
        /// The first true result jumps past the check, and when every one returns false, control
        /// goes to skipLabel. With no conditionals nothing is skipped. The object is the containing
        /// instance, so on the reading side When sees only the members already read, which come
        /// earlier in the member order.
        /// </summary>
        private static void CheckFilteredValueInternal(ILGenerator gen, Type type, MemberInfo info, Label skipLabel)
        {
            var local = gen.DeclareLocal(type);
            var labelContinue = gen.DefineLabel();
            gen.Emit(OpCodes.Stloc_S, local);

            // When one or more IDratavoConditional types are present, the member is written and
            // read only when one of their When calls returns true; when none do, the member is
            // skipped.
            var conditionals = info?.GetCustomAttributes<DratavoCustomSerializerAttribute>(false)?.Where(i => i.ConditionalType != null);
            if (conditionals != null)
            {
                var conditionFound = false;
                foreach (var attribute in conditionals)
                {
                    conditionFound = true;
                    var conditionalType = attribute.ConditionalType;
                    // An open generic conditional is closed over the containing type, so
                    // IDratavoConditional<T>.When receives that type.
                    if (conditionalType.IsGenericType)
                        conditionalType = conditionalType.MakeGenericType(type);
                    gen.Emit(OpCodes.Ldtoken, conditionalType);
                    gen.Emit(OpCodes.Call, typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle), new[] { typeof(RuntimeTypeHandle) }));
                    gen.Emit(OpCodes.Call, typeof(Activator).GetMethod(nameof(Activator.CreateInstance), new[] { typeof(Type) }));
                    gen.Emit(OpCodes.Ldloc_S, local);
                    gen.Emit(OpCodes.Callvirt, typeof(IDratavoConditional<>).MakeGenericType(type).GetMethod("When"));
                    gen.Emit(OpCodes.Ldc_I4_0);
                    gen.Emit(OpCodes.Ceq);
                    gen.Emit(OpCodes.Brfalse_S, labelContinue);
                }

                if (conditionFound)
                    gen.Emit(OpCodes.Br, skipLabel);
            }

            gen.MarkLabel(labelContinue);
        }

        /// <summary>
        /// Emits a call to a custom serializer when one applies and returns true. The value on the
        /// stack is moved to a local so that the serializer instance can be pushed before it. A
        /// member-level attribute takes precedence over a registration in CustomSerializerManager.
        /// </summary>
        private static bool TryCustomSerializer(ILGenerator gen, Type type, MemberInfo info)
        {
            var local = gen.DeclareLocal(type);
            var serializerType = GetCustomSerializer(info);

            if (serializerType != null)
            {
                // For generic values, an open generic serializer is closed with the value's own
                // type arguments; for example, an open serializer S<> on a List<int> member
                // becomes S<int>.
                if (serializerType.IsGenericType && type.IsGenericType)
                    serializerType = serializerType.MakeGenericType(type.GetGenericArguments());
                gen.Emit(OpCodes.Stloc_S, local);
                // A new serializer instance is created with Activator on every write, so the
                // serializer type needs a public parameterless constructor.
                gen.Emit(OpCodes.Ldtoken, serializerType);
                gen.Emit(OpCodes.Call, typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle), new[] { typeof(RuntimeTypeHandle) }));
                gen.Emit(OpCodes.Call, typeof(Activator).GetMethod(nameof(Activator.CreateInstance), new[] { typeof(Type) }));
                gen.Emit(OpCodes.Ldarg_0);
                gen.Emit(OpCodes.Ldloc_S, local);
                gen.Emit(OpCodes.Callvirt, typeof(IDratavoCustomSerializer<>).MakeGenericType(type).GetMethod(nameof(IDratavoCustomSerializer<object>.Serialize)));
                return true;
            }

            // Registered serializers are fetched from CustomSerializerManager on each call rather
            // than created anew.
            if (CustomSerializerManager.Contains(type))
            {
                gen.Emit(OpCodes.Stloc_S, local);
                gen.Emit(OpCodes.Ldtoken, type);
                gen.Emit(OpCodes.Call, typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle), new[] { typeof(RuntimeTypeHandle) }));
                gen.Emit(OpCodes.Call, typeof(CustomSerializerManager).GetMethod(nameof(CustomSerializerManager.GetSerializer)));
                gen.Emit(OpCodes.Ldarg_0);
                gen.Emit(OpCodes.Ldloc_S, local);
                gen.Emit(OpCodes.Callvirt, typeof(IDratavoCustomSerializer<>).MakeGenericType(type).GetMethod(nameof(IDratavoCustomSerializer<object>.Serialize)));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reading counterpart of TryCustomSerializer. The custom Deserialize takes only the reader
        /// and leaves its result on the stack.
        /// </summary>
        private static bool TryCustomDeserializer(ILGenerator gen, Type type, MemberInfo memberInfo)
        {
            var serializerType = GetCustomSerializer(memberInfo);
            if (serializerType != null)
            {
                if (serializerType.IsGenericType && type.IsGenericType)
                    serializerType = serializerType.MakeGenericType(type.GetGenericArguments());

                gen.Emit(OpCodes.Ldtoken, serializerType);
                gen.Emit(OpCodes.Call, typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle), new[] { typeof(RuntimeTypeHandle) }));
                gen.Emit(OpCodes.Call, typeof(Activator).GetMethod(nameof(Activator.CreateInstance), new[] { typeof(Type) }));
                gen.Emit(OpCodes.Ldarg_0);
                gen.Emit(OpCodes.Callvirt, typeof(IDratavoCustomSerializer<>).MakeGenericType(type).GetMethod(nameof(IDratavoCustomSerializer<object>.Deserialize)));
                return true;
            }

            if (CustomSerializerManager.Contains(type))
            {
                gen.Emit(OpCodes.Ldtoken, type);
                gen.Emit(OpCodes.Call, typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle), new[] { typeof(RuntimeTypeHandle) }));
                gen.Emit(OpCodes.Call, typeof(CustomSerializerManager).GetMethod(nameof(CustomSerializerManager.GetSerializer)));
                gen.Emit(OpCodes.Ldarg_0);
                gen.Emit(OpCodes.Callvirt, typeof(IDratavoCustomSerializer<>).MakeGenericType(type).GetMethod(nameof(IDratavoCustomSerializer<object>.Deserialize)));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes bytes 0 to Length of the stream's internal buffer as one blob, regardless of
        /// Position. GetBuffer throws UnauthorizedAccessException for a MemoryStream whose buffer
        /// is not publicly visible, such as one built over an existing byte array with the plain
        /// constructor.
        /// </summary>
        private static void CreateMemoryStreamSerializerByteArray(ILGenerator gen)
        {
            gen.Emit(OpCodes.Ldarg_0);
            gen.Emit(OpCodes.Ldarg_1);
            var getBufferMethod = typeof(MemoryStream).GetMethod(nameof(MemoryStream.GetBuffer));
            var getLengthMethod = typeof(MemoryStream).GetProperty(nameof(MemoryStream.Length)).GetGetMethod();
            gen.Emit(OpCodes.Callvirt, getBufferMethod);
            gen.Emit(OpCodes.Ldc_I4_0);
            gen.Emit(OpCodes.Ldarg_1);
            gen.Emit(OpCodes.Callvirt, getLengthMethod);
            // Length is a long; it is narrowed to int for the blob call.
            gen.Emit(OpCodes.Conv_I4);
            gen.Emit(OpCodes.Callvirt, typeof(DratavoStreamWriter).GetMethod(nameof(DratavoStreamWriter.WriteBlob), new[] { typeof(byte[]), typeof(int), typeof(int) }));
        }

        /// <summary>
        /// Expects a MemoryStream on the stack. Reads a blob, writes it at the stream's current
        /// position, then leaves the same stream on the stack for the caller.
        /// </summary>
        private static void CreateMemoryStreamDeserializerByteArray(ILGenerator gen)
        {
            var local1 = gen.DeclareLocal(typeof(byte[]));
            var local2 = gen.DeclareLocal(typeof(MemoryStream));
            gen.Emit(OpCodes.Stloc_S, local2); //store the memory stream


            MostPrimitiveDeserializer(gen, typeof(byte[]), fromMemoryStream: false);
            gen.Emit(OpCodes.Stloc_S, local1); //store the value
            gen.Emit(OpCodes.Ldloc_S, local2); //push to evaluation stack

            gen.Emit(OpCodes.Ldloc_S, local1);
            gen.Emit(OpCodes.Ldc_I4_0);

            //memoryStream.write(value, 0, value.length);
            gen.Emit(OpCodes.Ldloc_S, local1);
            gen.Emit(OpCodes.Callvirt, typeof(byte[]).GetProperty(nameof(Array.Length)).GetGetMethod());
            gen.Emit(OpCodes.Callvirt, typeof(MemoryStream).GetMethod(nameof(Stream.Write), new[] { typeof(byte[]), typeof(int), typeof(int) }));

            //push the memory stream to evaluation stack
            gen.Emit(OpCodes.Ldloc_S, local2);
        }

        /// <summary>
        /// Emits the writer for arrays and generic collections. A generic IEnumerable&lt;T&gt; has
        /// no count, so each item is preceded by a true flag and the sequence ends with false;
        /// every other collection writes its count first. Example: an IEnumerable&lt;int&gt;
        /// yielding 5 and 6 writes true, 5, true, 6, false after the object's own presence flag.
        /// </summary>
        private static void CreateCollectionSerializer(ILGenerator gen, Type type)
        {
            if (!type.IsArray && !type.IsGenericType)
                throw new NotSupportedException("Doesn't support non-generic collection type: " + type.Name);

            // isFixedSize is true only for exactly IEnumerable<T>, the one case with no count to
            // write.
            var isFixedSize = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>);

            if (!isFixedSize)
            {
                // Arrays use Length and classes their own Count. Interface types such as IList<T>
                // declare Count on a base interface, so the lookup falls back to non-generic
                // ICollection.Count, which the runtime object must then implement.
                var getLengthMethod = (type.GetProperty(type.IsArray ? nameof(Array.Length) : nameof(System.Collections.ICollection.Count))
                                       ?? typeof(System.Collections.ICollection).GetProperty(nameof(System.Collections.ICollection.Count))).GetGetMethod();
                gen.Emit(OpCodes.Ldarg_0);
                gen.Emit(OpCodes.Ldarg_1);
                gen.Emit(OpCodes.Callvirt, getLengthMethod);
                gen.Emit(OpCodes.Callvirt, typeof(DratavoStreamWriter).GetMethod(nameof(DratavoStreamWriter.Write), new[] { typeof(int) }));
            }

            // Interface types do not declare GetEnumerator themselves, so the fallback uses
            // IEnumerable<T>, or IEnumerable<KeyValuePair<K,V>> for the dictionary interfaces. An
            // array's own GetEnumerator returns non-generic IEnumerator, whose Current is object.
            var getEnumeratorMethod = type.GetMethod(nameof(IEnumerable<object>.GetEnumerator))
                                      ?? (type.GetGenericTypeDefinition() == typeof(IDictionary<,>) || type.GetGenericTypeDefinition() == typeof(IReadOnlyDictionary<,>)
                                          ? typeof(IEnumerable<>).MakeGenericType(typeof(KeyValuePair<,>).MakeGenericType(type.GetGenericArguments())).GetMethod(nameof(IEnumerable<object>.GetEnumerator))
                                          : typeof(IEnumerable<>).MakeGenericType(type.GetGenericArguments()).GetMethod(nameof(IEnumerable<object>.GetEnumerator)));
            var getCurrentMethod = getEnumeratorMethod.ReturnType.GetProperty(nameof(IEnumerator<object>.Current)).GetGetMethod();
            // An IEnumerator<T> return type declares MoveNext on non-generic IEnumerator, hence
            // the fallback.
            var moveNextMethod = getEnumeratorMethod.ReturnType.GetMethod(nameof(IEnumerator<object>.MoveNext))
                                 ?? typeof(System.Collections.IEnumerator).GetMethod(nameof(IEnumerator<object>.MoveNext));

            var enumeratorLocal = gen.DeclareLocal(getEnumeratorMethod.ReturnType);
            gen.Emit(OpCodes.Ldarg_1);
            gen.Emit(OpCodes.Callvirt, getEnumeratorMethod);
            gen.Emit(OpCodes.Stloc_S, enumeratorLocal);
            // Enumerators whose type implements IDisposable are disposed in a finally block, as a
            // foreach would do. The non-generic IEnumerator returned for arrays does not declare
            // IDisposable, so arrays get no such block.
            var disposable = getEnumeratorMethod.ReturnType.GetInterface(nameof(IDisposable)) != null;
            if (disposable)
                gen.BeginExceptionBlock();

            var doneLabel = gen.DefineLabel();
            var loopStartLabel = gen.DefineLabel();
            gen.MarkLabel(loopStartLabel);
            // Struct enumerators such as List<T>.Enumerator are called through their address, so
            // MoveNext and Current act on the local itself rather than on a copy.
            if (getEnumeratorMethod.ReturnType.IsValueType)
                gen.Emit(OpCodes.Ldloca_S, enumeratorLocal);
            else
                gen.Emit(OpCodes.Ldloc_S, enumeratorLocal);
            gen.Emit(OpCodes.Callvirt, moveNextMethod);
            gen.Emit(OpCodes.Brfalse, doneLabel);

            if (isFixedSize)
            {
                gen.Emit(OpCodes.Ldarg_0);
                gen.Emit(OpCodes.Ldc_I4_1);
                gen.Emit(OpCodes.Callvirt, PrimitiveSerializers[typeof(bool)].Writer);
            }

            if (getEnumeratorMethod.ReturnType.IsValueType)
                gen.Emit(OpCodes.Ldloca_S, enumeratorLocal);
            else
                gen.Emit(OpCodes.Ldloc_S, enumeratorLocal);
            gen.Emit(OpCodes.Callvirt, getCurrentMethod);
            var valueType = getCurrentMethod.ReturnType;
            // Array items come back as object and are unboxed to the element type; for reference
            // elements unbox.any acts as a cast.
            if (valueType == typeof(object) && type.IsArray)
            {
                valueType = type.GetElementType();
                gen.Emit(OpCodes.Unbox_Any, valueType);
            }

            // Items are written with no member info, so only type-level custom serializers apply
            // to them. Reference items go through Serialize at run time, and each carries its own
            // presence flag.
            SerializeMemberValue(gen, valueType);
            gen.Emit(OpCodes.Br, loopStartLabel);

            gen.MarkLabel(doneLabel);
            if (isFixedSize)
            {
                gen.Emit(OpCodes.Ldarg_0);
                gen.Emit(OpCodes.Ldc_I4_0);
                gen.Emit(OpCodes.Callvirt, PrimitiveSerializers[typeof(bool)].Writer);
            }

            if (disposable)
            {
                gen.BeginFinallyBlock();
                // Constrained lets Dispose be called on a struct enumerator in place, without
                // boxing a copy.
                if (getEnumeratorMethod.ReturnType.IsValueType)
                {
                    gen.Emit(OpCodes.Ldloca_S, enumeratorLocal);
                    gen.Emit(OpCodes.Constrained, getEnumeratorMethod.ReturnType);
                }
                else
                    gen.Emit(OpCodes.Ldloc_S, enumeratorLocal);
                gen.Emit(OpCodes.Callvirt, typeof(IDisposable).GetMethod(nameof(IDisposable.Dispose)));
                gen.EndExceptionBlock();
            }
        }

        /// <summary>
        /// Emits the reader for collections and leaves the collection on the stack. When
        /// fromMemoryStream is true, the collection is already on the stack and is filled;
        /// otherwise a new array of the read count or a new collection is created. Counted
        /// collections loop until the index reaches the count, while IEnumerable&lt;T&gt; loops as
        /// long as the per-item flag, read with ReadByte, is nonzero.
        /// </summary>
        private static void CreateCollectionDeserializer(ILGenerator gen, Type type, bool fromMemoryStream)
        {
            var collectionLocal = gen.DeclareLocal(type);
            var itemCountLocal = gen.DeclareLocal(typeof(int));
            var itemIndexLocal = gen.DeclareLocal(typeof(int));
            var moreItemLabel = gen.DefineLabel();
            var condLabel = gen.DefineLabel();

            var isFixedSize = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>);
            if (!isFixedSize)
            {
                gen.Emit(OpCodes.Ldarg_0);
                gen.Emit(OpCodes.Callvirt, typeof(DratavoStreamReader).GetMethod(nameof(DratavoStreamReader.ReadInt32)));
                gen.Emit(OpCodes.Stloc_S, itemCountLocal);

                //before we allocate the memory, we need to check the size of item count
                //each member may take at least 1 byte to index the next item buffer, so we verify the stream has sufficient remain bytes
                gen.Emit(OpCodes.Ldarg_0);
                gen.Emit(OpCodes.Ldloc_S, itemCountLocal);
                gen.Emit(OpCodes.Call, typeof(DratavoBinarySerializer).GetMethod(nameof(CheckDataLength), BindingFlags.Static | BindingFlags.NonPublic));
            }

            if (!fromMemoryStream)
            {
                if (type.IsArray)
                {
                    gen.Emit(OpCodes.Ldloc_S, itemCountLocal);
                    gen.Emit(OpCodes.Newarr, type.GetElementType());
                }
                else
                {
                    // Interface types have no constructor. IDictionary<,> and
                    // IReadOnlyDictionary<,> get a Dictionary<,>, and other generic interfaces,
                    // including IEnumerable<T>, get a List<T>.
                    var ci = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null)
                             ?? (type.GetGenericTypeDefinition() == typeof(IDictionary<,>) || type.GetGenericTypeDefinition() == typeof(IReadOnlyDictionary<,>)
                                 ? typeof(Dictionary<,>).MakeGenericType(type.GetGenericArguments()).GetConstructor(BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null)
                                 : typeof(List<>).MakeGenericType(type.GetGenericArguments()).GetConstructor(BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null));
                    gen.Emit(OpCodes.Newobj, ci);
                }
            }

            if (!isFixedSize)
            {
                gen.Emit(OpCodes.Ldc_I4_0);
                gen.Emit(OpCodes.Stloc_S, itemIndexLocal);
            }

            gen.Emit(OpCodes.Stloc_S, collectionLocal);

            gen.Emit(OpCodes.Br, condLabel);

            gen.MarkLabel(moreItemLabel);
            gen.Emit(OpCodes.Ldloc_S, collectionLocal);
            if (type.IsArray)
            {
                var itemType = type.GetElementType();
                gen.Emit(OpCodes.Ldloc_S, itemIndexLocal);

                // Array items are read by type, without member info, and stored at the current
                // index. Enum elements use the underlying type for Stelem.
                DeserializeMemberValue(gen, itemType, null, fromMemoryStream: false);
                if (itemType.IsEnum)
                    itemType = itemType.GetEnumUnderlyingType();
                gen.Emit(OpCodes.Stelem, itemType);
            }
            else
            {
                MethodInfo m;
                // LinkedList, Queue and Stack have no Add, so their own append method is used.
                // Everything else uses Add, falling back to ICollection<T>.Add, or
                // ICollection<KeyValuePair<K,V>>.Add for the dictionary interfaces.
                if (type.GetGenericTypeDefinition() == typeof(LinkedList<>))
                    m = type.GetMethod(nameof(LinkedList<object>.AddLast), type.GetGenericArguments());
                else if (type.GetGenericTypeDefinition() == typeof(Queue<>))
                    m = type.GetMethod(nameof(Queue<object>.Enqueue), type.GetGenericArguments());
                else if (type.GetGenericTypeDefinition() == typeof(Stack<>))
                    m = type.GetMethod(nameof(Stack<object>.Push), type.GetGenericArguments());
                else
                    m = type.GetMethod(nameof(ICollection<object>.Add))
                        ?? (type.GetGenericTypeDefinition() == typeof(IDictionary<,>) || type.GetGenericTypeDefinition() == typeof(IReadOnlyDictionary<,>) ?
                            typeof(ICollection<>).MakeGenericType(typeof(KeyValuePair<,>).MakeGenericType(type.GetGenericArguments())).GetMethod(nameof(IDictionary<object, object>.Add))
                            : typeof(ICollection<>).MakeGenericType(type.GetGenericArguments()).GetMethod(nameof(ICollection<object>.Add)));

                // One value is read per parameter of the chosen method, in parameter order, so a
                // two-argument Add such as Dictionary's reads a key and then a value for each
                // item.
                var parameters = m.GetParameters() ?? Array.Empty<ParameterInfo>();
                for (var i = 0; i < parameters.Length; i++)
                {
                    DeserializeMemberValue(gen, parameters[i].ParameterType, null, fromMemoryStream: false);
                }

                gen.Emit(OpCodes.Callvirt, m);
                // Add methods that return a result, such as HashSet<T>.Add returning bool, have
                // that result popped.
                if (m.ReturnType != typeof(void))
                    gen.Emit(OpCodes.Pop);
            }

            if (!isFixedSize)
            {
                gen.Emit(OpCodes.Ldloc_S, itemIndexLocal);
                gen.Emit(OpCodes.Ldc_I4_1);
                gen.Emit(OpCodes.Add);
                gen.Emit(OpCodes.Stloc_S, itemIndexLocal);
            }

            gen.MarkLabel(condLabel);
            if (!isFixedSize)
            {
                gen.Emit(OpCodes.Ldloc_S, itemIndexLocal);
                gen.Emit(OpCodes.Ldloc_S, itemCountLocal);
                gen.Emit(OpCodes.Clt);
            }
            else
            {
                // Reads the continuation flag written before each IEnumerable<T> item; the
                // terminating false ends the loop.
                gen.Emit(OpCodes.Ldarg_0);
                gen.Emit(OpCodes.Callvirt, typeof(DratavoStreamReader).GetMethod(nameof(DratavoStreamReader.ReadByte)));
            }

            gen.Emit(OpCodes.Brtrue, moreItemLabel);
            if (!type.IsArray && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Stack<>))
            {
                // Stack items are written top-first, so the items just pushed are popped into an
                // array and pushed back to restore the original order.
                var stackItemType = type.GetGenericArguments()[0];
                var stackItemsLocal = gen.DeclareLocal(stackItemType.MakeArrayType());
                var popLabel = gen.DefineLabel();
                var popCondLabel = gen.DefineLabel();
                var pushLabel = gen.DefineLabel();
                var pushCondLabel = gen.DefineLabel();
                // Example: a stack with 3 on top is written 3, 2, 1. Pushing in read order leaves
                // 1 on top. Popping into the array gives 1, 2, 3, and pushing those back restores
                // 3 on top.
                gen.Emit(OpCodes.Ldloc_S, itemCountLocal);
                gen.Emit(OpCodes.Newarr, stackItemType);
                gen.Emit(OpCodes.Stloc_S, stackItemsLocal);
                gen.Emit(OpCodes.Ldc_I4_0);
                gen.Emit(OpCodes.Stloc_S, itemIndexLocal);
                gen.Emit(OpCodes.Br, popCondLabel);
                gen.MarkLabel(popLabel);
                gen.Emit(OpCodes.Ldloc_S, stackItemsLocal);
                gen.Emit(OpCodes.Ldloc_S, itemIndexLocal);
                gen.Emit(OpCodes.Ldloc_S, collectionLocal);
                gen.Emit(OpCodes.Callvirt, type.GetMethod(nameof(Stack<object>.Pop), Type.EmptyTypes));
                gen.Emit(OpCodes.Stelem, stackItemType);
                gen.Emit(OpCodes.Ldloc_S, itemIndexLocal);
                gen.Emit(OpCodes.Ldc_I4_1);
                gen.Emit(OpCodes.Add);
                gen.Emit(OpCodes.Stloc_S, itemIndexLocal);
                gen.MarkLabel(popCondLabel);
                gen.Emit(OpCodes.Ldloc_S, itemIndexLocal);
                gen.Emit(OpCodes.Ldloc_S, itemCountLocal);
                gen.Emit(OpCodes.Blt, popLabel);
                gen.Emit(OpCodes.Ldc_I4_0);
                gen.Emit(OpCodes.Stloc_S, itemIndexLocal);
                gen.Emit(OpCodes.Br, pushCondLabel);
                gen.MarkLabel(pushLabel);
                gen.Emit(OpCodes.Ldloc_S, collectionLocal);
                gen.Emit(OpCodes.Ldloc_S, stackItemsLocal);
                gen.Emit(OpCodes.Ldloc_S, itemIndexLocal);
                gen.Emit(OpCodes.Ldelem, stackItemType);
                gen.Emit(OpCodes.Callvirt, type.GetMethod(nameof(Stack<object>.Push), type.GetGenericArguments()));
                gen.Emit(OpCodes.Ldloc_S, itemIndexLocal);
                gen.Emit(OpCodes.Ldc_I4_1);
                gen.Emit(OpCodes.Add);
                gen.Emit(OpCodes.Stloc_S, itemIndexLocal);
                gen.MarkLabel(pushCondLabel);
                gen.Emit(OpCodes.Ldloc_S, itemIndexLocal);
                gen.Emit(OpCodes.Ldloc_S, itemCountLocal);
                gen.Emit(OpCodes.Blt, pushLabel);
            }

            // The collection is left on the stack for the caller to store, return or pop.
            gen.Emit(OpCodes.Ldloc_S, collectionLocal);
        }

        /// <summary>
        /// Writes each member from VersionTolerantMembers in order. CheckFilteredValueInternal may
        /// skip the member first; otherwise the property or field is read into a local that both
        /// the keyed checks and the final write use.
        /// </summary>
        private static void CreateDratavoObjectSerializerInternal(ILGenerator gen, Type type)
        {
            var members = VersionTolerantMembers(type, out var keyed);
            foreach (var member in members)
            {
                var labelMember = gen.DefineLabel();
                gen.Emit(OpCodes.Ldarg_1);
                CheckFilteredValueInternal(gen, type, member, labelMember);

                gen.Emit(OpCodes.Ldarg_1);
                Type memberType;
                if (member is PropertyInfo prop)
                {
                    memberType = prop.PropertyType;
                    gen.Emit(OpCodes.Callvirt, prop.GetMethod);
                }
                else if (member is FieldInfo field)
                {
                    memberType = field.FieldType;
                    gen.Emit(OpCodes.Ldfld, field);
                }
                else continue;
                var memberValueLocal = gen.DeclareLocal(memberType);
                gen.Emit(OpCodes.Stloc_S, memberValueLocal);

                // In keyed mode a member is written as its int key followed by its value. A member
                // whose value is null, numerically zero or false is left out, so the reader sees
                // only the present keys, in ascending order.
                if (keyed)
                {
                    var memberKey = member.GetCustomAttribute<DratavoDataMemberAttribute>(false)?.Key;
                    if (memberKey == null || memberKey < 0 || memberKey == int.MaxValue)
                        continue;

                    if (memberType == typeof(float))
                    {
                        gen.Emit(OpCodes.Ldloc_S, memberValueLocal);
                        gen.Emit(OpCodes.Ldc_R4, 0.0);
                        gen.Emit(OpCodes.Ceq);
                        gen.Emit(OpCodes.Brtrue, labelMember);
                    }
                    else if (memberType == typeof(double))
                    {
                        // A double equal to zero, including negative zero, which ceq treats as
                        // equal, is not written.
                        gen.Emit(OpCodes.Ldloc_S, memberValueLocal);
                        gen.Emit(OpCodes.Ldc_R8, 0.0);
                        gen.Emit(OpCodes.Ceq);
                        gen.Emit(OpCodes.Brtrue, labelMember);
                    }
                    else if (IsPotentialNull(memberType) || memberType.IsPrimitive)
                    {
                        // cgt.un against null is true for a non-null reference or a nonzero
                        // integer, so null references, zero numbers and false are not written. A
                        // value such as -1 still counts as nonzero under the unsigned compare.
                        gen.Emit(OpCodes.Ldloc_S, memberValueLocal);
                        gen.Emit(OpCodes.Ldnull);
                        gen.Emit(OpCodes.Cgt_Un);
                        gen.Emit(OpCodes.Brfalse, labelMember);
                    }

                    // The key is written only after the checks above pass, so a skipped member
                    // leaves no key behind.
                    gen.Emit(OpCodes.Ldarg_0);
                    gen.Emit(OpCodes.Ldc_I4, memberKey.Value);
                    gen.Emit(OpCodes.Callvirt, PrimitiveSerializers[typeof(int)].Writer);
                }

                gen.Emit(OpCodes.Ldloc_S, memberValueLocal);
                SerializeMemberValue(gen, memberType, member);
                gen.MarkLabel(labelMember);
            }
        }

        /// <summary>
        /// Reads members into the object on the stack and leaves that object on the stack. In keyed
        /// mode keyLocal holds the last key read. labelUnknwonMemberLocal records that this key was
        /// not consumed by the previous member, so the next member compares it instead of reading
        /// another key.
        /// </summary>
        private static void CreateDratavoObjectDeserializerInternal(ILGenerator gen, Type type)
        {
            var members = VersionTolerantMembers(type, out var keyed);
            var labelEnd = gen.DefineLabel();
            var objLocal = gen.DeclareLocal(type);
            var keyLocal = gen.DeclareLocal(typeof(int));
            var labelUnknwonMemberLocal = gen.DeclareLocal(typeof(bool));

            // objLocal takes the instance off the stack. labelUnknwonMemberLocal starts false, so
            // the first keyed member reads a key.
            gen.Emit(OpCodes.Stloc_S, objLocal);
            gen.Emit(OpCodes.Ldc_I4_0);
            gen.Emit(OpCodes.Stloc_S, labelUnknwonMemberLocal);

            foreach (var member in members)
            {
                var labelSkipMember = gen.DefineLabel();
                var labelMemberProcessed = gen.DefineLabel();
                var labelMemberNext = gen.DefineLabel();

                if (keyed)
                {
                    var memberKey = member.GetCustomAttribute<DratavoDataMemberAttribute>(false)?.Key;
                    if (memberKey == null || memberKey < 0 || memberKey == int.MaxValue)
                        continue;

                    //before first getting the key, we need to check if there's previous unknown member, skip it
                    gen.Emit(OpCodes.Ldloc, labelUnknwonMemberLocal);
                    gen.Emit(OpCodes.Ldc_I4_0);
                    gen.Emit(OpCodes.Ceq);
                    gen.Emit(OpCodes.Brfalse_S, labelSkipMember);
                    MostPrimitiveDeserializer(gen, typeof(int), fromMemoryStream: false);
                    gen.Emit(OpCodes.Stloc, keyLocal);

                    // A key equal to this member's key leads to reading the value. A key smaller
                    // than it can match no later member, since members are ordered by key, so
                    // reading ends. A larger key means this member is absent. Example: for members
                    // 1, 2, 3 and a stream holding keys 1 and 3, member 1 reads its value, member
                    // 2 reads key 3 and keeps it, and member 3 matches it.
                    gen.MarkLabel(labelSkipMember);
                    gen.Emit(OpCodes.Ldloc, keyLocal);
                    gen.Emit(OpCodes.Ldc_I4, memberKey.Value);
                    gen.Emit(OpCodes.Ceq);
                    gen.Emit(OpCodes.Brtrue_S, labelMemberNext);
                    gen.Emit(OpCodes.Ldloc, keyLocal);
                    gen.Emit(OpCodes.Ldc_I4, memberKey.Value);
                    gen.Emit(OpCodes.Clt);
                    gen.Emit(OpCodes.Brtrue, labelEnd);
                    // The key is larger, so this member is absent. The flag tells the next member
                    // to reuse keyLocal, and the value-reading code is jumped over.
                    gen.Emit(OpCodes.Ldc_I4_1);
                    gen.Emit(OpCodes.Stloc, labelUnknwonMemberLocal);
                    gen.Emit(OpCodes.Br, labelMemberProcessed);
                }
                else
                {
                    // Untagged members may be filtered out by a conditional evaluated on the
                    // partly filled object.
                    gen.Emit(OpCodes.Ldloc, objLocal);
                    CheckFilteredValueInternal(gen, type, member, labelMemberProcessed);
                }

                // A matched key clears the pending flag, so the next member reads a fresh key.
                gen.MarkLabel(labelMemberNext);
                gen.Emit(OpCodes.Ldc_I4_0);
                gen.Emit(OpCodes.Stloc, labelUnknwonMemberLocal);

                if (member is PropertyInfo prop)
                {
                    gen.Emit(OpCodes.Ldloc, objLocal);
                    // Without a public setter, the current value from the getter is filled in
                    // place through the public Deserialize overload. Such a property must
                    // therefore be non-null after construction, or that call throws
                    // ArgumentNullException.
                    if (!(prop.SetMethod?.IsPublic ?? false))
                    {
                        gen.Emit(OpCodes.Callvirt, prop.GetMethod);
                        DeserializeMemberValue(gen, prop.PropertyType, member, fromMemoryStream: true);
                        gen.Emit(OpCodes.Pop);
                    }
                    else
                    {
                        DeserializeMemberValue(gen, prop.PropertyType, member, fromMemoryStream: false);
                        gen.Emit(OpCodes.Callvirt, prop.SetMethod);
                    }
                }
                else if (member is FieldInfo field)
                {
                    gen.Emit(OpCodes.Ldloc, objLocal);
                    DeserializeMemberValue(gen, field.FieldType, member, fromMemoryStream: false);
                    gen.Emit(OpCodes.Stfld, field);
                }

                gen.MarkLabel(labelMemberProcessed);

                // After each keyed member, reading stops once the underlying stream's Position
                // reaches its Length. Members whose keys never appear keep their constructed
                // values.
                if (keyed)
                {
                    gen.Emit(OpCodes.Ldarg_0);
                    gen.Emit(OpCodes.Callvirt, typeof(System.IO.BinaryReader).GetProperty(nameof(System.IO.BinaryReader.BaseStream)).GetGetMethod());
                    gen.Emit(OpCodes.Callvirt, typeof(System.IO.Stream).GetProperty(nameof(System.IO.Stream.Position)).GetGetMethod());
                    gen.Emit(OpCodes.Ldarg_0);
                    gen.Emit(OpCodes.Callvirt, typeof(System.IO.BinaryReader).GetProperty(nameof(System.IO.BinaryReader.BaseStream)).GetGetMethod());
                    gen.Emit(OpCodes.Callvirt, typeof(System.IO.Stream).GetProperty(nameof(System.IO.Stream.Length)).GetGetMethod());
                    gen.Emit(OpCodes.Clt);
                    gen.Emit(OpCodes.Brfalse, labelEnd);
                }
            }

            // Every exit jumps here, leaving the object on the stack for the caller to return or
            // pop.
            gen.MarkLabel(labelEnd);
            gen.Emit(OpCodes.Ldloc_S, objLocal);
        }

        /// <summary>
        /// Writes a scalar, an enum or a nested reference from the stack. Enums are written as
        /// their underlying integer. Types outside the table go to the public Serialize with the
        /// static type, so a nested object's serializer is generated on its first run, its
        /// polymorphic base is resolved there, and it writes its own presence flag.
        /// </summary>
        private static void InternalSerializePrimitiveValue(ILGenerator gen, Type type)
        {
            var local = gen.DeclareLocal(type);
            gen.Emit(OpCodes.Stloc_S, local);
            if (type.IsEnum)
                type = type.GetEnumUnderlyingType();

            if (PrimitiveSerializers.TryGetValue(type, out var serializers))
            {
                gen.Emit(OpCodes.Ldarg_0);
                gen.Emit(OpCodes.Ldloc_S, local);
                gen.Emit(OpCodes.Callvirt, serializers.Writer);
                return;
            }

            gen.Emit(OpCodes.Ldarg_0);
            gen.Emit(OpCodes.Ldloc_S, local);
            gen.Emit(OpCodes.Ldtoken, type);
            gen.Emit(OpCodes.Call, typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle), new[] { typeof(RuntimeTypeHandle) }));
            gen.Emit(OpCodes.Call, typeof(DratavoBinarySerializer).GetMethod(nameof(Serialize), BindingFlags.Static | BindingFlags.Public, null,
                     new[] { typeof(DratavoStreamWriter), typeof(object), typeof(Type) }, null));
        }

        /// <summary>
        /// Reads a scalar, an enum or a nested object onto the stack. Table types use their reader
        /// method, and enums read their underlying integer. Other types call the public
        /// Deserialize: with fromMemoryStream true, the existing instance on the stack is filled
        /// and pushed back; otherwise a new instance is returned as object.
        /// </summary>
        private static void MostPrimitiveDeserializer(ILGenerator gen, Type type, bool fromMemoryStream)
        {
            if (PrimitiveSerializers.TryGetValue(type, out var serializers))
            {
                gen.Emit(OpCodes.Ldarg_0);
                gen.Emit(OpCodes.Callvirt, serializers.Reader);
            }
            else if (type.IsEnum)
            {
                DeserializeMemberValue(gen, type.GetEnumUnderlyingType(), null, fromMemoryStream: false);
            }
            else
            {
                var getTypeFromHandle = typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle), new[] { typeof(RuntimeTypeHandle) });

                if(fromMemoryStream)
                {
                    var local = gen.DeclareLocal(type);
                    gen.Emit(OpCodes.Stloc_S, local);
                    gen.Emit(OpCodes.Ldarg_0);
                    gen.Emit(OpCodes.Ldloc_S, local);
                    gen.Emit(OpCodes.Ldtoken, type);
                    gen.Emit(OpCodes.Call, getTypeFromHandle);
                    gen.Emit(OpCodes.Call, typeof(DratavoBinarySerializer).GetMethod(nameof(Deserialize), BindingFlags.Static | BindingFlags.Public, null,
                            new[] { typeof(DratavoStreamReader), typeof(object), typeof(Type) }, null));
                    gen.Emit(OpCodes.Ldloc_S, local);
                }
                else
                {
                    gen.Emit(OpCodes.Ldarg_0);
                    gen.Emit(OpCodes.Ldtoken, type);
                    gen.Emit(OpCodes.Call, getTypeFromHandle);
                    gen.Emit(OpCodes.Call, typeof(DratavoBinarySerializer).GetMethod(nameof(Deserialize), BindingFlags.Static | BindingFlags.Public, null,
                            new[] { typeof(DratavoStreamReader), typeof(Type) }, null));
                }
            }
        }

        /// <summary>
        /// Writes the value on the stack. Custom serializers come first. Structs outside the
        /// primitive table are flattened field by field with no presence flag, and everything else
        /// goes to InternalSerializePrimitiveValue.
        /// </summary>
        private static void SerializeMemberValue(ILGenerator gen, Type type, MemberInfo memberInfo = null)
        {
            if (type == null)
                throw new ArgumentNullException("memberType");

            if (TryCustomSerializer(gen, type, memberInfo))
                return;

            if (type.IsValueType && !type.IsPrimitive && !type.IsEnum && !PrimitiveSerializers.ContainsKey(type))
            {
                var local = gen.DeclareLocal(type);
                gen.Emit(OpCodes.Stloc, local);
                // Public instance fields are sorted by name on both sides, so the wire order is
                // alphabetical regardless of declaration order, and renaming a field can reorder
                // the format.
                var fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.Name).ToList();
                var fieldFound = false;
                for (var i = 0; i < fields.Count; i++)
                {
                    fieldFound = true;
                    gen.Emit(OpCodes.Ldloca_S, local);
                    gen.Emit(OpCodes.Ldfld, fields[i]);
                    SerializeMemberValue(gen, fields[i].FieldType, fields[i]);
                }

                // A struct with no public fields falls back to its public writable properties,
                // also sorted by name. The warning is logged once, while the IL is generated, not
                // on each write.
                if (!fieldFound)
                {
                    Log.Warning($"DratavoBinarySerializer: Type '{type}' has no public fields");
                    var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Where(f => f.CanWrite)
                        .OrderBy(f => f.Name)
                        .ToList();
                    for (var i = 0; i < properties.Count; i++)
                    {
                        gen.Emit(OpCodes.Ldloca_S, local);
                        gen.Emit(OpCodes.Callvirt, properties[i].GetMethod);
                        SerializeMemberValue(gen, properties[i].PropertyType, properties[i]);
                    }
                }
                return;
            }

            InternalSerializePrimitiveValue(gen, type);
        }

        /// <summary>
        /// Reading counterpart of SerializeMemberValue. It leaves the read value on the stack and
        /// visits members in the same order as the writer.
        /// </summary>
        private static void DeserializeMemberValue(ILGenerator gen, Type type, MemberInfo memberInfo, bool fromMemoryStream)
        {
            if (type == null)
                throw new ArgumentNullException("memberType");

            if (TryCustomDeserializer(gen, type, memberInfo))
                return;

            if (type.IsValueType && !type.IsPrimitive && !type.IsEnum && !PrimitiveSerializers.ContainsKey(type))
            {
                // The struct starts zeroed, and each field is read and stored through the local's
                // address before the finished struct is pushed.
                var local = gen.DeclareLocal(type);
                gen.Emit(OpCodes.Ldloca_S, local);
                gen.Emit(OpCodes.Initobj, type);
                var fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.Name).ToList();
                var fieldFound = false;
                for (var i = 0; i < fields.Count; i++)
                {
                    fieldFound = true;
                    gen.Emit(OpCodes.Ldloca_S, local);
                    DeserializeMemberValue(gen, fields[i].FieldType, fields[i], false);
                    gen.Emit(OpCodes.Stfld, fields[i]);
                }

                if (!fieldFound)
                {
                    Log.Warning($"DratavoBinarySerializer: Type '{type}' has no public fields");
                    var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Where(f => f.CanWrite)
                        .OrderBy(f => f.Name)
                        .ToList();
                    for (var i = 0; i < properties.Count; i++)
                    {
                        gen.Emit(OpCodes.Ldloca_S, local);
                        DeserializeMemberValue(gen, properties[i].PropertyType, properties[i], false);
                        gen.Emit(OpCodes.Callvirt, properties[i].SetMethod
                                 ?? throw new SerializationException($"Property {properties[i].Name} of {type} doesn't have a setter"));
                    }
                }

                gen.Emit(OpCodes.Ldloc_S, local);
                return;
            }

            // Non-struct types are read through the same primitive, enum or nested-object path
            // that InternalSerializePrimitiveValue wrote them with.
            MostPrimitiveDeserializer(gen, type, fromMemoryStream);
        }
        #endregion Implementation
    }
}
