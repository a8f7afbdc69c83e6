/*
 * Builds inventory reports for a record type by reading its string and value-typed public
 * properties through compiled getters. The static constructor runs once per closed generic type
 * and registers one column config per property, keyed by its lower-cased name, in reflection
 * order. A derived class's static constructor can then reorder, rename and hide these columns
 * through ReorderAndRenameDefaultColumnsBy, and that shared state applies to every instance.
 * SetData picks columns from the request or from that default order, emits matching headers and
 * fills one string row per record.
 */
using System.Reflection;
using System.Reflection.Emit;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.DataStructures;

namespace Dratavo.Connect.ManagementServer.Services.DocGeneration
{
	public abstract class ReportBuilderInventoryBase<TObj> : ReportBuilderBase
	{
		protected class PropertyConfig
		{
			public string PropertyId;
			public string Title;
			public int Order;
			public bool IsIgnore;
			public Func<TObj, object> Getter;
			public ReportColumnTypeData ColumnTypeData = new(ReportColumnType.String, 1);
		}

		/// <summary>
		/// Shared by all instances for a given TObj and changed only by static code; keys are
		/// lower-case property names.
		/// </summary>
		protected static Dictionary<string, PropertyConfig> PropertiesConfig { get; private set; }

		static ReportBuilderInventoryBase()
		{
			IEnumerable<PropertyInfo> properties = GetAllPublicNotAnObjectProperties<TObj>();
			PropertiesConfig = [];

			var order = 0;
			foreach (PropertyInfo propInfo in properties)
			{
				//note that some computed properties are not with capitalized first letter
				string propertyId = propInfo.Name.ToLower();
				// The title upper-cases the already lower-cased name, so a property MacAddress
				// gets the key macaddress and the title MACADDRESS.
				string title = propertyId.ToUpper();
				// Add throws if two properties differ only in letter case, since both map to the
				// same key.
				PropertiesConfig.Add(propertyId, new PropertyConfig
				{
					PropertyId = propertyId,
					Order = order,
					IsIgnore = false,
					Title = title,
					Getter = BuildGetter<TObj>(propInfo)
				});
				order++;
			}
		}

		public void SetData(IEnumerable<TObj> collection, IEnumerable<IColumnExportConfig> requestedColumns, int? utcOffset)
		{
			SetTimeOffset(utcOffset);

			var orderedPropertyIds = new List<string>();
			var columnTitleLookUpDict = new Dictionary<string, string>();
			// Requested columns take precedence over the default order. Entries without a
			// PropertyId are skipped, and titles are overridden only where one is given. Requested
			// ids are not checked against IsIgnore, so hidden properties can still be requested.
			if (requestedColumns != null && requestedColumns.Any())
			{
				var propertyConfigForContext = requestedColumns.Where(x => x.PropertyId != null);
				orderedPropertyIds = propertyConfigForContext.Select(x => x.PropertyId.ToLower()).ToList();
				columnTitleLookUpDict = propertyConfigForContext
					.Where(x => x.ColumnTitle != null)
					.ToDictionary(k => k.PropertyId.ToLower(), v => v.ColumnTitle);
			}
			else
			{
				//default property induced order
				orderedPropertyIds = PropertiesConfig.Values
					.OrderBy(x => x.Order)
					.Where(x => x.IsIgnore == false && x.Order >= 0)
					.Select(x => x.PropertyId)
					.ToList();
			}

			var getters = new List<Func<TObj, object>>();
			var headers = new List<ReportHeader>();
			foreach (var propertyId in orderedPropertyIds)
			{
				// Unknown ids are dropped from both lists, which keeps getters and headers aligned
				// by index.
				if (!PropertiesConfig.TryGetValue(propertyId, out var propConfig))
				{
					continue;
				}

				getters.Add(propConfig.Getter);

				string title;
				if (columnTitleLookUpDict.TryGetValue(propertyId, out var replacementTitle))
				{
					title = replacementTitle;
				}
				else
					title = propConfig.Title;

				headers.Add(new ReportHeader(title, propConfig.ColumnTypeData));
			}

			Headers = [.. headers];

			var itemCollection = new List<string[]>();
			foreach (var context in collection)
			{
				var rowValues = GetOrderedValuesFor(context, getters);
				itemCollection.Add(rowValues);
			}
			Data = itemCollection;
		}

		/// <summary>
		/// Hides every property, then re-enables only the listed ones in dictionary order. With the
		/// keys Manufacturer and Model, those get orders 0 and 1 and all others get order -1.
		/// </summary>
		protected static void ReorderAndRenameDefaultColumnsBy(Dictionary<string, ValueTuple<string, ReportColumnTypeData>> orderedPropertyIdsAndNames)
		{
			foreach (var propConfig in PropertiesConfig.Values)
			{
				propConfig.Order = -1;
				propConfig.IsIgnore = true;
			}

			var index = 0;
			foreach (var pair in orderedPropertyIdsAndNames)
			{
				var propertyId = pair.Key.ToLower();
				if (!PropertiesConfig.TryGetValue(propertyId, out var config))
				{
					continue;
				}

				if (!string.IsNullOrEmpty(pair.Value.Item1))
				{
					config.Title = pair.Value.Item1;
				}

				config.ColumnTypeData = pair.Value.Item2;

				config.Order = index++;
				config.IsIgnore = false;
			}
		}

		private string[] GetOrderedValuesFor(TObj item, List<Func<TObj, object>> getters)
		{
			var values = new string[getters.Count];
			var key = 0;
			foreach (var getter in getters)
			{
				var value = getter.Invoke(item);
				var convertedValue = ConvertToString(value);
				// A null value is still stored as its converted text, but it has no runtime type
				// to report, so the column type is not adjusted for it.
				if (value != null)
				{
					AdjustColumnType(key, value.GetType(), convertedValue);
				}
				values[key++] = convertedValue;
			}
			return values;
		}

		/// <summary>
		/// Emits a method that casts the object argument to the record type, calls the property
		/// getter and boxes value-typed results, so every getter returns object.
		/// </summary>
		private static Func<T, object> BuildGetter<T>(PropertyInfo prop)
		{
			var type = typeof(T);
			var getMethod = new DynamicMethod("Get", typeof(object), [typeof(object)]);
			var il = getMethod.GetILGenerator();
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Castclass, type);
			il.Emit(OpCodes.Callvirt, prop.GetGetMethod());
			if (prop.PropertyType.IsValueType)
			{
				il.Emit(OpCodes.Box, prop.PropertyType);
			}
			il.Emit(OpCodes.Ret);
			return (Func<T, object>)getMethod.CreateDelegate(typeof(Func<T, object>));
		}

		/// <summary>
		/// Currently only string and primitive types are taken
		/// </summary>
		private static IEnumerable<PropertyInfo> GetAllPublicNotAnObjectProperties<T>()
		{
			return typeof(TObj).GetProperties(BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance)
				.Where(x => x.PropertyType == typeof(string) || (x.PropertyType.IsClass == false && x.PropertyType.IsInterface == false))
				.ToList();
		}
	}
}
