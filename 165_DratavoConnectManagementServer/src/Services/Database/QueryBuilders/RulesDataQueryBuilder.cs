/*
 * Loads rules, optionally limited to a set of rule types and to a user search filter, and maps
 * each row to a Rule. RulesFilterExpressionBuilder first turns the filter tree into SQL.
 * UpdateExpression then rewrites predicates on the devicename, devicetype and grouppath columns
 * into EXISTS subqueries, and turns MappingProperty text into numeric literals. Those subqueries
 * are correlated to the outer rule row through the rule group, device and device-type id views, so
 * one PrimaryTables instance must back both the main query and every rewrite.
 */
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SqModels;
using Dratavo.Connect.ManagementServer.DataStructures.SqTables;
using Dratavo.Connect.ManagementServer.DataStructures.SqViews;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Utilities.Extensions;
using SqExpress;
using SqExpress.QueryBuilders.Select;
using SqExpress.Syntax;
using SqExpress.Syntax.Boolean;
using SqExpress.Syntax.Boolean.Predicate;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Value;
using Dratavo.Connect.Common.Extensions;

namespace Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders;

public class RulesDataQueryBuilder
{
    /// <summary>
    /// Holds the table and view instances for one query. The id subqueries correlate against this
    /// rule table's alias, so a new instance is created per query and passed everywhere.
    /// </summary>
    public class PrimaryTables
    {
        internal PrimaryTables()
        {
            Rules = AllTables.GetRules();
            ViewRuleGroupIds = AllViews.GetRuleGroupIds();
            ViewRuleDeviceIds = AllViews.GetRuleDeviceIds();
            ViewRuleDeviceTypeIds = AllViews.GetRuleDeviceTypeIds();
        }

        public TblRules Rules { get; }

        public ViewRuleDeviceIds ViewRuleDeviceIds { get; }
        public ViewRuleDeviceTypeIds ViewRuleDeviceTypeIds { get; }

        public ViewRuleGroupIds ViewRuleGroupIds { get; }
    }

    /// <summary>
    /// Builds a SELECT over the rule columns with the type and filter conditions combined by AND,
    /// then reads every row into a Rule. Throws InvalidArgumentException when the filter uses more
    /// conditions than SavedSearchesService allows.
    /// </summary>
    public static async Task<List<Rule>> GetAllRulesFilteredAsync(
        ApplicationDbContext ctx,
        RuleType[] ruleTypes,
        FilterExBoolBase? searchFilter,
        UserAllRolesQuery? tUserRoles)
    {
        var tables = new PrimaryTables();

        var fc = SqRulesEfDto.GetColumns(tables.Rules);
        using var db = ctx.CreateSqDatabase();
        ExprBoolean? filterQuery = null;

        ExprBoolean? condition = null;

        if (ruleTypes != null)
        {
            // Rule types are stored as integers, so the enum values are cast before building the
            // IN list.
            var ruleTypesArray = ruleTypes.Select(ruletype => (int)ruletype).ToList();
            condition = tables.Rules.RuleType.In(ruleTypesArray);
        }

        if (searchFilter != null)
        {
            var rulesPredicateBuilder = new RulesFilterExpressionBuilder(tables);
            filterQuery = (ExprBoolean?)searchFilter.Accept(rulesPredicateBuilder);

            // The count is only known after Accept has walked the whole filter.
            if (rulesPredicateBuilder.GetConditionsCount() > SavedSearchesService.MaxSearchConditionsAllowed)
            {
                throw new InvalidArgumentException(ErrorCode.SavedSearchConditionsLimitExceeded,
                    "Rules Search has exceeded the conditions limit");
            }

            // Rewriting happens after the limit check, so the subqueries it adds do not count
            // toward the limit.
            filterQuery = UpdateExpression(filterQuery, tables, tUserRoles);
        }

        var result = await GetDeviceTablesPrimaryJoin(tables, fc)
            .Where(condition & filterQuery)
            .Done()
            .QueryList(db,
                r => ReadDevice(r, tables));
        return result;
    }

