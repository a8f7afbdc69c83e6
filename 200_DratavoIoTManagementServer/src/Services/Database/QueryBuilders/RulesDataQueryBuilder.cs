/*
 * Loads rules from the Rules table, optionally limited to given rule types and a user search
 * filter, and returns them as web Rule objects. A RulesFilterExpressionBuilder visitor converts
 * the filter, a condition cap is enforced, and UpdateExpression then replaces predicates on the
 * pseudo-columns devicename, devicetype and grouppath with EXISTS subqueries and turns
 * MappingProperty text into enum numbers. One PrimaryTables instance is shared by the outer select
 * and every correlated subquery, so they all compare against the same Rules reference. User roles
 * only shape those rewritten subqueries.
 */
using SqExpress;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ManagementServer.Services;
using Dratavo.Utilities.Extensions;
using SqExpress.DataAccess;
using System.Collections.Generic;
using System.Threading.Tasks;
using static SqExpress.ExprExtension;
using SqExpress.Syntax.Boolean;
using SqExpress.Syntax.Value;
using SqExpress.QueryBuilders;
using SqExpress.Syntax.Boolean.Predicate;
using SqExpress.Syntax.Names;
using System.Linq;
using static Dratavo.IoT.ManagementServer.DataStructures.SqModels.SqRulesEfDto;
using Dratavo.IoT.ManagementServer.DataStructures.SqViews;
using Dratavo.IoT.ManagementServer.DataStructures.SqTables;
using Dratavo.IoT.ManagementServer.DataStructures.SqModels;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.WebEntities;
using System;
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;

