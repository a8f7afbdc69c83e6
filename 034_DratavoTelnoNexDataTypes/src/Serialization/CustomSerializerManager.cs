/*
 * Maps each serialized type to the converter type that handles it, and keeps one converter
 * instance per concrete type. The static constructor fills the map with converter classes found by
 * reflection, then adds open generic converters. GetConverter and Contains only look up the map,
 * while GetSerializer builds an instance from it and caches that instance. A generic type is
 * looked up by its open definition, so every closed form of a registered generic shares one map
 * entry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dratavo.TelnoNex.DataTypes.Serialization.Converters;

namespace Dratavo.TelnoNex.DataTypes.Serialization
{
    /// <summary>
    /// Custom serializer to apply on unregistered types.
    /// </summary>
    public static class CustomSerializerManager
    {
        /// <summary>
        /// Keyed by the serialized type, or by its open generic definition, with the converter type
        /// as the value; registering the same key again replaces the earlier converter.
        /// </summary>
        private static readonly Dictionary<Type, Type> _customSerializers;
        /// <summary>
        /// Holds created converter instances keyed by the exact requested type, so
        /// Nullable&lt;int&gt; and Nullable&lt;long&gt; each get their own instance.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, object> _serializers;

        static CustomSerializerManager()
        {
            _customSerializers = new Dictionary<Type, Type>();
            _serializers = new ConcurrentDictionary<Type, object>();
            // Every class in VersionConverter's namespace gets registered. RegisterConverter
            // throws for any class there that does not implement IDratavoCustomSerializer<>, and
            // that makes this type fail to initialise.
            foreach (var converter in Assembly.GetExecutingAssembly().GetTypes().Where(t => t.IsClass && t.Namespace == typeof(VersionConverter).Namespace))
            {
                RegisterConverter(converter);
            }
            // These assignments run after the reflection loop, so they replace any entry the loop
            // made for the same open generic.
            _customSerializers[typeof(Nullable<>)] = typeof(NullableConverter<>);
            _customSerializers[typeof(KeyValuePair<,>)] = typeof(KeyValuePairConverter<,>);
            _customSerializers[typeof(ArraySegment<>)] = typeof(ArraySegmentConverter<>);
            _customSerializers[typeof(Memory<>)] = typeof(MemoryConverter<>);
            _customSerializers[typeof(ReadOnlyMemory<>)] = typeof(ReadOnlyMemoryConverter<>);
        }

        public static void RegisterConverter(Type converter)
        {
            // Only the first IDratavoCustomSerializer<> interface found is used; a null converter
            // gives null here and ends in the exception below.
            var serializerInterface = converter?.GetInterfaces()?.FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IDratavoCustomSerializer<>));
            var type = serializerInterface?.GetGenericArguments()[0] ?? throw new InvalidOperationException($"Type is not a converter - {converter}");
            _customSerializers[type] = converter;
        }

        public static Type? GetConverter(Type type)
        {
            if (!_customSerializers.TryGetValue(GetActualType(type), out var result))
                return null;
            return result;
        }

        public static bool Contains(Type type)
        {
            return _customSerializers.ContainsKey(GetActualType(type));
        }

        public static object GetSerializer(Type type)
        {
            return _serializers.GetOrAdd(type, t =>
            {
                // A type with no entry fails at this dictionary lookup with KeyNotFoundException,
                // and Contains reports that case beforehand.
                var serializerType = _customSerializers[GetActualType(t)] ?? throw new InvalidOperationException($"Type {t} is not a custom serializer");
                if (serializerType.IsGenericType)
                    serializerType = serializerType.MakeGenericType(t.GetGenericArguments());
                return Activator.CreateInstance(serializerType);
            });
        }

        private static Type GetActualType(Type type)
        {
            // A closed generic becomes its definition, so Memory<byte> becomes Memory<>; a
            // non-generic type passes through unchanged.
            return !type.IsGenericType ? type : type.GetGenericTypeDefinition();
        }
    }
}