    /// <summary>
    /// Plain SELECT from the rule table with no joins; the virtual columns are resolved by
    /// correlated subqueries instead.
    /// </summary>
    private static IQuerySpecificationBuilderJoin GetDeviceTablesPrimaryJoin(PrimaryTables tables,
        IReadOnlyList<IExprSelecting> columns)
    {
        return
            SqQueryBuilder.Select(columns)
                .From(tables.Rules);
    }

    /// <summary>
    /// Copies the DTO's fields into the web Rule and casts the stored integer back to RuleType.
    /// </summary>
    private static Rule ReadDevice(
        ISqDataRecordReader r,
        PrimaryTables tables)
    {
        var device = SqRulesEfDto.Read(r, tables.Rules);

        var rule = new Rule
        {
            Id = device.Id,
            Name = device.Name,
            CreatedBy = device.CreatedBy,
            CreationDate = device.CreationDate,
            Description = device.Description,
            IsActive = device.IsActive,
            LastFired = device.LastFired,
            RuleJson = device.RuleJson,
            RuleType = (RuleType)device.RuleType
        };

        return rule;
    }

    /// <summary>
    /// Returns null for a null or empty name. Known names match case-insensitively and return typed
    /// rule columns. devicename, devicetype and grouppath return unqualified lowercase columns,
    /// which the fixers recognise by exact name, so "DeviceType" still gets rewritten. Any other
    /// name becomes an unqualified column with its original casing.
    /// </summary>
    public static ExprValue? GetColumnName(PrimaryTables tables, string? name)
    {
        if (name.IsNullOrEmpty())
        {
            return null;
        }

        switch (name?.ToLower()) // dynamic properties handled by UpdateExpression
        {
            case "name":
                return tables.Rules.Name;
            case "ruletype":
                return tables.Rules.RuleType;
            case "isactive":
                return tables.Rules.IsActive;
            case "creationdate":
                return tables.Rules.CreationDate;
            case "description":
                return tables.Rules.Description;
            case "devicename":
                return new ExprColumn(null, (ExprColumnName)"devicename");
            case "devicetype":
                return new ExprColumn(null, (ExprColumnName)"devicetype");
            case "grouppath":
                return new ExprColumn(null, (ExprColumnName)"grouppath");
        }

        return new ExprColumn(null, (ExprColumnName)name);
    }