namespace Dratavo.IoT.ManagementServer.Services.Database.QueryBuilders
{
    public class RulesDataQueryBuilder
    {
        /// <summary>
        /// Builds a SELECT of all Rules columns, adds a WHERE from the rule types and the rewritten
        /// filter, and maps each row through ReadDevice. A null searchFilter skips both the visitor
        /// and UpdateExpression, so tUserRoles is then unused.
        /// </summary>
        public static async Task<List<Rule>> GetAllRulesFilteredAsync(Dratavo.IoT.ManagementServer.Database.ApplicationDbContext ctx, RuleType[] ruleTypes, FilterExBoolBase searchFilter, UserAllRolesQuery tUserRoles)
        {
            // This instance reaches the column list, the visitor, UpdateExpression and ReadDevice;
            // the view subqueries match their RuleId against this instance's Rules.Id.
            PrimaryTables tables = new PrimaryTables();
            var columns = GetColumns(tables.Rules);

            using ISqDatabase db = ctx.CreateSqDatabase();
            {
                ExprBoolean filterQuery = null;
                ExprBoolean whereQuery = null;

                if (ruleTypes != null)
                {
                    // Rule types are compared by their numeric enum values.
                    var ruleTypeIds = ruleTypes.Select(ruletype => (int)ruletype).ToList();
                    whereQuery = tables.Rules.RuleType.In(ruleTypeIds);
                }

                if (searchFilter != null)
                {
                    var builder = new RulesFilterExpressionBuilder(tables);
                    // Visiting builds the boolean expression, and the builder also tallies
                    // conditions, which are read back next.
                    filterQuery = (ExprBoolean)searchFilter.Accept(builder);

                    // The test is strictly greater, so a filter with exactly the maximum number of
                    // conditions is accepted.
                    if (builder.GetConditionsCount() > SavedSearchesService.MaxSearchConditionsAllowed)
                    {
                        throw new InvalidArgumentException(ErrorCode.RuleSearchConditionsLimitExceed, "Rules Search has exceeded the conditions limit");
                    }
                    // The count was taken before this rewrite, so the subqueries added here do not
                    // count toward the limit.
                    filterQuery = UpdateExpression(filterQuery, tables, tUserRoles);
                }
                return await GetDeviceTablesPrimaryJoin(tables, columns).Where(whereQuery & filterQuery).Done().QueryList(db, r => ReadDevice(r, tables));
            }
        }
        /// <summary>
        /// Selects only from the Rules table; the views in PrimaryTables are reached solely through
        /// subqueries.
        /// </summary>
        private static SqExpress.QueryBuilders.Select.IQuerySpecificationBuilderJoin GetDeviceTablesPrimaryJoin(PrimaryTables tables, IReadOnlyList<SqExpress.Syntax.Select.IExprSelecting> columns)
        {
            return SqQueryBuilder
                .Select(columns)
                .From(tables.Rules);
        }
        /// <summary>
        /// Reads the Rules columns into an SqRulesEfDto through the statically imported Read, then
        /// copies them into a Rule, casting the stored numeric rule type to the RuleType enum.
        /// </summary>
        private static Rule ReadDevice(SqExpress.ISqDataRecordReader r, PrimaryTables tables)
        {
            SqRulesEfDto dto = Read(r, tables.Rules);
            return new Rule()
            {
                Id = dto.Id,
                Name = dto.Name,
                CreatedBy = dto.CreatedBy,
                CreationDate = dto.CreationDate,
                Description = dto.Description,
                IsActive = dto.IsActive,
                LastFired = dto.LastFired,
                RuleJson = dto.RuleJson,
                RuleType = (RuleType)dto.RuleType
            };

        }
        /// <summary>
        /// Maps a filter field name to an expression, ignoring case. Example: "IsActive" lowers to
        /// "isactive" and yields tables.Rules.IsActive. The names devicename, devicetype and
        /// grouppath are not Rules columns; they come back as unqualified lowercase columns, the
        /// exact names the Fix methods look for. Any other name, such as "MappingProperty", becomes
        /// an unqualified column with its original casing, which UpdateExpression compares
        /// case-sensitively. Null or empty names give null.
        /// </summary>
        public static ExprValue GetColumnName(PrimaryTables tables, string name)
        {
            if (name.IsNullOrEmpty())
                return null;

            switch (name?.ToLower())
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
                    return new ExprColumn(null, "devicename");
                case "devicetype":
                    return new ExprColumn(null, "devicetype");
                case "grouppath":
                    return new ExprColumn(null, "grouppath");
            }
            return new ExprColumn(null, name);
        }
        /// <summary>
        /// Holds the Rules table and the three views that link rules to groups, devices and device
        /// types; the internal constructor means instances are created inside this assembly, once
        /// per query here.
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
        /// Rewrites the filter through SyntaxTree().Modify, which passes each node to the lambda
        /// and keeps whatever it returns. Each predicate goes through the device-type, group-path
        /// and device-name rewrites in that order; a predicate whose first column is none of those
        /// pseudo-columns passes through all three unchanged.
        /// </summary>
        public static ExprBoolean UpdateExpression(ExprBoolean filterQuery, PrimaryTables tables, UserAllRolesQuery tUserRoles)
        {
            return (ExprBoolean)filterQuery.SyntaxTree().Modify(node =>
            {
                if (node is ExprPredicate predicate)
                {
                    node = FixDeviceTypePropertyPredicate(predicate, tables, tUserRoles);
                }

                if (node is ExprPredicate predicate1)
                {
                    node = FixGroupPathPropertyPredicate(predicate1, tables, tUserRoles);
                }

                if (node is ExprPredicate predicate2)
                {
                    node = FixDeviceNamePropertyPredicate(predicate2, tables, tUserRoles);
                }

                if (node is ExprPredicateLeftRight exprPredicateLeftRight)
                {
                    // When the MappingProperty column is compared with a string literal, the
                    // literal is swapped for a MappingProperty enum number and the rewritten
                    // comparison is returned at once, skipping the default return.
                    if (exprPredicateLeftRight.Left is ExprColumn exprColumn && exprColumn.ColumnName.Name == "MappingProperty" && exprPredicateLeftRight.Right is ExprStringLiteral)
                    {
                        return exprPredicateLeftRight.SyntaxTree()
                            .Modify(n =>
                            {
                                if (n is ExprStringLiteral exprStringLiteral)
                                {
                                    // Matching is case-insensitive, and the names are tested in
                                    // the order WifiSsid, CertificateSubject,
                                    // ValueTypedInTheField, with a later match overwriting an
                                    // earlier one; -100 remains when no name contains the text.
                                    // Example: "SSID" is a substring of "wifissid" and gives
                                    // WifiSsid; an empty literal is contained in every name and
                                    // ends as ValueTypedInTheField.
                                    int mappingPropertyValue = -100;
                                    //checking from Wifi-sid onwards search word to generalize search
                                    if (MappingProperty.WifiSsid.ToString().ToLower().Contains(exprStringLiteral.Value.ToLower()))
                                    {
                                        mappingPropertyValue = (int)MappingProperty.WifiSsid;
                                    }
                                    if (MappingProperty.CertificateSubject.ToString().ToLower().Contains(exprStringLiteral.Value.ToLower()))
                                    {
                                        mappingPropertyValue = (int)MappingProperty.CertificateSubject;
                                    }
                                    if (MappingProperty.ValueTypedInTheField.ToString().ToLower().Contains(exprStringLiteral.Value.ToLower()))
                                    {
                                        mappingPropertyValue = (int)MappingProperty.ValueTypedInTheField;
                                    }
                                    return SqQueryBuilder.Literal(mappingPropertyValue);
                                }
                                return n;
                            });
                    }
                }
                return node;
            });
        }

