/*
 * Registers rule expressions on per-property matchers kept in a dictionary keyed by property id,
 * creating each matcher the first time its id is seen. The runtime interfaces of the expression
 * context choose what gets built. A basic property context yields Property<T> with a device entity
 * id, a list property context yields PropertyList<T> with two optional entity ids, and a selection
 * context yields Property<T> with no entity id. Reflection reads T from that interface's generic
 * argument, and GetExpression uses the same checks in the same order to fetch the typed
 * Expression.
 */
using Dratavo.IoT.ManagementServer.Rules.Context.Entities;
using Dratavo.IoT.ManagementServer.Rules.Context.Expressions;
using Dratavo.IoT.ManagementServer.Rules.Engine.Matching.Elements;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions;
using Dratavo.IoT.RuleEngine.RuleContext.Expressions.Basic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Dratavo.IoT.ManagementServer.Rules.Engine.Matching
{
	internal static class ExpressionHandler
	{
		internal static void AddRuleExpression(Dictionary<string, IProperty> properties, int ruleId, IBaseExpressionContext context, string propertyId, IProfile profile, IRuleFilter ruleFilter)
		{
			// Only the first call for a given propertyId builds the property, so its filter and
			// profile come from that first caller and later rules share it.
			if (!properties.TryGetValue(propertyId, out IProperty property))
			{
				property = CreateProperty(ruleFilter, context, profile);
				properties.Add(propertyId, property);
			}

			// This runs for every call, whether the property was found or just created.
			property.AddRuleExpression(ruleId, GetExpression(context));
		}

		internal static IProperty CreateProperty(IRuleFilter ruleFilter, IBaseExpressionContext context, IProfile profile)
		{
			Type type;
			// The three interface checks run in order, so a context implementing more than one is
			// treated as the first match.
			if ((type = context.GetType().GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IBasicPropertyContext<>))) != null)
			{
				int deviceEntityId = GetDeviceEntityId(((IPropertyExpressionContext)context).EntityContext);
				// The constructor is looked up among non-public instance constructors, and the
				// argument array must match its parameter order exactly.
				return (IProperty)Activator.CreateInstance(typeof(Property<>).MakeGenericType(type.GetGenericArguments()[0]), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { ruleFilter, profile, deviceEntityId, context.Property }, null);
			}
			if ((type = context.GetType().GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IBasicListPropertyContext<>))) != null)
			{
				(int? deviceTypeId, int? groupTypeId) = GetListEntityIds(((IPropertyExpressionContext)context).EntityContext);
				return (IProperty)Activator.CreateInstance(typeof(PropertyList<>).MakeGenericType(type.GetGenericArguments()[0]), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { ruleFilter, profile, deviceTypeId, groupTypeId, context.Property }, null);
			}
			if ((type = context.GetType().GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IBasicSelectionContext<>))) != null)
			{
				// Selection contexts pass null where the device entity id would go.
				return (IProperty)Activator.CreateInstance(typeof(Property<>).MakeGenericType(type.GetGenericArguments()[0]), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { ruleFilter, profile, null, context.Property }, null);
			}

			// Reached when the context implements none of the three generic interfaces.
			throw new ArgumentException();
		}

		internal static IExpression GetExpression(IBaseExpressionContext context)
		{
			Type type;
			if ((type = context.GetType().GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IBasicPropertyContext<>))) != null)
			{
				// Closing the private generic helper over T lets the typed Expression property be
				// read when T is only known at runtime.
				return (IExpression)typeof(ExpressionHandler).GetMethod(nameof(GetBasicExpression), BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, new object[] { context });
			}
			if ((type = context.GetType().GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IBasicListPropertyContext<>))) != null)
			{
				return (IExpression)typeof(ExpressionHandler).GetMethod(nameof(GetBasicListExpression), BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, new object[] { context });
			}
			if ((type = context.GetType().GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IBasicSelectionContext<>))) != null)
			{
				return (IExpression)typeof(ExpressionHandler).GetMethod(nameof(GetSelectionExpression), BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, new object[] { context });
			}

			throw new ArgumentException();
		}

		private static IExpression GetBasicExpression<T>(IBasicPropertyContext<T> context) where T : IComparable
		{
			return context.Expression;
		}

		private static IExpression GetBasicListExpression<T>(IBasicListPropertyContext<T> context) where T : IComparable
		{
			return context.Expression;
		}

		private static IExpression GetSelectionExpression<T>(IBasicSelectionContext<T> context) where T : IComparable
		{
			return context.Expression;
		}

		private static int GetDeviceEntityId(IEntityContext context)
		{
			if (context is IDeviceContext deviceContext)
			{
				// Only the first id of the device context is used.
				return deviceContext.Ids[0];
			}

			// Any entity context other than a device context is rejected.
			throw new ArgumentException();
		}

		private static (int? DeviceTypeId, int? GroupTypeId) GetListEntityIds(IEntityContext context)
		{
			if (context is ITypeContext typeContext)
			{
				// A type context fills only the second slot of the pair.
				return (null, typeContext.Ids[0]);
			}
			if (context is IGroupTypeContext groupTypeContext)
			{
				// A group type context puts its first id in the first slot and its TypeId in the
				// second.
				return (groupTypeContext.Ids[0], groupTypeContext.TypeId);
			}
			if (context is IGroupContext groupContext)
			{
				// A group context fills only the first slot.
				return (groupContext.Ids[0], null);
			}

			throw new ArgumentException();
		}
	}
}