    /// <summary>
    /// Walks the whole predicate tree once. Each predicate goes through the device type, group path
    /// and device name fixers in that order; each fixer returns it unchanged unless its first
    /// column names that fixer's column. A MappingProperty comparison against a string literal then
    /// has the literal replaced by the matching enum's integer.
    /// </summary>
    public static ExprBoolean UpdateExpression(ExprBoolean filterQuery, PrimaryTables tables,
        UserAllRolesQuery? tUserRoles)
    {
        return (ExprBoolean)filterQuery.SyntaxTree().Modify(node =>
        {
            if (node is ExprPredicate exprPredicate)
            {
                node = FixDeviceTypePropertyPredicate(exprPredicate, tables, tUserRoles);
            }

            if (node is ExprPredicate exprPredicate2)
            {
                node = FixGroupPathPropertyPredicate(exprPredicate2, tables, tUserRoles);
            }

            if (node is ExprPredicate exprPredicate3)
            {
                node = FixDeviceNamePropertyPredicate(exprPredicate3, tables, tUserRoles);
            }

            if (node is ExprPredicateLeftRight exprPredicateLeftRight)
            {
                // The column name is compared case-sensitively, so only an identifier written
                // exactly as MappingProperty is converted.
                if (exprPredicateLeftRight.Left is ExprColumn exprCol
                    && exprCol.ColumnName.Name == "MappingProperty"
                    && exprPredicateLeftRight.Right is ExprStringLiteral)
                {
                    return exprPredicateLeftRight.SyntaxTree().Modify(n =>
                    {
                        if (n is ExprStringLiteral str)
                        {
                            // -100 is kept when the text is contained in no MappingProperty name.
                            // A later match overwrites an earlier one, so text contained in
                            // several names, such as "device", resolves to DeviceGroup, while
                            // "owner" resolves to DeviceOwnership.
                            int value = -100;
                            if (MappingProperty.GroupMemberShip.ToString().ToLower().Contains(str.Value.ToLower()))
                            {
                                value = (int)MappingProperty.GroupMemberShip;
                            }

                            if (MappingProperty.DeviceOwnership.ToString().ToLower().Contains(str.Value.ToLower()))
                            {
                                value = (int)MappingProperty.DeviceOwnership;
                            }

                            if (MappingProperty.DeviceGroup.ToString().ToLower().Contains(str.Value.ToLower()))
                            {
                                value = (int)MappingProperty.DeviceGroup;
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
    /// Replaces a devicetype predicate with an EXISTS over the device-type closure. A rule matches
    /// when one of its device types appears as ParentId of a closure row whose Id names a matching
    /// type, and the user may view that parent. LIKE keeps its pattern and = compares exactly.
    /// &lt;&gt; builds the equality test and negates the whole EXISTS, meaning no related type has
    /// that name.
    /// </summary>
    private static ExprBoolean FixDeviceTypePropertyPredicate(ExprPredicate predicate, PrimaryTables tables,
        UserAllRolesQuery? tUserRoles)
    {
        // Only the first column found in the predicate decides whether it is a devicetype
        // comparison.
        var columnName = predicate.SyntaxTree().Descendants().OfType<ExprColumn>()
            .FirstOrDefault()?.ColumnName.Name;

        if (columnName == null || !columnName.Equals("devicetype"))
        {
            return predicate;
        }

        string pattern = "";
        ExprBoolean condition = null;
        bool isFixNeededForNOTQuery = false;
        var tElementTypes = AllTables.GetDeviceTypes();
        var tDeviceTypeClosure = AllTables.GetDeviceTypeClosure();

        if (predicate is ExprLike predicateLike)
        {
            pattern = predicateLike.Pattern.Value;
            condition = SqQueryBuilder.Like(tElementTypes.Name, pattern);
        }

        if (predicate is ExprBooleanEq predicateEq)
        {
            pattern = ((ExprStringLiteral)predicateEq.Right).Value;
            condition = tElementTypes.Name == pattern;
        }

        if (predicate is ExprBooleanNotEq predicateNotEq)
        {
            pattern = ((ExprStringLiteral)predicateNotEq.Right).Value;
            isFixNeededForNOTQuery = true;
            condition = tElementTypes.Name == pattern;
        }

        var exists = SqQueryBuilder.Exists(SqQueryBuilder.SelectOne().From(tDeviceTypeClosure)
            .InnerJoin(tElementTypes,
                tDeviceTypeClosure.Id == tElementTypes.Id)
            .Where(condition &
                   tDeviceTypeClosure.ParentId.In(GetDeviceTypeIdsQuery(tables))
                   & QueryBuilderCommon.GetDeviceTypesPermissionsPredicate(tDeviceTypeClosure.ParentId,
                       tUserRoles)
            ));

        if (!isFixNeededForNOTQuery)
        {
            return exists;
        }

        return !exists;
    }

    /// <summary>
    /// Same shape as the device type rewrite, over the device table. A rule matches when a device
    /// in its device id list has a matching name and, when roles are given, some role is allowed
    /// that device. &lt;&gt; again negates the whole EXISTS.
    /// </summary>
    private static ExprBoolean FixDeviceNamePropertyPredicate(ExprPredicate predicate, PrimaryTables tables,
        UserAllRolesQuery tUserRoles)
    {
        var columnName = predicate.SyntaxTree().Descendants().OfType<ExprColumn>()
            .FirstOrDefault()?.ColumnName.Name;

        if (columnName == null || !columnName.Equals("devicename"))
        {
            return predicate;
        }

        string pattern = "";
        ExprBoolean condition = null;
        bool isFixNeededForNOTQuery = false;
        var tElements = AllTables.GetDevices();

        if (predicate is ExprLike predicateLike)
        {
            pattern = predicateLike.Pattern.Value;
            condition = SqQueryBuilder.Like(tElements.Name, pattern);
        }

        if (predicate is ExprBooleanEq predicateEq)
        {
            pattern = ((ExprStringLiteral)predicateEq.Right).Value;
            condition = tElements.Name == pattern;
        }

        if (predicate is ExprBooleanNotEq predicateNotEq)
        {
            pattern = ((ExprStringLiteral)predicateNotEq.Right).Value;
            isFixNeededForNOTQuery = true;
            condition = tElements.Name == pattern;
        }

        // Without a roles query, no per-device permission check is added.
        if (tUserRoles != null)
        {
            condition &= SqQueryBuilder.Exists(
                SqQueryBuilder.SelectOne()
                    .From(tUserRoles)
                    .Where(DeviceDataQueryBuilder.GetAllowedDevicesQueryPredicateBySecRole(
                        tUserRoles.SecurityRoleId, tElements.Id, tElements.DeviceTypeId)));
        }

        var exists = SqQueryBuilder.Exists(SqQueryBuilder.SelectOne().From(tElements)
            .Where(condition &
                   tElements.Id.In(GetDeviceIdsQuery(tables))));

        if (!isFixNeededForNOTQuery)
        {
            return exists;
        }

        return !exists;
    }

    /// <summary>
    /// Rewrites a grouppath predicate into a chain of self-joined group rows, one per path segment,
    /// each linked to its parent and each permission-checked for the user.
    /// </summary>
    private static ExprBoolean FixGroupPathPropertyPredicate(ExprPredicate predicate, PrimaryTables tables,
        UserAllRolesQuery? tUserRoles)
    {
        var columnName = predicate.SyntaxTree().Descendants().OfType<ExprColumn>()
            .FirstOrDefault()?.ColumnName.Name;

        if (columnName == null || !columnName.Equals("grouppath"))
        {
            return predicate;
        }

        string path = "";
        bool isPathFullPathGiven = false, isPathStartStatic = false, isPathEndStatic = false;
        bool isFixNeededForNOTQuery = false;

        // For LIKE, a pattern without a leading % must start at a root group, and one without a
        // trailing % must end at the matched group itself.
        if (predicate is ExprLike predicateLike)
        {
            path = predicateLike.Pattern.Value;
            if (path[0] != '%')
            {
                isPathStartStatic = true;
            }

            if (path[path.Length - 1] != '%')
            {
                isPathEndStatic = true;
            }
        }

        // = and <> describe a full path from the root, with exact names on every segment.
        if (predicate is ExprBooleanEq predicateEq)
        {
            path = ((ExprStringLiteral)predicateEq.Right).Value;
            isPathFullPathGiven = true;
        }

        if (predicate is ExprBooleanNotEq predicateNotEq)
        {
            path = ((ExprStringLiteral)predicateNotEq.Right).Value;
            isPathFullPathGiven = true;
            isFixNeededForNOTQuery = true;
        }

        // Outer % signs are stripped and empty segments dropped, so "%A/B%" and "/A/B" both yield
        // [A, B].
        var pathArray = path.Trim('%').Split("/").Where(x => !string.IsNullOrEmpty(x)).ToArray();

        // A path of only "/" matches every rule for LIKE or <> and none for =; any other empty
        // path matches none. Both results are returned as constant comparisons.
        if (pathArray.Length == 0)
        {
            if (path.Trim('%').Equals("/") &&
                (!isPathFullPathGiven || isFixNeededForNOTQuery))
            {
                return (SqQueryBuilder.Literal(true) == SqQueryBuilder.Literal(true));
            }

            return (SqQueryBuilder.Literal(true) == SqQueryBuilder.Literal(false));
        }

        var tGroupClosure = AllTables.GetDeviceGroupClosure();
        var tGroup = AllTables.GetDeviceGroups();
        var subquery = SqQueryBuilder.SelectOne().From(tGroup);
        ExprBoolean? condition = null;

        for (int i = 0; i < pathArray.Length; i++)
        {
            string groupName = pathArray[i];

            var isFirst = i == 0;
            var isLast = i == pathArray.Length - 1;

            // Worked example, LIKE "%A/B%": neither end is static, so segment 0 becomes "%A" and
            // the last segment becomes "B%".
            if (isFirst && !isPathFullPathGiven && !isPathStartStatic)
            {
                groupName = '%' + groupName;
            }

            if (isLast && !isPathFullPathGiven && !isPathEndStatic)
            {
                groupName += '%';
            }

            // The first segment anchors tGroup. For a full path it must be a root (ParentId IS
            // NULL) with an exact name; otherwise it is matched with LIKE.
            if (isFirst)
            {
                condition = isPathFullPathGiven
                    ? tGroup.GroupName == groupName &
                      SqQueryBuilder.IsNull(tGroup.ParentId)
                    : SqQueryBuilder.Like(tGroup.GroupName, groupName);
                condition &= DeviceDataQueryBuilder.GetGroupPermissionsPredicate(tGroup.Id, tUserRoles);
                if (isPathStartStatic)
                {
                    condition &= SqQueryBuilder.IsNull(tGroup.ParentId);
                }
            }
            else
            {
                // Each later segment joins a new group alias whose ParentId is the previous row.
                // Only the last segment of a LIKE uses LIKE; middle segments must match exactly.
                // tGroup then moves on, so it ends as the deepest matched group.
                var tGroupNext = AllTables.GetDeviceGroups();
                subquery = subquery.InnerJoin(tGroupNext,
                    tGroupNext.ParentId == tGroup.Id);

                condition = condition &
                            (isLast && !isPathFullPathGiven
                                ? SqQueryBuilder.Like(tGroupNext.GroupName, groupName)
                                : tGroupNext.GroupName == groupName);
                condition &= DeviceDataQueryBuilder.GetGroupPermissionsPredicate(tGroupNext.Id, tUserRoles);
                tGroup = tGroupNext;
            }
        }

        // The closure row's ParentId is the deepest matched group. With an open trailing %, the
        // rule's groups are checked against the closure Id, so groups below the match also count.
        // Otherwise the ParentId itself must be one of the rule's groups.
        var exists = SqQueryBuilder.Exists(SqQueryBuilder.SelectOne().From(tGroupClosure)
            .Where(
                SqQueryBuilder.Exists(subquery.Where(
                    condition
                    & tGroupClosure.ParentId == tGroup.Id))
                & (isPathFullPathGiven || isPathEndStatic
                    ? tGroupClosure.ParentId.In(GetGroupIdsQuery(tables))
                    : tGroupClosure.Id.In(GetGroupIdsQuery(tables)))));

        if (!isFixNeededForNOTQuery)
        {
            return exists;
        }

        return !exists;
    }

    /// <summary>
    /// Correlated subquery returning the group ids linked to the outer rule row; it only binds
    /// correctly inside a query built on the same PrimaryTables.
    /// </summary>
    private static IQuerySpecificationBuilderFiltered GetGroupIdsQuery(
        PrimaryTables tables)
    {
        TblRules tRules = tables.Rules;
        ViewRuleGroupIds viewRuleGroupIds = tables.ViewRuleGroupIds;
        return SqQueryBuilder.Select(viewRuleGroupIds.GroupId)
            .From(viewRuleGroupIds)
            .Where(viewRuleGroupIds.RuleId == tRules.Id);
    }

    /// <summary>
    /// Same correlation as GetGroupIdsQuery, returning the rule's device type ids.
    /// </summary>
    private static IQuerySpecificationBuilderFiltered GetDeviceTypeIdsQuery(
        PrimaryTables tables)
    {
        TblRules tRules = tables.Rules;
        ViewRuleDeviceTypeIds viewRuleDeviceTypeIds = tables.ViewRuleDeviceTypeIds;
        return SqQueryBuilder.Select(viewRuleDeviceTypeIds.DeviceTypeId)
            .From(viewRuleDeviceTypeIds)
            .Where(viewRuleDeviceTypeIds.RuleId == tRules.Id);
    }

    /// <summary>
    /// Same correlation, returning the rule's device ids.
    /// </summary>
    private static IQuerySpecificationBuilderFiltered GetDeviceIdsQuery(
        PrimaryTables tables)
    {
        TblRules tRules = tables.Rules;
        ViewRuleDeviceIds viewRuleDeviceIds = tables.ViewRuleDeviceIds;
        return SqQueryBuilder.Select(viewRuleDeviceIds.DeviceId)
            .From(viewRuleDeviceIds)
            .Where(viewRuleDeviceIds.RuleId == tRules.Id);
    }
}