        /// <summary>
        /// Replaces a devicetype comparison with EXISTS over device types joined to the device-type
        /// closure. A device type whose name matches by LIKE or = must have a closure row whose
        /// ParentId is a device type linked to the outer rule and permitted to the user. Example: a
        /// rule linked to type 5, a search naming type 9 and a closure row (Id 9, ParentId 5) make
        /// the rule match.
        /// </summary>
        private static ExprBoolean FixDeviceTypePropertyPredicate(ExprPredicate predicate, PrimaryTables tables, UserAllRolesQuery tUserRoles)
        {
            var columnName = predicate.SyntaxTree().Descendants().OfType<ExprColumn>().FirstOrDefault()?.ColumnName.Name;
            if (columnName == null || !columnName.Equals("devicetype"))
            {
                return predicate;
            }

            string value = "";
            ExprBoolean predicateOnColumn = null;
            bool isPredicateReversed = false;
            TblDeviceTypes tDeviceTypes = AllTables.GetDeviceTypes();
            TblDeviceTypeClosure tDeviceTypeClosure = AllTables.GetDeviceTypeClosure();
            if (predicate is ExprLike likePredicate)
            {
                value = likePredicate.Pattern.Value;
                predicateOnColumn = SqQueryBuilder.Like(tDeviceTypes.Name, value);
            }
            if (predicate is ExprBooleanEq eqPredicate)
            {
                // The right operand must be a string literal; any other operand makes this cast
                // throw InvalidCastException.
                value = ((ExprStringLiteral)eqPredicate.Right).Value;
                predicateOnColumn = tDeviceTypes.Name == value;
            }
            if (predicate is ExprBooleanNotEq)
            {
                value = ((ExprStringLiteral)((ExprBooleanNotEq)predicate).Right).Value;
                // <> is built as NOT EXISTS over an equality, so a rule with no permitted linked
                // type of that name, including a rule with no linked types at all, satisfies it.
                isPredicateReversed = true;
                predicateOnColumn = tDeviceTypes.Name == value;
            }
            ExprPredicate filterQuery = SqQueryBuilder.Exists(SqQueryBuilder.SelectOne()
                .From(tDeviceTypeClosure)
                .InnerJoin(tDeviceTypes, tDeviceTypeClosure.Id == tDeviceTypes.Id)
                .Where(predicateOnColumn &
                       tDeviceTypeClosure.ParentId.In(GetDeviceTypeIdsQuery(tables)) &
                       QueryBuilderCommon.GetDeviceTypesPermissionsPredicate(tDeviceTypeClosure.ParentId, tUserRoles)));
            return isPredicateReversed ? !filterQuery : filterQuery;
        }


