/*
 * Builds and runs one paged, sorted, permission-filtered SqExpress query over property-based group
 * mappings and turns each row into a PropertyBasedGroupMaping. GetAllGroupMappingsAsync joins each
 * mapping to its creator, its target group and an aggregated list of its device type ids. It ANDs
 * together an optional id list, a search filter, and a role-based permission predicate, then adds
 * ordering and offset/fetch. The search filter is parsed by GroupMappingFilterExpressionBuilder
 * and then rewritten by UpdateExpression, because device type, group path, custom attribute and
 * MappingProperty conditions cannot be matched directly against a column and become EXISTS
 * subqueries or enum literals. One PrimaryTables instance is passed through every step so that all
 * column references point at the same table objects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SqExpress;
using SqExpress.DataAccess;
using SqExpress.QueryBuilders.Select;
using SqExpress.Syntax;
using SqExpress.Syntax.Boolean;
using SqExpress.Syntax.Boolean.Predicate;
using SqExpress.Syntax.Functions;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Select;
using SqExpress.Syntax.Value;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.DtoModels;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.DataStructures.SqModels;
using Dratavo.IoT.ManagementServer.DataStructures.SqTables;
using Dratavo.IoT.ManagementServer.ErrorHandling;
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.Utilities.Extensions;

namespace Dratavo.IoT.ManagementServer.Services.Database.QueryBuilders
{
    public class GroupMappingDataQueryBuilder
    {
        /// <summary>
        /// This gets all group mappings details from property based grouping table.
        /// </summary>
        /// <param name="ctx">ApplicationDbContext.</param>
        /// <returns>group mappings details.</returns>
        public static async Task<DataPage<DataStructures.Settings.PropertyBasedGroupMaping>> GetAllGroupMappingsAsync(
            ApplicationDbContext ctx,
            FilterExBoolBase searchFilter,
            string sortProperty,
            bool sortAsc,
            int skip,
            int take,
            UserAllRolesQuery tUserRoles,
            IReadOnlyList<int> id)
        {
            // Every column in the select list, joins, filters, ordering and row reader comes from
            // this one instance, so all expressions refer to the same table objects.
            var tables = new PrimaryTables();
            // The mapping's own columns plus the creator's full name, the aggregated device type
            // ids and the target group's parent id; ReadDevice reads back exactly these.
            var columns = SqPropertyBasedGroupMappingEfDto.GetColumns(tables.PropertyBasedGroupMappings)
                .Combine(ExtraFields.GetColumns(tables));
            await using var db = ctx.CreateSqDatabase();
            // A non-empty id list restricts the result to those mappings, and a search filter
            // below is combined with this condition.
            ExprBoolean filterQuery = null;
            // A null or empty id list adds no id condition.
            if(id is {Count: > 0})
            {
                filterQuery = tables.PropertyBasedGroupMappings.Id.In(id);
            }
            if (searchFilter is not null)
            {
                var filterBuilder = new GroupMappingFilterExpressionBuilder(tables);
                // The visitor produces the raw boolean expression; column names it emits (such as
                // "devicetype", "targetgrouppath" or a name containing "#") are rewritten later by
                // UpdateExpression.
                var searchQuery = (ExprBoolean) searchFilter.Accept(filterBuilder);

                // The condition count is read after Accept has walked the whole filter, so it
                // covers every condition in the search.
                if (filterBuilder.GetConditionsCount() > SavedSearchesService.MaxSearchConditionsAllowed)
                {
                    throw new InvalidArgumentException(ErrorCode.SearchConditionLimitExceeded, "Group Mapping Search has exceeded the conditions limit");
                }
                //carry out device type and custom column query updates here

                filterQuery = filterQuery & UpdateExpression(searchQuery, tables, tUserRoles);
            }

            // Inner joins to users and device groups mean a mapping appears only if its creator
            // and target group rows exist; the left join keeps mappings that have no device types.
            var query = GetDeviceTablesPrimaryJoin(tables, columns);

            // Null when no role query is given, in which case no permission condition is built.
            ExprBoolean permissionsExpression =FilterByPermissions(tables, tUserRoles);

            // Permission and filter conditions are combined with AND and applied once as the WHERE
            // clause.
            var data = query.Where(permissionsExpression & filterQuery).Done();

            // Ordering is added after the WHERE so that a custom-attribute sort can left-join its
            // attribute table onto the already filtered query.
            var finalQuery = GetOrderByItems(tables, data, sortProperty, sortAsc);
            DataPage<DataStructures.Settings.PropertyBasedGroupMaping> rtn;
            // When skip and take are both zero, only an offset of zero is applied and no take is
            // passed, so no row limit is set; otherwise skip rows are skipped and take rows are
            // returned.
            if (skip == 0 && take == 0)
            {
                rtn = await finalQuery.AddOffsetFetch(skip).QueryPage(db, r => ReadDevice(r, tables));
            }
            else
            {
                rtn = await finalQuery.AddOffsetFetch(skip, take).QueryPage(db, r => ReadDevice(r, tables));
            }
            return rtn;
        }

        /// <summary>
        /// Wraps the per-role predicate in EXISTS over the user's role rows, so a mapping is
        /// visible when any one of the user's roles allows it.
        /// </summary>
        private static ExprBoolean FilterByPermissions(
            PrimaryTables tables, UserAllRolesQuery tUserRoles)
        {
            if (tUserRoles is null)
            {
                return null;
            }

            return SqQueryBuilder.Exists(
                SqQueryBuilder
                    .SelectOne()
                    .From(tUserRoles)
                    .Where(GetAllowedGroupMappingsQueryPredicateBySecRole(tUserRoles.SecurityRoleId, tables)));
        }

        /// <summary>
        /// Builds the condition that one role, given by roleId, may see the current mapping row.
        /// The condition is an OR of five cases: the role has a Device permission other than
        /// NoAccess; one of the role's device groups is an ancestor, in the group closure table, of
        /// the target group or of any source group; the role has no device type restrictions; the
        /// mapping has no device types; or one of the role's device types is an ancestor of one of
        /// the mapping's device types.
        /// </summary>
        private static ExprBoolean GetAllowedGroupMappingsQueryPredicateBySecRole(
            ExprColumn roleId,
            PrimaryTables tables)
        {
            var groupMappings = tables.PropertyBasedGroupMappings;
            var securityRoleDeviceGroupsTable = AllTables.GetSecurityRoleDeviceGroups();
            var deviceGroupClosuresTable = AllTables.GetDeviceGroupClosure();
            var rolePermissionsTable = AllTables.GetRolePermissions();
            var securityRoleDeviceTypesTable = AllTables.GetSecurityRoleDeviceTypes();
            var deviceTypeClosuresTable = AllTables.GetDeviceTypeClosure();
            // Every subquery refers to tables.PropertyBasedGroupMappings from the outer query, so
            // each one is evaluated per mapping row.
            var predicate =
                SqQueryBuilder.Exists(
                    SqQueryBuilder
                        .SelectOne()
                        .From(rolePermissionsTable)
                        .Where(rolePermissionsTable.RoleId == roleId
                            & rolePermissionsTable.PermissionType == (int)PermissionType.Device
                            & rolePermissionsTable.AccessLevel != (int)PermissionLevel.NoAccess))
                |
                SqQueryBuilder
                    .Exists(
                        SqQueryBuilder	
                            .SelectOne()
                            .From(deviceGroupClosuresTable)
                            .InnerJoin(securityRoleDeviceGroupsTable,
                                on: securityRoleDeviceGroupsTable.DeviceGroupId == deviceGroupClosuresTable.ParentId)
                            .Where((groupMappings.TargetGroupId == deviceGroupClosuresTable.Id
                                | deviceGroupClosuresTable.Id.In(GetSourceGroupIdsQuery(tables)))
                                & securityRoleDeviceGroupsTable.SecurityRoleId == roleId
                                )
                    )
                |
                !SqQueryBuilder
                    .Exists(
                        SqQueryBuilder	
                            .SelectOne()
                            .From(securityRoleDeviceTypesTable)
                            .Where(securityRoleDeviceTypesTable.SecurityRoleId == roleId)
                    )
                |
                !CheckDeviceTypeIdsExistsQuery(tables)
                |
                    SqQueryBuilder
                        .Exists(
                            SqQueryBuilder	
                                .SelectOne()
                                .From(securityRoleDeviceTypesTable)
                                .InnerJoin(deviceTypeClosuresTable,
                                    on: deviceTypeClosuresTable.ParentId == securityRoleDeviceTypesTable.DeviceTypeId)
                                .Where(securityRoleDeviceTypesTable.SecurityRoleId == roleId
                                     & deviceTypeClosuresTable.Id.In(GetDeviceTypeIdsQuery(tables))
                                     )
                        );

            return predicate;
        }

        /// <summary>
        /// Starts the SELECT: mapping rows joined to their creating user, their target device
        /// group, and the derived per-mapping device type id list.
        /// </summary>
        private static IQuerySpecificationBuilderJoin GetDeviceTablesPrimaryJoin(PrimaryTables tables, IReadOnlyList<IExprSelecting> columns)
            => SqQueryBuilder.Select(columns)
                .From(tables.PropertyBasedGroupMappings)
                .InnerJoin(tables.SecurityUsers,
                    on: tables.PropertyBasedGroupMappings.CreatedByUserId == tables.SecurityUsers.Id)
                .InnerJoin(tables.DeviceGroups,
                    on: tables.PropertyBasedGroupMappings.TargetGroupId == tables.DeviceGroups.Id)
                .LeftJoin(tables.GroupMappingsDeviceTypeIds,
                    on: tables.PropertyBasedGroupMappings.Id == tables.GroupMappingsDeviceTypeIds.GroupMappingId);

        /// <summary>
        /// Maps one result row to a PropertyBasedGroupMaping, taking mapping fields from the DTO
        /// reader and the joined values from ExtraFields.
        /// </summary>
        private static DataStructures.Settings.PropertyBasedGroupMaping ReadDevice(ISqDataRecordReader r, PrimaryTables tables)
        {
            var groupMappingDto = SqPropertyBasedGroupMappingEfDto.Read(r, tables.PropertyBasedGroupMappings);
            var extra = ExtraFields.Read(r, tables);

            // CreatedByUser and TargetGroup are only partly filled: the user gets its id and the
            // name read from the FullName column, and the group gets only its id and parent id.
            var result = new DataStructures.Settings.PropertyBasedGroupMaping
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
                MappingProperty = (DataStructures.Settings.MappingProperty)groupMappingDto.MappingProperty,
                CreatedByUserId = groupMappingDto.CreatedByUserId,
                CreatedByUser = new SecurityUser
                {
                    Id = groupMappingDto.CreatedByUserId,
                    UserName = extra.SecurityUserName
                },
                TargetGroupId = groupMappingDto.TargetGroupId,
                TargetGroup = new DataStructures.ManagementServerEntities.DeviceGroup
                {
                    Id = groupMappingDto.TargetGroupId,
                    ParentId = extra.TargetGroupParentId
                },
                SourceGroupIdsString = groupMappingDto.SourceGroupIdsString
            };
            // DeviceTypeIds is null for mappings without device types, and then
            // DeviceTypesInGroupMapping is left unset.
            if (extra.DeviceTypeIds != null)
            {
                // The aggregate uses ", " as separator, so "4, 9" splits into "4" and " 9";
                // int.Parse accepts the leading space, giving device type ids 4 and 9.
                var deviceTypeIdsArray = extra.DeviceTypeIds.Split(",");
                result.DeviceTypesInGroupMapping = deviceTypeIdsArray.Select(deviceTypeId => new DataStructures.DeviceTypeInGroupMapping
                {
                    DeviceTypeId = int.Parse(deviceTypeId),
                    GroupMappingId = groupMappingDto.Id
                }).ToList();
            }

            return result;
        }

        /// <summary>
        /// Orders by the requested field with nulls placed after non-null values when ascending and
        /// before them when descending. The fallback is ordering by mapping id.
        /// </summary>
        private static ExprSelect GetOrderByItems(PrimaryTables tables, ExprQuerySpecification query, string searchField, bool asc)
        {
            var items = new List<ExprOrderByItem>();
            var colName = GetColumnName(tables,searchField);

            // A sort field containing "#" is a custom attribute id: the attribute table is
            // left-joined on this mapping and that attribute id, and its value is used as the sort
            // column.
            if (searchField is not null && searchField.Contains("#") )
            {
                var attrTable = AllTables.GetGroupMappingsCustomAttributes();
                colName = attrTable.AttributeValue;

                query = query.WithLeftJoin(attrTable,
                    attrTable.MappingId == tables.PropertyBasedGroupMappings.Id
                    & attrTable.AttributeId == searchField);
            }

            if (colName is not null)
            {
                // CASE WHEN col IS NULL THEN 1 ELSE 0 sorts in the same direction as the column.
                // Ascending puts non-null rows (0) before null rows (1); descending reverses this.
                var nullordering = SqQueryBuilder.Case()
                    .When(SqQueryBuilder.IsNull(colName))
                    .Then(1).Else(0);
                items.Add(asc ? SqQueryBuilder.Asc(nullordering) : SqQueryBuilder.Desc(nullordering));
                items.Add(asc ? SqQueryBuilder.Asc(colName) : SqQueryBuilder.Desc(colName));
            }

            // Reached when the sort field is null or empty, since GetColumnName then returns null.
            if (items.Count < 1)
            {
                items.Add(asc ? SqQueryBuilder.Asc(tables.PropertyBasedGroupMappings.Id) : SqQueryBuilder.Desc(tables.PropertyBasedGroupMappings.Id));
            }
            return query.AddOrderBy(items);
        }

        /// <summary>
        /// Maps a sort field name, case-insensitively, to a column expression, and returns null for
        /// a null or empty name.
        /// </summary>
        public static ExprValue GetColumnName(PrimaryTables tables, string name)
        {
            if (name.IsNullOrEmpty())
            {
                return null;
            }

            // Names that are not known map to an unqualified column with that name, so they must
            // match a column or alias that the query itself produces.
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
                //null cause we are creating a new column for group path. 
                "targetgrouppath" => new ExprColumn(null, "targetgrouppath"),
                "sourcegrouppath" => new ExprColumn(null, "sourcegrouppath"),
                _ => new ExprColumn(null, name)
            };

        }

        /// <summary>
        /// Rewrites a parsed search filter node by node. Each predicate goes through the device
        /// type, group path and custom attribute rewriters in turn. Each rewriter returns the node
        /// unchanged unless the node's first column has the name it handles. Comparisons of
        /// MappingProperty against a string literal are then turned into comparisons against the
        /// enum's integer value.
        /// </summary>
        public static ExprBoolean UpdateExpression(ExprBoolean filterQuery, PrimaryTables tables, UserAllRolesQuery tUserRoles)
        {
            return (ExprBoolean)filterQuery.SyntaxTree().Modify(node =>
            {
                // Each rewriter checks the node again, because an earlier rewriter may have
                // replaced it with an expression of another kind.
                if (node is ExprPredicate devicetypePredicate)
                {
                    node = FixDeviceTypePropertyPredicate(devicetypePredicate, tables, tUserRoles);
                }

                if (node is ExprPredicate grouptypePredicate)
                {
                    
                    node = FixGroupPathPropertyPredicate(grouptypePredicate, tables, tUserRoles);
                }

                if(node is ExprPredicate predicate)
                {
                    node = FixCustomAttributePredicate(predicate, tables);
                }

                //Enum conversion from string to integer
                if (node is ExprPredicateLeftRight p)
                {
                    //comparing left side of predicate with name of column property in db
                    if (p.Left is ExprColumn c && c.ColumnName.Name == nameof(DataStructures.Settings.PropertyBasedGroupMaping.MappingProperty)
                        && p.Right is ExprStringLiteral r)
                    {
                        // Only the string literal on the right side is replaced; the column on the
                        // left is kept.
                        return p.SyntaxTree().Modify(n =>
                        {
                            //enum conversion. comparing right node of predicate with enum names and sending enum int value
                            if (n is ExprStringLiteral s)
                            {
                                // This value is kept when no enum name contains the search text.
                                var value = -100;
                                // Each enum name, lowercased, is tested for containing the search
                                // text, and a later match overwrites an earlier one. For example,
                                // "host" gives HOSTNAME; "d" is found in both "ipaddress" and
                                // "fqdn", so it ends as FQDN.
                                if (DataStructures.Settings.MappingProperty.IPADDRESS.ToString().ToLower().Contains(s.Value.ToLower()))
                                {
                                    value = (int) DataStructures.Settings.MappingProperty.IPADDRESS;
                                }

                                if (DataStructures.Settings.MappingProperty.HOSTNAME.ToString().ToLower().Contains(s.Value.ToLower()))
                                {
                                    value = (int) DataStructures.Settings.MappingProperty.HOSTNAME;
                                }

                                if (DataStructures.Settings.MappingProperty.FQDN.ToString().ToLower().Contains(s.Value.ToLower()))
                                {
                                    value = (int) DataStructures.Settings.MappingProperty.FQDN;
                                }

                                return SqQueryBuilder.Literal(value);
                            }
                            return n;
                        });
                    }
                }

                return node;
            });
        }

        /// <summary>
        /// this method check the set conditions of device type in filter query and reformats the search query to work with device type conditions.
        /// </summary>
        /// <param name="predicate">Predicate of Where clause.</param>
        /// <param name="tables">primary Tables.</param>
        private static ExprBoolean FixDeviceTypePropertyPredicate(ExprPredicate predicate, PrimaryTables tables,UserAllRolesQuery tUserRoles)
        {

            // Only the first column found in the predicate is checked; "devicetype" is the
            // unqualified column name that GetColumnName produces for that field.
            string tableName = predicate.SyntaxTree().Descendants().OfType<ExprColumn>().FirstOrDefault()?.ColumnName.Name;

            if (tableName is null || !tableName.Equals("devicetype"))
            {
                return predicate;
            }

            string predicateLiteral = "";
            ExprBoolean customExpression = null;
            bool isNegatedExpression = false;

            var deviceTypes = AllTables.GetDeviceTypes();
            var deviceTypeClosure = Dratavo.IoT.ManagementServer.DataStructures.SqTables.AllTables.GetDeviceTypeClosure();

            // LIKE keeps its pattern and is applied to the device type name.
            if (predicate is ExprLike l)
            {
                predicateLiteral = l.Pattern.Value;
                customExpression = SqQueryBuilder.Like(deviceTypes.Name, predicateLiteral);
            }

            // Equality expects a string literal on the right and compares it against the device
            // type name.
            if (predicate is ExprBooleanEq e)
            {
                predicateLiteral = ((ExprStringLiteral)e.Right).Value;
                customExpression = deviceTypes.Name == predicateLiteral;
            }

            // Not-equal is built as an equality match and the whole EXISTS is negated afterwards.
            // A mapping therefore passes when none of its device types match, including a mapping
            // with no device types.
            if (predicate is ExprBooleanNotEq ne)
            {
                predicateLiteral = ((ExprStringLiteral)ne.Right).Value;
                isNegatedExpression = true;
                customExpression = deviceTypes.Name == predicateLiteral;
            }

            // True when the closure table lists, under one of this mapping's device types, a
            // device type whose name matches and whose ancestor the user's roles are allowed to
            // see.
            var queryPredicate =  SqQueryBuilder.Exists(SqQueryBuilder.SelectOne()
                .From(deviceTypeClosure)
                .InnerJoin(deviceTypes, deviceTypeClosure.Id == deviceTypes.Id)
                .Where(customExpression & deviceTypeClosure.ParentId.In(GetDeviceTypeIdsQuery(tables))
                    & QueryBuilderCommon.GetDeviceTypesPermissionsPredicate(deviceTypeClosure.ParentId, tUserRoles)));

            // For not-equal, the EXISTS built above is wrapped in NOT.
            return isNegatedExpression switch
            {
                false => queryPredicate,
                true => !queryPredicate,
            };

        }


        /// <summary>
        /// Rewrites a predicate on a custom attribute into an EXISTS over this mapping's attribute
        /// rows. A custom attribute is marked by a column name containing "#", and that full name
        /// is used as the attribute id.
        /// </summary>
        private static ExprBoolean FixCustomAttributePredicate(ExprPredicate predicate, PrimaryTables tables)
        {
            string? colName = predicate.SyntaxTree().Descendants().OfType<ExprColumn>().FirstOrDefault()?.ColumnName.Name;

            // Names without "#" are regular columns and are returned unchanged.
            if (colName is null || !colName.Contains("#"))
            {
                return predicate;
            }

            string predicateLiteral = "";
            ExprBoolean customExpression = null;
            bool isNegatedExpression = false;


            var groupMappings = tables.PropertyBasedGroupMappings;
            var gmca = tables.GroupMappingsCustomAttributes;

            if (predicate is ExprLike l)
            {
 
                predicateLiteral = l.Pattern.Value;
                customExpression = SqQueryBuilder.Like(gmca.AttributeValue, predicateLiteral);
            }

            if (predicate is ExprBooleanEq e)
            {
                 
                // Equality compares against the right-hand expression as given, so it does not
                // have to be a string literal.
                customExpression = gmca.AttributeValue == e.Right;
            }

            // As with device types, not-equal negates the EXISTS, so mappings that lack the
            // attribute altogether also pass.
            if (predicate is ExprBooleanNotEq ne)
            {
                predicateLiteral = ((ExprStringLiteral)ne.Right).Value;
                isNegatedExpression = true;
                customExpression = gmca.AttributeValue == predicateLiteral;
            }
              
            // Matches an attribute row that belongs to this mapping, has this attribute id, and
            // has a value satisfying the comparison.
            var queryPredicate = SqQueryBuilder.Exists(SqQueryBuilder.SelectOne()
                .From(gmca)
                .Where((gmca.MappingId == groupMappings.Id )
                    & (gmca.AttributeId == colName) & customExpression));

            return isNegatedExpression switch
            {
                false => queryPredicate,
                true => !queryPredicate,
            };
        }

        /// <summary>
        /// check the set conditions of group path in filter query and reformats the search query to work with group path using subquery.
        /// </summary>
        /// <param name="predicate">Predicate of Where clause.</param>
        /// <param name="tables">primary Tables.</param>
        private static ExprBoolean FixGroupPathPropertyPredicate(ExprPredicate predicate, PrimaryTables tables,UserAllRolesQuery tUserRoles)
        {
            // Handles both "targetgrouppath" and "sourcegrouppath"; other predicates are returned
            // unchanged.
            string tableName = predicate.SyntaxTree().Descendants().OfType<ExprColumn>().FirstOrDefault()?.ColumnName.Name;

            if (tableName is null || (!tableName.Equals("targetgrouppath") && !tableName.Equals("sourcegrouppath")))
            {
                return predicate;
            }

            // Target paths are matched against the single TargetGroupId; source paths are matched
            // against every id in SourceGroupIdsString.
            bool isTarget = tableName.Equals("targetgrouppath");
            string predicateLiteral = "";
            bool negatedGroupPath = false;
            bool isExactMatchFromStart = false;
            bool isExactMatchFromEnd = false;

            bool isNegatedExpression = false;

            // Reads the path text from the predicate. For LIKE, a missing leading or trailing '%'
            // marks the path as anchored at the start or end. Equality and not-equal set
            // negatedGroupPath, which here means an exact full-path match: every segment is
            // compared by equality and the first segment must be a root group.
            void GetPredicateLiteralFromExpression()
            {
                if (predicate is ExprLike l)
                {
                    predicateLiteral = l.Pattern.Value;
                    // 'Root/Sub%' sets isExactMatchFromStart and leaves isExactMatchFromEnd false;
                    // '%Sub%' sets neither.
                    if (predicateLiteral[0] != '%')
                    {
                        isExactMatchFromStart = true;
                    }

                    if (predicateLiteral[predicateLiteral.Length - 1] != '%')
                    {
                        isExactMatchFromEnd = true;
                    }
                }

                if (predicate is ExprBooleanEq e)
                {
                    predicateLiteral = ((ExprStringLiteral)e.Right).Value;
                    negatedGroupPath = true;
                }

                if (predicate is ExprBooleanNotEq ne)
                {
                    predicateLiteral = ((ExprStringLiteral)ne.Right).Value;
                    negatedGroupPath = true;
                    isNegatedExpression = true;
                }
            }
            GetPredicateLiteralFromExpression();

            // Splits the path on "/" and drops empty parts. For example, "%Root/Sub%" becomes
            // ["Root", "Sub"] and "/Root/" becomes ["Root"].
            var groupNames = predicateLiteral.Trim('%').Split("/").Where(x => !string.IsNullOrEmpty(x)).ToArray();
            if (groupNames.Length == 0)
            {
                // A path made only of "/" is treated as the top level. LIKE '%/%' and not-equal
                // "/" become an always-true comparison; equality with "/" and any other empty path
                // become always false.
                if (predicateLiteral.Trim('%').Equals("/") && (!negatedGroupPath || isNegatedExpression))
                {
                    return SqQueryBuilder.Literal(true) == SqQueryBuilder.Literal(true);
                }
                return SqQueryBuilder.Literal(true) == SqQueryBuilder.Literal(false);
            }

            var deviceGroupClosure = AllTables.GetDeviceGroupClosure();
            var deviceGroups = AllTables.GetDeviceGroups();

            // The chain starts at one device group; each further path segment joins a child group
            // onto it.
            var subSubQuery = SqQueryBuilder
                .SelectOne()
                .From(deviceGroups);

            ExprBoolean customExpression = null;
            for (int i = 0; i < groupNames.Length; i++)
            {
                string currentGroupName = groupNames[i];
                bool isFirstIteration = i == 0;
                bool isLastItereation = i == groupNames.Length - 1;

                // For an unanchored LIKE, the first segment may end any group name and the last
                // segment may start any group name. With a single segment, both apply, so "Sub"
                // becomes "%Sub%".
                if (isFirstIteration && !negatedGroupPath && !isExactMatchFromStart)
                {
                    currentGroupName = "%" + currentGroupName;
                }

                if (isLastItereation && !negatedGroupPath && !isExactMatchFromEnd)
                {
                    currentGroupName = $"{currentGroupName}%";
                }

                // The first segment is matched on the starting group, with its permission check.
                // An exact path also requires that group to have no parent.
                if (isFirstIteration)
                {
                    customExpression = negatedGroupPath ?
                      (deviceGroups.GroupName == currentGroupName
                        & SqQueryBuilder.IsNull(deviceGroups.ParentId)) : SqQueryBuilder.Like(deviceGroups.GroupName, currentGroupName);
                    customExpression &= DeviceDataQueryBuilder.GetGroupPermissionsPredicate(deviceGroups.Id, tUserRoles);
                    
                    // A LIKE path anchored at the start must also begin at a root group.
                    if(isExactMatchFromStart)
                    {
                        customExpression &= SqQueryBuilder.IsNull(deviceGroups.ParentId); 
                    }
                }
                else
                {
                    // A new table object is needed for each level so that each joined group gets
                    // its own alias.
                    var previousGroup = AllTables.GetDeviceGroups();

                    // The next group must be a direct child of the group matched at the previous
                    // level.
                    subSubQuery = subSubQuery.InnerJoin(previousGroup,
                    previousGroup.ParentId == deviceGroups.Id);
                    // Permission is checked on the newly joined child group before deviceGroups is
                    // moved on to it.
                    customExpression = customExpression & (negatedGroupPath || !isLastItereation ?
                      previousGroup.GroupName == currentGroupName : SqQueryBuilder.Like(previousGroup.GroupName, currentGroupName));
                    customExpression &= DeviceDataQueryBuilder.GetGroupPermissionsPredicate(previousGroup.Id, tUserRoles);

                    // deviceGroups now points at the deepest matched group, so after the loop it
                    // stands for the group at the end of the path.
                    deviceGroups = previousGroup;
                }
            }

            var filterQuery = (ExprBoolean)null;

            // For an exact or end-anchored path, the target group must be that end group.
            // Otherwise the target group may be the end group or any group the closure table lists
            // beneath it.
            if (isTarget)
            {
                filterQuery = SqQueryBuilder.Exists(SqQueryBuilder.SelectOne()
                .From(deviceGroupClosure)
                .Where(SqQueryBuilder.Exists(
                    subSubQuery
                        .Where(customExpression
                        & (deviceGroupClosure.ParentId == deviceGroups.Id))
                    )
                & ((negatedGroupPath || isExactMatchFromEnd)
                    ? deviceGroupClosure.ParentId == tables.PropertyBasedGroupMappings.TargetGroupId
                    : deviceGroupClosure.Id == tables.PropertyBasedGroupMappings.TargetGroupId)));
            }
            else
            {
                // Same test as for the target group, applied to each source group id stored as
                // JSON on the mapping; one matching source group is enough.
                filterQuery = SqQueryBuilder
                .Exists(SqQueryBuilder.SelectOne()
                .From(deviceGroupClosure)
                .Where(SqQueryBuilder.Exists(
                        subSubQuery
                            .Where(customExpression
                            & (deviceGroupClosure.ParentId == deviceGroups.Id))
                        )
                & ((negatedGroupPath || isExactMatchFromEnd)
                    ? deviceGroupClosure.ParentId.In(GetSourceGroupIdsQuery(tables))
                    : deviceGroupClosure.Id.In(GetSourceGroupIdsQuery(tables))
                    )));
            }

            // Only not-equal negates the result, so a mapping passes when none of its groups lie
            // on that exact path.
            return isNegatedExpression switch
            {
                false => filterQuery,
                true => !filterQuery
            };
        }

        /// <summary>
        /// Reads SourceGroupIdsString as a JSON array with SQL Server's OPENJSON and returns each
        /// element's value cast to int. For example, "[3,7]" yields rows 3 and 7. Mappings with a
        /// null string yield no rows.
        /// </summary>
        private static IQuerySpecificationBuilderFiltered GetSourceGroupIdsQuery(PrimaryTables tables)
        {
            var pbGroupMappingsTable = tables.PropertyBasedGroupMappings;
            var dataAlias = SqQueryBuilder.TableAlias();
            return SqQueryBuilder.Select(SqQueryBuilder.Cast(dataAlias.Column("value"), SqQueryBuilder.SqlType.Int32).As("value"))
                .From(SqQueryBuilder.TableFunctionSys("OPENJSON", pbGroupMappingsTable.SourceGroupIdsString).As(dataAlias))
                .Where(SqQueryBuilder.IsNotNull(pbGroupMappingsTable.SourceGroupIdsString));
        }

        /// <summary>
        /// True when the current mapping has at least one device type row; the permission predicate
        /// uses its negation to let mappings without device types through.
        /// </summary>
        private static ExprExists CheckDeviceTypeIdsExistsQuery(PrimaryTables tables)
        {
            var pbGroupMappingsTable = tables.PropertyBasedGroupMappings;
            var dtGroupMappingsTable = tables.DeviceTypeInGroupMappings;
            return SqQueryBuilder.Exists(SqQueryBuilder
                .SelectOne()
                .From(dtGroupMappingsTable)
                .Where(dtGroupMappingsTable.GroupMappingId == pbGroupMappingsTable.Id));
        }

        /// <summary>
        /// Correlated subquery listing the device type ids of the current mapping row.
        /// </summary>
        private static IQuerySpecificationBuilderFiltered GetDeviceTypeIdsQuery(PrimaryTables tables)
        {
            var pbGroupMappingsTable = tables.PropertyBasedGroupMappings;
            var dtGroupMappingsTable = tables.DeviceTypeInGroupMappings;
            return SqQueryBuilder
                 .Select(dtGroupMappingsTable.DeviceTypeId)
                 .From(dtGroupMappingsTable)
                 .Where(dtGroupMappingsTable.GroupMappingId == pbGroupMappingsTable.Id);
        }

        /// <summary>
        /// Holds the table objects for one query. Its constructor is internal, so instances are
        /// created only within this assembly.
        /// </summary>
        public class PrimaryTables
        {
            internal PrimaryTables()
            {
                PropertyBasedGroupMappings = AllTables.GetPropertyBasedGroupMapings();
                SecurityUsers = AllTables.GetSecurityUsers();
                DeviceTypeInGroupMappings = AllTables.GetDeviceTypeInGroupMappings();
                GroupMappingsCustomAttributes = AllTables.GetGroupMappingsCustomAttributes();
                DeviceGroups = AllTables.GetDeviceGroups();
                // Derived table rather than a plain table: it yields one row per mapping that has
                // device types.
                GroupMappingsDeviceTypeIds = new GroupMappingDeviceTypeIds();

            }
            public TblDeviceTypeInGroupMappings DeviceTypeInGroupMappings { get; }
            public TblSecurityUsers SecurityUsers { get; }
            public TblPropertyBasedGroupMapings PropertyBasedGroupMappings { get; }
            public TblGroupMappingsCustomAttributes GroupMappingsCustomAttributes { get; }
            public TblDeviceGroups DeviceGroups { get; }

            public GroupMappingDeviceTypeIds GroupMappingsDeviceTypeIds { get; }

        }
        /// <summary>
        /// Derived table giving, for each mapping, its device type ids joined into one string. It
        /// is left-joined in GetDeviceTablesPrimaryJoin and read through ExtraFields.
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

            /// <summary>
            /// Groups device type links by mapping and aggregates the ids with STRING_AGG, using ",
            /// " as separator. The inner join to device types keeps only ids whose device type row
            /// exists, and ISNULL turns a null aggregate into an empty string.
            /// </summary>
            protected override IExprSubQuery CreateQuery()
            {

                var tblDtGroupMapping = Dratavo.IoT.ManagementServer.DataStructures.SqTables.AllTables.GetDeviceTypeInGroupMappings();
                var tblDeviceTypes = Dratavo.IoT.ManagementServer.DataStructures.SqTables.AllTables.GetDeviceTypes();

                //for filter to work we need to send string.
                var queryExp = SqQueryBuilder.Select(tblDtGroupMapping.GroupMappingId.As(GroupMappingId),SqQueryBuilder.IsNull(SqQueryBuilder.ScalarFunctionSys("STRING_AGG", tblDeviceTypes.Id, ", "),"").As(DeviceTypeIds)
                ).From(tblDtGroupMapping)
                .InnerJoin(tblDeviceTypes, on: tblDeviceTypes.Id == tblDtGroupMapping.DeviceTypeId)
                .GroupBy(tblDtGroupMapping.GroupMappingId)
                .Done();
                return queryExp;
            }
        }

        /// <summary>
        /// Carries the joined values that are not part of the mapping DTO. GetColumns and Read must
        /// list the same columns, or the reader will ask for columns the query never selected.
        /// </summary>
        private class ExtraFields
        {
            public static IReadOnlyList<IExprSelecting> GetColumns(PrimaryTables tables) =>
                [
                    tables.SecurityUsers.FullName,
                    tables.GroupMappingsDeviceTypeIds.DeviceTypeIds,
                    tables.DeviceGroups.ParentId
                ];

            /// <summary>
            /// DeviceTypeIds is checked for DBNull by column name first, because the left join
            /// leaves it null for mappings without device types.
            /// </summary>
            public static ExtraFields Read(ISqDataRecordReader r, PrimaryTables tables) => new()
            {
                SecurityUserName = tables.SecurityUsers.FullName.Read(r),
                DeviceTypeIds = r.IsDBNull(tables.GroupMappingsDeviceTypeIds.DeviceTypeIds.ColumnName.Name) ? null : tables.GroupMappingsDeviceTypeIds.DeviceTypeIds.Read(r),
                TargetGroupParentId = tables.DeviceGroups.ParentId.Read(r)
            };

            public string SecurityUserName { get; set; }
            public string DeviceTypeIds { get; set; }
            public int? TargetGroupParentId { get; set; }
        }
    }
}
