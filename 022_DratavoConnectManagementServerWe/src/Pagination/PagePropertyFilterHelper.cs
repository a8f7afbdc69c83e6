/*
 * Converts filter values given as strings into the runtime type of a property that a path of
 * property names reaches from T. The path is walked by reflection, stepping into the element type
 * of any collection along the way. The resulting TypeConverter and property type are cached in
 * static dictionaries keyed by T's full name and the path joined with '#'. Failures while
 * resolving the type are rethrown as FormatException.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace Dratavo.Connect.ManagementServer.WebEntities.Pagination
{
	public class PagePropertyFilterHelper<T>
	{
		private static ConcurrentDictionary<string, System.ComponentModel.TypeConverter> knownTypes = new ConcurrentDictionary<string, System.ComponentModel.TypeConverter>();
		private static ConcurrentDictionary<string, Type> knownPropTypes = new ConcurrentDictionary<string, Type>();

		public static object GetValueFromString(string[] path, string value)
		{
			// For path ["Owner","Name"] the key is T's full name followed by "#Owner#Name".
			var key = typeof(T).FullName + "#" + string.Join('#', path);

			if (!knownTypes.TryGetValue(key, out var converter))
			{
				try
				{
					converter = System.ComponentModel.TypeDescriptor.GetConverter(DetectTypeByPath(path));
					knownTypes[key] = converter;
				}
				catch (Exception ex)
				{
					// Only type resolution is wrapped; errors thrown by ConvertFromString below
					// propagate unchanged.
					throw new FormatException("Failed to convert string value " + (value ?? "?") + " to the type of the property " + (key ?? "?"), ex);
				}
			}

			return converter.ConvertFromString(value);
		}

		public static object GetValuesFromStrings(string[] path, string[] values)
		{
			var key = typeof(T).FullName + "#" + string.Join('#', path);

			// Both caches must hold the key; a key cached only by GetValueFromString has no
			// property type stored yet, so the type is resolved again.
			if (!knownTypes.TryGetValue(key, out var converter) || !knownPropTypes.TryGetValue(key, out var propType))
			{
				try
				{
					propType = DetectTypeByPath(path);
					converter = System.ComponentModel.TypeDescriptor.GetConverter(propType);
					knownTypes[key] = converter;
					knownPropTypes[key] = propType;
				}
				catch (Exception ex)
				{
					throw new FormatException("Failed to convert string values " + string.Join(", ", values ?? Array.Empty<string>()) + " to the type of the property " + (key ?? "?"), ex);
				}
			}

			// Builds an array of the resolved type rather than object[]: a path ending at a
			// List<int> property with values ["1","2"] yields int[] {1, 2}, and null values give
			// an empty array.
			var valuesArray = Array.CreateInstance(propType, values?.Length ?? 0);
			for (var i = 0; i < valuesArray.Length; i++)
			{
				valuesArray.SetValue(converter.ConvertFromString(values[i]), i);
			}

			return valuesArray;
		}

		private static Type DetectTypeByPath(string[] path)
		{
			var currentType = typeof(T);
			var i = 0;
			do
			{
				var progPath = path[i];
				// The lookup ignores case and includes non-public instance properties. An unknown
				// name makes GetProperty return null, so the .PropertyType access throws, and the
				// callers wrap that as FormatException; an empty path fails on path[0] in the same
				// way.
				currentType = currentType.GetProperty(progPath, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).PropertyType;
				// Unwrapping happens at every segment, so ["Devices","Id"] goes from List<Device>
				// to Device to the type of Id.
				var collectionType = GetCollectionElementType(currentType);
				if (collectionType != null)
				{
					currentType = collectionType;
				}

				i++;

			}
			while (i < path.Length);

			return currentType;
		}

		private static Type GetCollectionElementType(Type type)
		{
			// String is excluded even though it implements IEnumerable<char>, so string properties
			// stay string.
			if (type == typeof(string))
			{
				return null;
			}

			if (type.IsArray)
			{
				return type.GetElementType();
			}

			// A non-generic, non-array type such as ArrayList is treated as a plain value.
			if (!type.IsGenericType)
			{
				return null;
			}

			if (type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
			{
				return type.GetGenericArguments()[0];
			}

			var interfaces = type.GetInterfaces();

			// Takes the first IEnumerable<> interface found; for a dictionary this is its
			// key/value pair type.
			foreach (var iface in interfaces)
			{
				if (iface.IsGenericType && iface.GetGenericTypeDefinition() == typeof(IEnumerable<>))
				{
					return iface.GetGenericArguments()[0];
				}
			}

			return null;
		}
	}
}