        /// <summary>
        /// Follows the same pattern for devicename: a device with the matching name must be one of
        /// the outer rule's devices from ViewRuleDeviceIds, and &lt;&gt; again becomes a negated
        /// EXISTS.
        /// </summary>
        private static ExprBoolean FixDeviceNamePropertyPredicate(ExprPredicate predicate, PrimaryTables tables, UserAllRolesQuery tUserRoles)
        {
            var columnName = predicate.SyntaxTree().Descendants().OfType<ExprColumn>().FirstOrDefault()?.ColumnName.Name;
            if (columnName == null || !columnName.Equals("devicename"))
            {
                return predicate;
            }

            string value = "";
            ExprBoolean predicateOnColumn = null;
            bool isPredicateReversed = false;
            TblDevices tDevices = AllTables.GetDevices();
            if (predicate is ExprLike likePredicate)
            {
                value = likePredicate.Pattern.Value;
                predicateOnColumn = SqQueryBuilder.Like(tDevices.Name, value);
            }
            if (predicate is ExprBooleanEq eqPredicate)
            {
                value = ((ExprStringLiteral)eqPredicate.Right).Value;
                predicateOnColumn = tDevices.Name == value;
            }
            if (predicate is ExprBooleanNotEq)
            {
                value = ((ExprStringLiteral)((ExprBooleanNotEq)predicate).Right).Value;
                isPredicateReversed = true;
                predicateOnColumn = tDevices.Name == value;
            }

            // With roles given, the device must be allowed for at least one of the user's roles;
            // with null roles no device permission is added.
            if (tUserRoles != null)
            {
                predicateOnColumn &= SqQueryBuilder.Exists(
                    SqQueryBuilder.SelectOne()
                        .From(tUserRoles)
                        .Where(DeviceDataQueryBuilder.GetAllowedDevicesQueryPredicateBySecRole(tUserRoles.SecurityRoleId, tDevices.Id, tDevices.DeviceTypeId))
                    );
            }

            ExprPredicate filterQuery = SqQueryBuilder.Exists(SqQueryBuilder.SelectOne()
                .From(tDevices)
                .Where(predicateOnColumn &
                     tDevices.Id.In(GetDeviceIdsQuery(tables))));
            return isPredicateReversed ? !filterQuery : filterQuery;
        }
        /// <summary>
        /// Replaces a grouppath comparison with a test that the outer rule is linked to a group
        /// reached by a slash-separated path of group names. The path becomes a chain of
        /// device-group joins, each child joined on ParentId to the previous level, and every level
        /// is checked for group permission. = and &lt;&gt; match the whole path from a root group
        /// exactly; for LIKE, a leading % decides whether the first segment may start at any depth,
        /// and a trailing % lets rules below the matched group match.
        /// </summary>
        private static ExprBoolean FixGroupPathPropertyPredicate(ExprPredicate predicate, PrimaryTables tables, UserAllRolesQuery tUserRoles)
        {

            var columnName = predicate.SyntaxTree().Descendants().OfType<ExprColumn>().FirstOrDefault()?.ColumnName.Name;
            if (columnName == null || !columnName.Equals("grouppath"))
            {
                return predicate;
            }

            string value = "";
            bool isEqualToPredicate = false;
            bool isNotStartingWildCard = false;
            bool isNotEndedWildCard = false;
            bool isNotLike = false;

            // Example: the pattern '/Site/Floor%' starts with '/', so isNotStartingWildCard
            // becomes true, and it ends with '%', so isNotEndedWildCard stays false.
            if (predicate is ExprLike likePredicate)
            {
                value = likePredicate.Pattern.Value;
                if (value[0] != '%')
                {
                    isNotStartingWildCard = true;
                }
                if (value[value.Length - 1] != '%')
                {
                    isNotEndedWildCard = true;
                }
            }
            if (predicate is ExprBooleanEq eqPredicate)
            {
                value = ((ExprStringLiteral)eqPredicate.Right).Value;
                isEqualToPredicate = true;
            }
            if (predicate is ExprBooleanNotEq)
            {
                // <> reuses exact-path matching, and the result is negated at the end.
                value = ((ExprStringLiteral)((ExprBooleanNotEq)predicate).Right).Value;
                isEqualToPredicate = true;
                isNotLike = true;
            }
            // Both ends lose their %, then empty pieces left by leading, trailing or doubled
            // slashes are dropped. Example: '%/Site//Floor1%' gives ['Site', 'Floor1'].
            var segments = value.Trim(['%']).Split("/").ToArray().Where(x => !string.IsNullOrEmpty(x)).ToArray();
            //if searching for root `/` and there is no segment after it, match all rules, otherwise match none
            if (segments.Length == 0)
            {
                // So LIKE '/' or '%/%' and <> '/' match every rule, while = '/' and a pattern made
                // only of % match none; these early returns skip the final negation.
                if (value.Trim(['%']).Equals("/") && (!isEqualToPredicate || isNotLike))
                {
                    return SqQueryBuilder.Literal(true) == SqQueryBuilder.Literal(true);
                }
                else
                {
                    return SqQueryBuilder.Literal(true) == SqQueryBuilder.Literal(false);
                }
            }
            TblDeviceGroupClosure tDeviceGroupClosure = AllTables.GetDeviceGroupClosure();
            TblDeviceGroups tDeviceGroups = AllTables.GetDeviceGroups();
            SqExpress.QueryBuilders.Select.IQuerySpecificationBuilderJoin complexJoin = SqQueryBuilder
                        .SelectOne()
                        .From(tDeviceGroups);

            ExprBoolean predicateOnColumn = null;
            for (int i = 0; i < segments.Length; i++)
            {
                string segment = segments[i];
                bool isFirstSegment = i == 0;
                bool isLastSegment = i == segments.Length - 1;
                // A LIKE pattern that began with % keeps it on the first segment, and one that
                // ended with % keeps it on the last; inner segments are always compared with =.
                // Example: '%Site/Fl%' becomes first segment '%Site' and last segment 'Fl%'.
                if (isFirstSegment && !isEqualToPredicate && !isNotStartingWildCard)
                {
                    segment = "%" + segment;
                }
                if (isLastSegment && !isEqualToPredicate && !isNotEndedWildCard)
                {
                    segment = segment + "%";
                }
                // The first segment must be a root group for = and <>, and also for LIKE when the
                // pattern did not begin with %; otherwise it may match a group at any depth.
                if (isFirstSegment)
                {
                    predicateOnColumn = isEqualToPredicate ? tDeviceGroups.GroupName == segment & SqQueryBuilder.IsNull(tDeviceGroups.ParentId) : SqQueryBuilder.Like(tDeviceGroups.GroupName, segment);
                    predicateOnColumn &= DeviceDataQueryBuilder.GetGroupPermissionsPredicate(tDeviceGroups.Id, tUserRoles);
                    if (isNotStartingWildCard)
                    {
                        predicateOnColumn &= SqQueryBuilder.IsNull(tDeviceGroups.ParentId);
                    }
                }
                else
                {
                    TblDeviceGroups tDeviceGroupsChild = AllTables.GetDeviceGroups();
                    complexJoin = complexJoin.InnerJoin(tDeviceGroupsChild, tDeviceGroupsChild.ParentId == tDeviceGroups.Id);
                    predicateOnColumn = predicateOnColumn & (!isLastSegment || isEqualToPredicate ? tDeviceGroupsChild.GroupName == segment : SqQueryBuilder.Like(tDeviceGroupsChild.GroupName, segment));
                    // Permissions are checked on the child alias, so each level of the chain is
                    // checked, the last group included.
                    predicateOnColumn &= DeviceDataQueryBuilder.GetGroupPermissionsPredicate(tDeviceGroupsChild.Id, tUserRoles);
                    // The next level joins under this child, so after the loop tDeviceGroups
                    // refers to the last group of the path.
                    tDeviceGroups = tDeviceGroupsChild;
                }
            }

            // The chain's last group must be the ParentId of a group-closure row. For =, <> and
            // LIKE without a trailing %, that ParentId must itself be one of the outer rule's
            // groups; for LIKE ending in %, the closure row's Id must be, so rules linked to
            // groups the closure lists under the matched group also match. Example: =
            // '/Site/Floor1' matches rules linked to Floor1 directly under the root Site.
            ExprPredicate filterQuery = SqQueryBuilder.Exists(SqQueryBuilder.SelectOne()
                .From(tDeviceGroupClosure)
                .Where(SqQueryBuilder.Exists(complexJoin.Where(predicateOnColumn &
                    tDeviceGroupClosure.ParentId == tDeviceGroups.Id)) &
                       (isEqualToPredicate || isNotEndedWildCard ? tDeviceGroupClosure.ParentId.In(GetGroupIdsQuery(tables)) : tDeviceGroupClosure.Id.In(GetGroupIdsQuery(tables)))));
            return isNotLike ? !filterQuery : filterQuery;
        }

