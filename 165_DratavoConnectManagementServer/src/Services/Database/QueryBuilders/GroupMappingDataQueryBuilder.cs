/*
 * Builds and runs one paged, sorted SqExpress query over property-based group mappings, filtered
 * by role, and turns each row into a PropertyBasedGroupMaping. GetAllGroupMappingsAsync joins each
 * mapping with its creator, its target group and a derived list of its device type ids. It then
 * ANDs a role-based visibility predicate, an optional id list and an optional user search filter.
 * The search filter is converted to SQL and passed through UpdateExpression, which turns
 * placeholder columns for device type, group paths, custom attributes and the mapping property
 * into real SQL conditions. One PrimaryTables instance is created per call and handed to every
 * helper, so selection, filtering, ordering and reading share the same table references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SqModels;
using Dratavo.Connect.ManagementServer.DataStructures.SqTables;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;
using SqExpress;
using SqExpress.QueryBuilders.Select;
using SqExpress.Syntax.Boolean;
using SqExpress.Syntax.Boolean.Predicate;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Select;
using SqExpress.Syntax.Value;
using Dratavo.Utilities.Extensions;
using Dratavo.Connect.Common.Extensions;

namespace Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders
{
	public class GroupMappingDataQueryBuilder
	{
		/// <summary>
		/// When id is null or empty, no id restriction is added. When tUserRoles is null, no role
		/// restriction is added. When skip and take are both zero, the whole ordered result is
		/// returned.
		/// </summary>
		public static async Task<DataPage<PropertyBasedGroupMaping>> GetAllGroupMappingsAsync(ApplicationDbContext ctx, FilterExBoolBase searchFilter, string sortProperty, bool sortAsc, int skip, int take, UserAllRolesQuery tUserRoles, IReadOnlyList<int> id)
		{
			PrimaryTables tables = new PrimaryTables();
			// The DTO columns come first and the ExtraFields columns after them. ReadDevice reads
			// both groups back from each row through the same tables instance.
			IReadOnlyList<IExprSelecting> columns = SqPropertyBasedGroupMappingEfDto.GetColumns(tables.PropertyBasedGroupMappings).Combine(ExtraFields.GetColumns(tables));

			await using var db = ctx.CreateSqDatabase();
			ExprBoolean whereFilter = null;

			if (id is not null && id.Count > 0)
			{
				whereFilter = tables.PropertyBasedGroupMappings.Id.In(id);
			}

			if (searchFilter != null)
			{
				GroupMappingFilterExpressionBuilder filterExpressionBuilder = new GroupMappingFilterExpressionBuilder(tables);
				// The visitor builds the SQL condition and counts the conditions it emits. The
				// limit is checked only after the whole tree has been visited.
				ExprBoolean searchWhere = (ExprBoolean)searchFilter.Accept(filterExpressionBuilder);
				if (filterExpressionBuilder.GetConditionsCount() > SavedSearchesService.MaxSearchConditionsAllowed)
				{
					throw new InvalidArgumentException(ErrorCode.SavedSearchConditionsLimitExceeded, "Group Mapping Search has exceeded the conditions limit");
				}
				// The converted search condition still holds placeholder columns such as
				// devicetype or targetgrouppath. UpdateExpression swaps them for subqueries before
				// the condition is ANDed with any id restriction.
				whereFilter = whereFilter & UpdateExpression(searchWhere, tables, tUserRoles);
			}

			var query = GetDeviceTablesPrimaryJoin(tables, columns);
			var filterByPermissions = FilterByPermissions(tables, tUserRoles);
			// The permission predicate is null when no roles were supplied.
			var queryUserRoles = query.Where(filterByPermissions & whereFilter).Done();
			var selectWitOrderBy = GetOrderByItems(tables, queryUserRoles, sortProperty, sortAsc);

			// With both values zero, only an offset of zero is applied and no fetch count, so
			// every matching row comes back in one page.
			if (skip == 0 && take == 0)
			{
				return await selectWitOrderBy.AddOffsetFetch(skip).QueryPage<PropertyBasedGroupMaping>(db, r => ReadDevice(r, tables));
			}
			else
			{
				return await selectWitOrderBy.AddOffsetFetch(skip, take).QueryPage<PropertyBasedGroupMaping>(db, r => ReadDevice(r, tables));
			}
		}

		/// <summary>
		/// Returns null when there are no roles, which leaves visibility unrestricted. Otherwise a
		/// mapping is kept if at least one of the user's role rows satisfies the per-role
		/// predicate.
		/// </summary>
		private static ExprBoolean FilterByPermissions(PrimaryTables tables, UserAllRolesQuery tUserRoles)
			{
				if (tUserRoles == null)
					return null;

				return SqQueryBuilder.Exists(SqQueryBuilder.SelectOne().From(tUserRoles).Where(GetAllowedGroupMappingsQueryPredicateBySecRole(tUserRoles.SecurityRoleId, tables)));
			}

			/// <summary>
			/// Every branch is ORed, so any one of these grants access to the mapping. The role has
			/// an AutomaticGroupMapping permission whose access level is not None. Or one of the
			/// role's device groups is a closure ancestor (ParentId) of the target group or of any
			/// source group. Or the role has no device type rows. Or the mapping has no device
			/// types. Or one of the role's device types is a closure ancestor of one of the
			/// mapping's device types.
			/// </summary>
			private static ExprBoolean GetAllowedGroupMappingsQueryPredicateBySecRole(ExprColumn roleId, PrimaryTables tables)
			{
				var grpMappings = tables.PropertyBasedGroupMappings;
				var roleDeviceGroupsTable = AllTables.GetSecurityRoleDeviceGroups();
				var deviceGroupsClosure = AllTables.GetDeviceGroupClosure();
				var rolePermissionTable = AllTables.GetRolePermissions();
				var roleDeviceTypes = AllTables.GetSecurityRoleDeviceTypes();
				var deviceTypeClosure = AllTables.GetDeviceTypeClosure();

				return SqQueryBuilder.Exists(
							SqQueryBuilder.SelectOne().From(rolePermissionTable)
								.Where(rolePermissionTable.RoleId == roleId
								& rolePermissionTable.PermissionType == (int)PermissionTypes.AutomaticGroupMapping & rolePermissionTable.AccessLevel != (int)FunctionPermissions.None))
				   | SqQueryBuilder.Exists(SqQueryBuilder.SelectOne().From(deviceGroupsClosure)
				   .InnerJoin(roleDeviceGroupsTable, roleDeviceGroupsTable.DeviceGroupId == deviceGroupsClosure.ParentId)
				   .Where((grpMappings.TargetGroupId == deviceGroupsClosure.Id | deviceGroupsClosure.Id.In(GetSourceGroupIdsQuery(tables))) & roleDeviceGroupsTable.SecurityRoleId == roleId))
				 | (!SqQueryBuilder.Exists(SqQueryBuilder.SelectOne().From(roleDeviceTypes).Where(roleDeviceTypes.SecurityRoleId == roleId))
				 | !CheckDeviceTypeIdsExistsQuery(tables)
				 | SqQueryBuilder.Exists(SqQueryBuilder.SelectOne().From(roleDeviceTypes)
							.InnerJoin(deviceTypeClosure, deviceTypeClosure.ParentId == roleDeviceTypes.DeviceTypeId)
							.Where(roleDeviceTypes.SecurityRoleId == roleId & deviceTypeClosure.Id.In(GetDeviceTypeIdsQuery(tables)))));
		}
		

		/// <summary>
		/// The inner joins drop mappings whose creator or target group row is missing. The left
		/// join keeps mappings with no device types, whose DeviceTypeIds column is then null.
		/// </summary>
		private static IQuerySpecificationBuilderJoin GetDeviceTablesPrimaryJoin(PrimaryTables tables, IReadOnlyList<IExprSelecting> columns) =>
		SqQueryBuilder
			.Select(columns)
			.From(tables.PropertyBasedGroupMappings)
			.InnerJoin(tables.SecurityUsers, tables.PropertyBasedGroupMappings.CreatedByUserId == tables.SecurityUsers.Id)
			.InnerJoin(tables.DeviceGroups, tables.PropertyBasedGroupMappings.TargetGroupId == tables.DeviceGroups.Id)
			.LeftJoin(tables.GroupMappingsDeviceTypeIds, tables.PropertyBasedGroupMappings.Id == tables.GroupMappingsDeviceTypeIds.GroupMappingId);


		/// <summary>
		/// Only the Id and UserName of CreatedByUser are filled, and only the Id and ParentId of
		/// TargetGroup. UserName holds the user's FullName column.
		/// </summary>
		private static PropertyBasedGroupMaping ReadDevice(ISqDataRecordReader r, PrimaryTables tables)
		{
			var groupMappingDto = SqPropertyBasedGroupMappingEfDto.Read(r, tables.PropertyBasedGroupMappings);
			var extraFields = ExtraFields.Read(r, tables);
			var groupMapping = new PropertyBasedGroupMaping
			{
				Id = groupMappingDto.Id,
				IpAddressFrom = groupMappingDto.IpAddressFrom,
				IpAddressTo = groupMappingDto.IpAddressTo,
				IpAddressMask = groupMappingDto.IpAddressMask,
				IsEnabled = groupMappingDto.IsEnabled,
				Name = groupMappingDto.Name,
				FqdnMatch = groupMappingDto.FqdnMatch,
				Model = groupMappingDto.Model,
				Manufacturer = groupMappingDto.Manufacturer,
				AutoNameTemplate = groupMappingDto.AutoNameTemplate,
				CreationDate = groupMappingDto.CreationDate,
				MappingProperty = (MappingProperty)groupMappingDto.MappingProperty,
				CreatedByUserId = groupMappingDto.CreatedByUserId,
				TargetGroupId = groupMappingDto.TargetGroupId,
				CreatedByUser = new SecurityUser
				{
					Id = groupMappingDto.CreatedByUserId,
					UserName = extraFields.SecurityUserName
				},
				TargetGroup = new DeviceGroup
				{
					Id = groupMappingDto.TargetGroupId,
					ParentId = extraFields.TargetGroupParentId
				},
				SourceGroupIdsString = groupMappingDto.SourceGroupIdsString
			};

			if (extraFields.DeviceTypeIds != null)
			{
				// The list is built by STRING_AGG with ", " as separator. For example, "3, 7"
				// splits into "3" and " 7", and int.Parse accepts the leading space, giving device
				// types 3 and 7.
				string[] deviceTypeIds = extraFields.DeviceTypeIds.Split(",");
				groupMapping.DeviceTypesInGroupMapping = deviceTypeIds.Select(deviceTypeId => new DeviceTypeInGroupMapping
				{
					DeviceTypeId = int.Parse(deviceTypeId),
					GroupMappingId = groupMappingDto.Id
				}).ToList();
			}

			return groupMapping;
		}


		/// <summary>
		/// Sorts by the requested column, and rows whose value is null always sort last. An empty
		/// or null field falls back to sorting by mapping Id.
		/// </summary>
		private static ExprSelect GetOrderByItems(PrimaryTables tables, ExprQuerySpecification query, string searchField, bool asc)
		{
			List<ExprOrderByItem> orderByItems = [];
			// For any non-empty name this returns a column, because unknown names become
			// unqualified columns.
			ExprValue orderByColumn = GetColumnName(tables, searchField);

			// A name containing "#" is a custom attribute id. The query left-joins that mapping's
			// attribute row whose AttributeId equals the whole field text and sorts by its value.
			// Mappings without the attribute get null.
			if (searchField != null && searchField.Contains("#"))
			{
				var attrTable = AllTables.GetGroupMappingsCustomAttributes();
				orderByColumn = attrTable.AttributeValue;
				query = query.WithLeftJoin(attrTable, attrTable.MappingId == tables.PropertyBasedGroupMappings.Id & attrTable.AttributeId == searchField);
			}
			if (orderByColumn is not null)
			{
				// The CASE yields 0 for non-null values and 1 for nulls, and its direction follows
				// the sort. Ascending puts 0 before 1, so nulls end up last. Descending sorts 1
				// before 0, but the value column's own descending order also places nulls last on
				// SQL Server, so either way nulls trail.
				var nullCheck = SqQueryBuilder.Case().When(orderByColumn.IsNull()).Then(1).Else(0);

				orderByItems.Add(asc ? nullCheck.Asc() : nullCheck.Desc());
				orderByItems.Add(asc ? orderByColumn.Asc() : orderByColumn.Desc());
			}
			// Reached only when searchField is null or empty, because GetColumnName then returns
			// null.
			if (orderByItems.Count < 1)
			{
				orderByItems.Add(asc ? tables.PropertyBasedGroupMappings.Id.Asc() : tables.PropertyBasedGroupMappings.Id.Desc());
			}
			return query.AddOrderBy(orderByItems);
		}

		/// <summary>
		/// Matching ignores case. The names devicetype, targetgrouppath and sourcegrouppath, and
		/// any unlisted name, become table-less columns carrying that name. These are the names the
		/// Fix* rewriters look for.
		/// </summary>
		public static ExprValue GetColumnName(PrimaryTables tables, string name)
		{
			if (name.IsNullOrEmpty()) { return null; }
			return name?.ToLower() switch
			{
				"name" => tables.PropertyBasedGroupMappings.Name,
				"ipaddressfrom" => tables.PropertyBasedGroupMappings.IpAddressFrom,
				"ipaddressto" => tables.PropertyBasedGroupMappings.IpAddressTo,
				"ipaddressmask" => tables.PropertyBasedGroupMappings.IpAddressMask,
				"model" => tables.PropertyBasedGroupMappings.Model,
				"manufacturer" => tables.PropertyBasedGroupMappings.Manufacturer,
				"fqdn" => tables.PropertyBasedGroupMappings.FqdnMatch,
				"mappingproperty" => tables.PropertyBasedGroupMappings.MappingProperty,
				"createdby" => tables.SecurityUsers.UserName,
				"creationdate" => tables.PropertyBasedGroupMappings.CreationDate,
				"devicetype" => new ExprColumn(null, "devicetype"),
				"targetgroupname" => tables.DeviceGroups.GroupName,
				"targetgrouppath" => new ExprColumn(null, "targetgrouppath"),
				"sourcegrouppath" => new ExprColumn(null, "sourcegrouppath"),
				_ => new ExprColumn(null, name)
			};
		}


		/// <summary>
		/// Walks the condition tree and passes each predicate through the device type, group path
		/// and custom attribute rewriters, in that order. Each rewriter returns the node unchanged
		/// unless the name of its first column matches what it handles. Comparisons against the
		/// MappingProperty column have their text turned into the enum's integer.
		/// </summary>
		public static ExprBoolean UpdateExpression(ExprBoolean filterQuery, PrimaryTables tables, UserAllRolesQuery tUserRoles)
		{
			return (ExprBoolean)filterQuery.SyntaxTree().Modify(node =>
			{
				if (node is ExprPredicate predicate)
				{
					node = FixDeviceTypePropertyPredicate(predicate, tables, tUserRoles);
				}

				if (node is ExprPredicate predCheck)
				{
					node = FixGroupPathPropertyPredicate(predCheck, tables, tUserRoles);
				}

				if (node is ExprPredicate attrPredicate)
				{
					node = FixCustomAttributePredicate(attrPredicate, tables);
				}

				if (node is ExprPredicateLeftRight bin)
				{
					if (bin.Left is ExprColumn left && left.ColumnName.Name == nameof(PropertyBasedGroupMaping.MappingProperty))
					{
						if (bin.Right is ExprStringLiteral text)
						{
							// Every string literal under this comparison is replaced, and the
							// rewritten comparison is returned directly instead of falling
							// through.
							return bin.SyntaxTree().Modify(n =>
							{
								if(n is ExprStringLiteral str)
								{
									// The typed text is matched as a case-insensitive substring of
									// each enum name, and a later match overwrites an earlier one.
									// For example, "enroll" gives Enrollment. "n" is found in all
									// three names, so None wins. Text found in no name leaves the
									// value at -100.
									int val = -100;
									if (MappingProperty.ManagedDevice.ToString().ToLower().Contains(str.Value.ToLower()))
									{
										val = (int)MappingProperty.ManagedDevice;
									}
									if (MappingProperty.Enrollment.ToString().ToLower().Contains(str.Value.ToLower()))
									{
										val = (int)MappingProperty.Enrollment;
									}
									if (MappingProperty.None.ToString().ToLower().Contains(str.Value.ToLower()))
									{
										val = (int)MappingProperty.None;
									}

									return SqQueryBuilder.Literal(val);
								}
						
								return n;
							});
						}
					}
				}
				return node;
			});
		}

		/// <summary>
		/// Turns a devicetype comparison into an EXISTS over the device type closure. It matches
		/// when a device type whose name fits the text descends from one of the mapping's device
		/// types and passes the roles' device type permissions. A not-equal comparison becomes NOT
		/// EXISTS, so it keeps only mappings with no such type.
		/// </summary>
		private static ExprBoolean FixDeviceTypePropertyPredicate(ExprPredicate predicate, PrimaryTables tables, UserAllRolesQuery tUserRoles)
		{
			var propertyName = predicate.SyntaxTree().Descendants().OfType<ExprColumn>().FirstOrDefault()?.ColumnName.Name;

			if (propertyName == null || propertyName.Equals("devicetype") == false)
				return predicate;

			string searchText = "";
			ExprBoolean searchExpression = null;
			bool isComplement = false;
			var deviceTypeTable = AllTables.GetDeviceTypes();
			var deviceTypeClosure = AllTables.GetDeviceTypeClosure();

			if (predicate is ExprLike like)
			{
				searchText = like.Pattern.Value;
				searchExpression = deviceTypeTable.Name.Like(searchText);
			}
			if (predicate is ExprBooleanEq eq)
			{
				// Equality and inequality require a string literal on the right. Any other
				// expression makes this cast throw.
				searchText = ((ExprStringLiteral)eq.Right).Value;
				searchExpression = deviceTypeTable.Name == searchText;
			}
			if (predicate is ExprBooleanNotEq notEq)
			{
				searchText = ((ExprStringLiteral)notEq.Right).Value;
				isComplement = true;
				searchExpression = deviceTypeTable.Name == searchText;
			}
			var filterExistsCheck = SqQueryBuilder.Exists(SqQueryBuilder.SelectOne().From(deviceTypeClosure)
									.InnerJoin(deviceTypeTable, deviceTypeClosure.Id == deviceTypeTable.Id)
									.Where(searchExpression & deviceTypeClosure.ParentId.In(GetDeviceTypeIdsQuery(tables)) &
										QueryBuilderCommon.GetDeviceTypesPermissionsPredicate(deviceTypeClosure.ParentId, tUserRoles)));

			if (!isComplement)
			{
				return filterExistsCheck;
			}
			else
			{
				return !filterExistsCheck;
			}
		}
		/// <summary>
		/// Turns a comparison on a "#" attribute id into a correlated EXISTS. It asks whether this
		/// mapping has a row for that attribute id whose value matches. A not-equal comparison
		/// becomes NOT EXISTS, which also keeps mappings without that attribute.
		/// </summary>
		private static ExprBoolean FixCustomAttributePredicate(ExprPredicate predicate, PrimaryTables tables)
		{
			var attributeDescriptor = predicate.SyntaxTree().Descendants().OfType<ExprColumn>().FirstOrDefault()?.ColumnName.Name;

			if (attributeDescriptor == null || !attributeDescriptor.Contains("#"))
				return predicate;

			string searchText = "";
			ExprBoolean searchExpression = null;
			bool isComplement = false;
			var groupMappings = tables.PropertyBasedGroupMappings;
			var groupMappingsCustomAttributes = tables.GroupMappingsCustomAttributes;

			if (predicate is ExprLike like)
			{
				searchText = like.Pattern.Value;
				searchExpression = groupMappingsCustomAttributes.AttributeValue.Like(searchText);
			}
			if (predicate is ExprBooleanEq eq)
			{
				// Equality reuses the right-hand expression as given. Not-equal, below, requires a
				// string literal.
				searchExpression = groupMappingsCustomAttributes.AttributeValue == eq.Right;
			}
			if (predicate is ExprBooleanNotEq notEq)
			{
				searchText = ((ExprStringLiteral)notEq.Right).Value;
				isComplement = true;
				searchExpression = groupMappingsCustomAttributes.AttributeValue == searchText;
			}

			var filterExistsCheck = SqQueryBuilder.Exists(SqQueryBuilder.SelectOne().From(groupMappingsCustomAttributes)
									.Where(groupMappingsCustomAttributes.MappingId == groupMappings.Id &
									groupMappingsCustomAttributes.AttributeId == attributeDescriptor & searchExpression));

			if (!isComplement)
			{
				return filterExistsCheck;
			}
			else
			{
				return !filterExistsCheck;
			}
		}

		/// <summary>
		/// Matches a slash-separated group path, such as "Sites/Europe", against the target group
		/// or the source groups. Each path segment adds a self-join from a group to a child group.
		/// A LIKE pattern is anchored at the root when it has no leading "%", and at the deepest
		/// group when it has no trailing "%".
		/// </summary>
		private static ExprBoolean FixGroupPathPropertyPredicate(ExprPredicate predicate, PrimaryTables tables, UserAllRolesQuery tUserRoles)
		{
			var propertyName = predicate.SyntaxTree().Descendants().OfType<ExprColumn>().FirstOrDefault()?.ColumnName.Name;

			if (propertyName == null || (propertyName.Equals("targetgrouppath") == false && propertyName.Equals("sourcegrouppath") == false))
				return predicate;

			bool isTargetPath = propertyName.Equals("targetgrouppath");

			string searchText = "";
			bool searchExact = false;
			bool isStartsWithSearch = false;
			bool isEndsWithSearch = false;
			bool isComplement = false;

			if (predicate is ExprLike like)
			{
				searchText = like.Pattern.Value;
				if (searchText[0] != '%')
				{
					isStartsWithSearch = true;
				}
				if (searchText[^1] != '%')
				{
					isEndsWithSearch = true;
				}
			}
			if (predicate is ExprBooleanEq eq)
			{
				searchText = ((ExprStringLiteral)eq.Right).Value;
				searchExact = true;
			}
			if (predicate is ExprBooleanNotEq notEq)
			{
				searchText = ((ExprStringLiteral)notEq.Right).Value;
				searchExact = true;
				isComplement = true;
			}

			// For example, LIKE 'Sites/Eu%' gives the segments "Sites" and "Eu", with starts-with
			// set and ends-with not set.
			string[] searchGroups = searchText.Trim('%').Split("/").Where(x => !string.IsNullOrEmpty(x)).ToArray();

			if (searchGroups.Length == 0)
			{
				// A pattern with no segments gives a constant condition. It is true only when the
				// text trimmed of "%" is "/" and the comparison is LIKE or not-equal. For example,
				// LIKE '%/%' matches everything, while = '/' and LIKE '%%' match nothing.
				return searchText.Trim('%').Equals("/") && (searchExact == false || isComplement == true)
					? SqQueryBuilder.Literal(true) == SqQueryBuilder.Literal(true)
					: SqQueryBuilder.Literal(true) == SqQueryBuilder.Literal(false);
			}

			var deviceGroupClosure = AllTables.GetDeviceGroupClosure();
			var deviceGroups = AllTables.GetDeviceGroups();

			var completeSearch = SqQueryBuilder.SelectOne().From(deviceGroups);
			ExprBoolean searchExpression = null;
			for (int i = 0; i < searchGroups.Length; i++)
			{
				string searchGroup = searchGroups[i];
				bool isFirst = i == 0;
				bool isLast = i == searchGroups.Length - 1;

				// The first segment gets a leading "%" unless the pattern was anchored at the
				// root. The last segment gets a trailing "%" unless the pattern was anchored at
				// the deepest group. In the 'Sites/Eu%' example, "Sites" stays as it is and "Eu"
				// becomes "Eu%".
				if (isFirst && searchExact == false && isStartsWithSearch == false)
					searchGroup = "%" + searchGroup;
				if (isLast && searchExact == false && isEndsWithSearch == false)
					searchGroup = searchGroup + "%";
				if (isFirst)
				{
					// An exact search, or a starts-with pattern, pins the first segment to a root
					// group with no parent. Every level of the chain must also pass the roles'
					// group permissions.
					searchExpression = searchExact ? deviceGroups.GroupName == searchGroup & deviceGroups.ParentId.IsNull() : deviceGroups.GroupName.Like(searchGroup);
					searchExpression = searchExpression & DeviceDataQueryBuilder.GetGroupPermissionsPredicate(deviceGroups.Id, tUserRoles);
					if (isStartsWithSearch)
					{
						searchExpression = searchExpression & deviceGroups.ParentId.IsNull();
					}
				}
				else
				{
					var parentDeviceGroup = AllTables.GetDeviceGroups();
					// The new alias is joined as the child of the previous level, so the segments
					// walk down the tree in order.
					completeSearch = completeSearch.InnerJoin(parentDeviceGroup, parentDeviceGroup.ParentId == deviceGroups.Id);

					// Only the last segment of a non-exact search is matched with LIKE. Middle
					// segments must match the group name exactly.
					searchExpression = searchExpression & (isLast && searchExact == false ? parentDeviceGroup.GroupName.Like(searchGroup) : parentDeviceGroup.GroupName == searchGroup);
					searchExpression = searchExpression & DeviceDataQueryBuilder.GetGroupPermissionsPredicate(parentDeviceGroup.Id, tUserRoles);
					// After the loop, deviceGroups refers to the deepest group in the chain. The
					// closure checks below compare against that group.
					deviceGroups = parentDeviceGroup;
				}
			}

			ExprPredicate filterExistsCheck = null;

			// For exact or ends-with searches, the deepest matched group must itself be the
			// target. Otherwise the target may be that group or any closure descendant of it.
			if (isTargetPath)
			{
				filterExistsCheck = SqQueryBuilder.Exists(SqQueryBuilder.SelectOne().From(deviceGroupClosure)
						   .Where(SqQueryBuilder.Exists(completeSearch.Where(searchExpression & deviceGroupClosure.ParentId == deviceGroups.Id))
						   & ((searchExact || isEndsWithSearch) ? deviceGroupClosure.ParentId == tables.PropertyBasedGroupMappings.TargetGroupId
						   : deviceGroupClosure.Id == tables.PropertyBasedGroupMappings.TargetGroupId)));
			}
			else
			{
				// Uses the same path test as the target branch, but against each id in the
				// mapping's source group list.
				filterExistsCheck =
				SqQueryBuilder.Exists(SqQueryBuilder.SelectOne().From(deviceGroupClosure)
						.Where(SqQueryBuilder.Exists(completeSearch.Where(searchExpression & deviceGroupClosure.ParentId == deviceGroups.Id))
								& ((searchExact || isEndsWithSearch) ? deviceGroupClosure.ParentId.In(GetSourceGroupIdsQuery(tables))
								: deviceGroupClosure.Id.In(GetSourceGroupIdsQuery(tables)))));


			}
			if (isComplement == false)
				return filterExistsCheck;
			else
				return !filterExistsCheck;
		}

		/// <summary>
		/// Correlated subquery yielding the current mapping's source group ids. It expects
		/// SourceGroupIdsString to hold a JSON array. OPENJSON returns one row per element, and its
		/// value column is cast to int. For example, '[4,9]' yields 4 and 9. A null string yields
		/// no rows.
		/// </summary>
		private static IQuerySpecificationBuilderFiltered GetSourceGroupIdsQuery(PrimaryTables tables)
		{
			var mappingMappings = tables.PropertyBasedGroupMappings;

			var csvTable = SqQueryBuilder.TableAlias();
			return SqQueryBuilder.Select(SqQueryBuilder.Cast(csvTable.Column("value"), SqQueryBuilder.SqlType.Int32).As("value"))
				.From(SqQueryBuilder.TableFunctionSys("OPENJSON", mappingMappings.SourceGroupIdsString).As(csvTable))
				.Where(mappingMappings.SourceGroupIdsString.IsNotNull());
		}

		/// <summary>
		/// True when the current mapping has at least one device type row.
		/// </summary>
		private static ExprExists CheckDeviceTypeIdsExistsQuery(PrimaryTables tables)
		{
			var propertyBasedGroupMappings = tables.PropertyBasedGroupMappings;
			var deviceTypeInGroupMappings = tables.DeviceTypeInGroupMappings;

			return SqQueryBuilder.Exists(SqQueryBuilder.SelectOne().From(deviceTypeInGroupMappings)
												.Where(deviceTypeInGroupMappings.GroupMappingId == propertyBasedGroupMappings.Id));
		}

		/// <summary>
		/// Correlated subquery yielding the device type ids linked to the current mapping.
		/// </summary>
		private static IQuerySpecificationBuilderFiltered GetDeviceTypeIdsQuery(PrimaryTables tables)
		{
			var propertyBasedGroupMappings = tables.PropertyBasedGroupMappings;
			var deviceTypeInGroupMappings = tables.DeviceTypeInGroupMappings;

			return SqQueryBuilder.Select(deviceTypeInGroupMappings.DeviceTypeId)
					.From(deviceTypeInGroupMappings)
						.Where(deviceTypeInGroupMappings.GroupMappingId == propertyBasedGroupMappings.Id);
		}

		/// <summary>
		/// Holds the table references shared by one query build. Columns from the same instance
		/// refer to the same tables in the generated SQL.
		/// </summary>
		public class PrimaryTables
		{
			internal PrimaryTables()
			{
				this.PropertyBasedGroupMappings = AllTables.GetPropertyBasedGroupMapings();
				this.SecurityUsers = AllTables.GetSecurityUsers();
				this.DeviceTypeInGroupMappings = AllTables.GetDeviceTypeInGroupMappings();
				this.GroupMappingsCustomAttributes = AllTables.GetGroupMappingsCustomAttributes();
				this.DeviceGroups = AllTables.GetDeviceGroups();
				// Unlike the other members, this is a derived table, defined by its own subquery.
				this.GroupMappingsDeviceTypeIds = new GroupMappingDeviceTypeIds();
			}

			public TblDeviceTypeInGroupMappings DeviceTypeInGroupMappings { get; }

			public TblSecurityUsers SecurityUsers { get; }

			public TblPropertyBasedGroupMapings PropertyBasedGroupMappings { get; }
			public TblGroupMappingsCustomAttributes GroupMappingsCustomAttributes { get; }
			public TblDeviceGroups DeviceGroups { get; }
			public GroupMappingDeviceTypeIds GroupMappingsDeviceTypeIds { get; }

		}

		/// <summary>
		/// Derived table with one row per mapping that has device types. The row holds the mapping
		/// id and its device type ids joined by ", ".
		/// </summary>
		public class GroupMappingDeviceTypeIds : DerivedTableBase
		{
			public Int32CustomColumn GroupMappingId { get; }
			public StringCustomColumn DeviceTypeIds { get; }

			public GroupMappingDeviceTypeIds(Alias alias = default)
				: base(alias)
			{
				GroupMappingId = CreateInt32Column(nameof(GroupMappingId));
				DeviceTypeIds = CreateStringColumn(nameof(DeviceTypeIds));
			}

			protected override IExprSubQuery CreateQuery()
			{
				var deviceMappingGroups = AllTables.GetDeviceTypeInGroupMappings();
				var deviceType = AllTables.GetDeviceTypes();

				// The inner join drops links to device type ids missing from the device types
				// table. Grouping by mapping id gives one aggregated string per mapping. ISNULL
				// turns a null aggregate into an empty string.
				var deviceMappingGroupsWithDeviceId = SqQueryBuilder
					.Select(
						deviceMappingGroups.GroupMappingId.As(GroupMappingId),
						SqQueryBuilder.IsNull(SqQueryBuilder.ScalarFunctionSys("STRING_AGG", deviceType.Id, ", "), "").As(DeviceTypeIds))
					.From(deviceMappingGroups)
					.InnerJoin(deviceType, deviceType.Id == deviceMappingGroups.DeviceTypeId)
					.GroupBy(deviceMappingGroups.GroupMappingId)
					.Done();

				return deviceMappingGroupsWithDeviceId;
			}
		}

		/// <summary>
		/// Reads the columns that come from the joined tables rather than from the mapping DTO.
		/// </summary>
		private class ExtraFields
		{
			public static IReadOnlyList<IExprSelecting> GetColumns(PrimaryTables tables) =>
				new List<IExprSelecting>
				{
				tables.SecurityUsers.FullName,
				tables.GroupMappingsDeviceTypeIds.DeviceTypeIds,
				tables.DeviceGroups.ParentId
				};

			/// <summary>
			/// DeviceTypeIds is checked for DB null by column name before reading, because the left
			/// join leaves it null for mappings without device types.
			/// </summary>
			public static ExtraFields Read(ISqDataRecordReader r, PrimaryTables tables) =>
				new()
				{
					SecurityUserName = tables.SecurityUsers.FullName.Read(r),
					DeviceTypeIds = r.IsDBNull(tables.GroupMappingsDeviceTypeIds.DeviceTypeIds.ColumnName.Name) == true ? null : tables.GroupMappingsDeviceTypeIds.DeviceTypeIds.Read(r),
					TargetGroupParentId = tables.DeviceGroups.ParentId.Read(r)
				};

			public string SecurityUserName { get; set; }
			public string DeviceTypeIds { get; set; }
			public int? TargetGroupParentId { get; set; }
		}
	}
}