        /// <summary>
        /// Correlated subquery listing the group ids linked to the outer rule, matched on RuleId
        /// against the shared tables.Rules.
        /// </summary>
        private static SqExpress.QueryBuilders.Select.IQuerySpecificationBuilderFiltered GetGroupIdsQuery(PrimaryTables tables)
        {
            var rule = tables.Rules;
            var rGroups = tables.ViewRuleGroupIds;
            return SqQueryBuilder.Select(rGroups.GroupId)
                .From(rGroups)
                .Where(rGroups.RuleId == rule.Id);
        }
        /// <summary>
        /// Correlated subquery listing the device type ids linked to the outer rule through
        /// ViewRuleDeviceTypeIds.
        /// </summary>
        private static SqExpress.QueryBuilders.Select.IQuerySpecificationBuilderFiltered GetDeviceTypeIdsQuery(PrimaryTables tables)
        {
            var rule = tables.Rules;
            var rGroups = tables.ViewRuleDeviceTypeIds;
            return SqQueryBuilder.Select(rGroups.DeviceTypeId)
                .From(rGroups)
                .Where(rGroups.RuleId == rule.Id);
        }
        /// <summary>
        /// Correlated subquery listing the device ids linked to the outer rule through
        /// ViewRuleDeviceIds.
        /// </summary>
        private static SqExpress.QueryBuilders.Select.IQuerySpecificationBuilderFiltered GetDeviceIdsQuery(PrimaryTables tables)
        {
            var rule = tables.Rules;
            var rGroups = tables.ViewRuleDeviceIds;
            return SqQueryBuilder.Select(rGroups.DeviceId)
                .From(rGroups)
                .Where(rGroups.RuleId == rule.Id);
        }
    }
}
