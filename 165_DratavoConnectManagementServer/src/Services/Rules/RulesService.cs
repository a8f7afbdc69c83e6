/*
 * Creates, reads, updates and renames management-server rules of four shapes: action or data
 * collection, individual automation, enrollment and compliance. Each rule is stored as the JSON of
 * its input view. Writing follows a fixed order: check the rule-type permission, pass the actions
 * through MaskPasswordHelper, validate the view, turn inline email, SMS and Slack actions into
 * stored templates referenced by id, then serialize and save. Templates are linked to the rule id
 * only after the rule row exists. Reading runs the same steps backwards: it deserializes by rule
 * type and expands template-id actions back into inline inputs, so the stored JSON and the view
 * the caller sees have different action shapes. Validation passes device, type, group, property
 * and action checks to the validation proxy, and builds one RulePermissionChecker to check action
 * permissions across all actions at once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Rules;
using Dratavo.Connect.ManagementServer.Services.Configuration;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.Messaging;
using Dratavo.Connect.ManagementServer.Services.OAuthHelpers;
using Dratavo.Connect.ManagementServer.Services.Profiles;
using Dratavo.Connect.ManagementServer.Services.Properties;
using Dratavo.Connect.ManagementServer.Services.SemanticEngine;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;
using Serilog;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using ConditionView = Dratavo.Connect.ManagementServer.WebEntities.RuleEntities.ConditionView;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using UnauthorizedAccessException = Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions.UnauthorizedAccessException;

namespace Dratavo.Connect.ManagementServer.Services.Rules
{
    /// <summary>
    /// The class for managing rules.
    /// </summary>
    public class RulesService : IRulesService
    {
        /// <summary>
        /// Serilog logger whose source context is the declaring type, found through reflection at
        /// type initialization.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Upper bound on the rule name length in characters, enforced by
        /// ValidateRuleNameAndDescription. A 100-character name passes and a 101-character name is
        /// rejected.
        /// </summary>
        private static readonly int RuleNameMaxSize = 100;
        /// <summary>
        /// Upper bound on the description length in characters. A null description skips this check
        /// entirely.
        /// </summary>
        private static readonly int RuleDescriptionMaxSize = 1000;

        /// <summary>
        /// Stores every injected dependency without null checks, so a missing dependency only shows
        /// up when a method first uses it.
        /// </summary>
        public RulesService(
            IMsDbContextFactory factory,
            IDevicesDatabaseService devicesDatabaseService,
            IRulesDatabaseService rulesDatabaseService,
            IProfileAndStateParserService profileAndStateParserService,
            IPropertyService propertyService,
            ISemanticEngineService semanticEngineService,
            IRuleValidationProxyService ruleValidationProxyService,
            IEmailService emailService,
            ISmsService smsService,
            IAutoEnrollmentScheduleDatabaseService autoEnrollmentScheduleDatabaseService,
            IAutoEnrollmentJobsSchedulerService autoEnrollmentJobsSchedulerService,
            IActionFiringService actionFiringService,
            IDeviceTypesInMemoryService deviceTypesInMemoryService,
            ISlackService slackService,
            IUserRolesFilteringHelper userRolesFilteringHelper,
            IAuditLoggingService auditLoggingService,
            IActionInputFileUpdater actionInputFileUpdater,
            IActionConfigurationService actionConfigurationService)
        {
            DbContextFactory = factory;
            DevicesDatabaseService = devicesDatabaseService;
            RulesDatabaseService = rulesDatabaseService;
            ProfileAndStateParserService = profileAndStateParserService;
            PropertyService = propertyService;
            SemanticEngineService = semanticEngineService;
            RuleValidationProxyService = ruleValidationProxyService;
            EmailService = emailService;
            SMSService = smsService;
            AutoEnrollmentScheduleDatabaseService = autoEnrollmentScheduleDatabaseService;
            AutoEnrollmentJobsSchedulerService = autoEnrollmentJobsSchedulerService;
            ActionFiringService = actionFiringService;
            DeviceTypesInMemoryService = deviceTypesInMemoryService;
            SlackService = slackService;
            UserRolesFilteringHelper = userRolesFilteringHelper;
            AuditLoggingService = auditLoggingService;
            ActionInputFileUpdater = actionInputFileUpdater;
            ActionConfigurationService = actionConfigurationService;
        }

        /// <summary>
        /// Get-only dependencies assigned once in the constructor and never reassigned, so the
        /// service holds no mutable state between calls.
        /// </summary>
        private IMsDbContextFactory DbContextFactory { get; }
        private IDevicesDatabaseService DevicesDatabaseService { get; }
        private IRulesDatabaseService RulesDatabaseService { get; }
        private IProfileAndStateParserService ProfileAndStateParserService { get; }
        private IPropertyService PropertyService { get; }
        private ISemanticEngineService SemanticEngineService { get; }
        private IRuleValidationProxyService RuleValidationProxyService { get; }
        private IEmailService EmailService { get; }
        private ISmsService SMSService { get; }
        private IAutoEnrollmentScheduleDatabaseService AutoEnrollmentScheduleDatabaseService { get; }
        private IAutoEnrollmentJobsSchedulerService AutoEnrollmentJobsSchedulerService { get; }
        private IActionFiringService ActionFiringService { get; }
        private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }
        private ISlackService SlackService { get; }
        private IUserRolesFilteringHelper UserRolesFilteringHelper { get; }
        private IAuditLoggingService AuditLoggingService { get; }
        private IActionInputFileUpdater ActionInputFileUpdater { get; }
        private IActionConfigurationService ActionConfigurationService { get; }

        /// <summary>
        /// Get rule by Id
        /// </summary>
        /// <param name="context">db context</param>
        /// <param name="ruleId">rule id</param>
        /// <returns>Rule</returns>
        public Task<InputRuleWrapperView> GetRuleById(ApplicationDbContext context, int ruleId)
        {
            // The database service returns the stored Rule, or null when no row has this id.
            var rule = RulesDatabaseService.FindById(context, ruleId);

            if (rule is null)
            {
                // The not-found check runs before the permission check, so an unknown id reports
                // NotFoundRule even to a user who lacks read permission.
                throw new EntityNotFoundException(
                    ErrorCode.NotFoundRule,
                    ruleId,
                    $"Invalid rule id '{ruleId}'");
            }

            // Read permission is checked against the stored rule's type, not against any type the
            // caller supplies.
            ThrowIfNoRuleTypePermissions(rule.RuleType, FunctionPermissions.Read);
            // The method is not async, so lookup and permission exceptions are thrown directly to
            // the caller rather than stored in the returned task.
            return WrapJsonRule(context, rule);
        }

        /// <summary>
        /// Create action rule
        /// </summary>
        /// <param name="context">The Data context</param>
        /// <param name="inputActionRuleView">The Action rule inputs</param>
        /// <param name="isActive">The flag if it is active</param>
        /// <param name="userId">The id of the rule creator</param>
        /// <returns></returns>
        public async ValueTask<Rule> CreateActionRule(ApplicationDbContext context, InputActionRuleView inputActionRuleView,
            bool isActive, int userId, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions)
        {
            // Data collection and action rules share InputActionRuleView and the same validation;
            // only the IsDataCollectionRule flag decides which RuleType is stored and
            // permission-checked.
            var ruleType = inputActionRuleView.IsDataCollectionRule ? RuleType.DataCollection : RuleType.Action;
            // The permission check comes before any validation or template work, so an
            // unauthorized caller never causes templates to be created.
            ThrowIfNoRuleTypePermissions(ruleType, FunctionPermissions.Create);

            // The actions go through MaskPasswordHelper before validation and before
            // serialization, so both see the actions as that helper leaves them.
            MaskPasswordHelper.set_SecretRule(inputActionRuleView.Actions);

            // Validation may throw. Nothing has been written at this point, so a failure leaves no
            // rule or template behind.
            await ValidateInputActionRuleView(context, inputActionRuleView, userPermissions);

            // The Process methods build their template lists eagerly and rewrite matching actions
            // in place, for example Global_SendEmail into Global_SendEmailByTemplateId. They must
            // therefore run before GetRuleAsJson.
            var emailTemplates =
                ProcessEmailConditionActionView(context, inputActionRuleView.Actions).ToList();

            var smsTemplates =
                ProcessSMSConditionActionView(context, inputActionRuleView.Actions).ToList();

            var slackTemplates =
                ProcessSlackConditionActionView(context, inputActionRuleView.Actions).ToList();

            // Serializing after the rewrites means the stored JSON holds template ids instead of
            // the inline subject, recipients or message text.
            var json = GetRuleAsJson(inputActionRuleView);
            // The template lists go along so CreateAndSaveRule can stamp them with the new rule's
            // id once it exists.
            return CreateAndSaveRule(context, inputActionRuleView.Name, inputActionRuleView.Description,
                json, ruleType, isActive, userId, emailTemplates, smsTemplates, slackTemplates);
        }

        /// <summary>
        /// Synchronous, unlike the action and enrollment paths, because its validator checks each
        /// action only against the rule-level device type ids and awaits nothing.
        /// </summary>
        public Rule CreateIndividualAutomationRule(ApplicationDbContext context,
            InputIndividualAutomationRuleView inputIndividualAutomationRuleView, bool isActive, int userId,
            IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions)
        {
            ThrowIfNoRuleTypePermissions(RuleType.IndividualAutomation, FunctionPermissions.Create);

            MaskPasswordHelper.set_SecretRule(inputIndividualAutomationRuleView.Actions);

            ValidateInputIndividualAutomationRuleView(context, inputIndividualAutomationRuleView, userPermissions);

            // Runs after validation, so validation sees the condition values as the client sent
            // them, while the stored JSON gets the enum values that the semantic engine maps them
            // to.
            MapLabelToEnumInConditionView(inputIndividualAutomationRuleView.Conditions);

            var emailTemplates =
                ProcessEmailConditionActionView(context, inputIndividualAutomationRuleView.Actions).ToList();

            var smsTemplates =
                ProcessSMSConditionActionView(context, inputIndividualAutomationRuleView.Actions).ToList();

            var slackTemplates =
                ProcessSlackConditionActionView(context, inputIndividualAutomationRuleView.Actions).ToList();

            var json = GetRuleAsJson(inputIndividualAutomationRuleView);
            return CreateAndSaveRule(context, inputIndividualAutomationRuleView.Name, inputIndividualAutomationRuleView.Description,
                json, RuleType.IndividualAutomation, isActive, userId, emailTemplates, smsTemplates, slackTemplates);
        }

        /// <summary>
        /// Takes the whole TokenUser because validation needs both its permissions, for the
        /// auto-discovery check, and its id, which is recorded as the creator.
        /// </summary>
        public async ValueTask<Rule> CreateEnrollmentRule(ApplicationDbContext context, InputEnrollmentRuleView inputEnrollmentRuleView,
            bool isActive, TokenUser user)
        {
            ThrowIfNoRuleTypePermissions(RuleType.Enrollment, FunctionPermissions.Create);

            MaskPasswordHelper.set_SecretRule(inputEnrollmentRuleView.Actions);

            // Besides the shared checks, this validation demands Devices update permission when
            // searching is enabled with a Startup trigger.
            await ValidateInputEnrollmentRuleView(context, inputEnrollmentRuleView, user);

            var emailTemplates =
                ProcessEmailConditionActionView(context, inputEnrollmentRuleView.Actions).ToList();

            var smsTemplates =
                ProcessSMSConditionActionView(context, inputEnrollmentRuleView.Actions).ToList();

            var slackTemplates =
                ProcessSlackConditionActionView(context, inputEnrollmentRuleView.Actions).ToList();

            var json = GetRuleAsJson(inputEnrollmentRuleView);
            return CreateAndSaveRule(context, inputEnrollmentRuleView.Name, inputEnrollmentRuleView.Description,
                json, RuleType.Enrollment, isActive, user.UserId, emailTemplates, smsTemplates, slackTemplates);
        }

        /// <summary>
        /// Compliance rules may only carry email actions. The compliance flag passed below enforces
        /// that, and the SMS and Slack lists are saved empty.
        /// </summary>
        public Rule CreateComplianceRule(ApplicationDbContext context, InputComplianceRuleView inputComplianceRuleView,
            bool isActive, int userId, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions)
        {
            ThrowIfNoRuleTypePermissions(RuleType.Compliance, FunctionPermissions.Create);

            MaskPasswordHelper.set_SecretRule(inputComplianceRuleView.Actions);

            // Checks that exactly one of the device ids or the single device type is given, and
            // validates conditions and actions against that target.
            ValidateInputComplianceRuleView(context, inputComplianceRuleView, userPermissions);

            // Converts condition labels to enum values after validation and before serialization,
            // the same as the individual automation path.
            MapLabelToEnumInConditionView(inputComplianceRuleView.Conditions);

            // Passing true makes the method reject any action that is not Global_SendEmail before
            // it creates any template.
            var emailTemplates =
                ProcessEmailConditionActionView(context, inputComplianceRuleView.Actions, true).ToList();

            var json = GetRuleAsJson(inputComplianceRuleView);
            return CreateAndSaveRule(context, inputComplianceRuleView.Name, inputComplianceRuleView.Description,
                json, RuleType.Compliance, isActive, userId, emailTemplates, new List<SMSTemplate>(), new List<SlackMessageTemplate>());
        }

        /// <summary>
        /// Converts each inline email action into a stored template plus a template-id action and
        /// returns the created templates. A null action list yields an empty list without throwing.
        /// </summary>
        private IEnumerable<EmailTemplate> ProcessEmailConditionActionView(ApplicationDbContext context, List<ConditionActionView> actions, bool isComplianceRule = false)
        {
            var emailTemplates = new List<EmailTemplate>();
            if (actions != null)
            {
                if (isComplianceRule)
                {
                    // All() is true for an empty list, so a compliance rule without actions passes
                    // this check.
                    if (!actions.All(a => a.ActionId.Equals("Global_SendEmail")))
                    {
                        throw new InvalidArgumentException(ErrorCode.RuleInvalidComplianceInputs,
                            "Fail to create a compliance rule. Other than sending email actions are included");
                    }
                }

                // The configuration check runs before any template is created, so when email is
                // disabled the call throws without side effects.
                if (actions.Any(a => a.ActionId.Equals("Global_SendEmail")) &&
                    !EmailService.IsEmailConfigEnabled(context))
                {
                    throw new InvalidArgumentException(ErrorCode.RuleEmailConfigDisabledError,
                        "Fail to create a rule with sending email action. Email configuration is disabled");
                }
            }

            // The null fallback keeps the loop safe when a rule has no actions, which is allowed
            // for compliance rules.
            foreach (var action in actions ?? new List<ConditionActionView>())
            {
                if (action.ActionId.Equals("Global_SendEmail"))
                {
                    // The template is built from the action's inline inputs. Its Id is what the
                    // rewritten action keeps.
                    var emailTemplate = EmailService.CreateEmailTemplate(context, action);
                    emailTemplates.Add(emailTemplate);

                    // The action id and all inputs are replaced. For a template with Id 42 the
                    // action becomes Global_SendEmailByTemplateId with Inputs {"TemplateId":
                    // ["42"]}, which TransformSendEmailByTemplateIdAction later expands again.
                    action.ActionId = "Global_SendEmailByTemplateId";
                    action.Inputs = new Dictionary<string, InputView>
                    {
                        {
                            "TemplateId",
                            new InputView { Id = "TemplateId", Values = new List<string> { emailTemplate.Id.ToString() } }
                        }
                    };
                }
                // Non-email actions with null inputs get an empty dictionary, so later code can
                // read Inputs.Values without a null check.
                action.Inputs ??= new Dictionary<string, InputView>();
            }

            return emailTemplates;
        }

        /// <summary>
        /// Same conversion as the email version for Global_SendSMS actions. There is no compliance
        /// variant, because compliance rules never reach this method.
        /// </summary>
        private IEnumerable<SMSTemplate> ProcessSMSConditionActionView(ApplicationDbContext context, List<ConditionActionView> actions)
        {
            var smsTemplates = new List<SMSTemplate>();
            if (actions != null)
            {
                // As with email, a disabled SMS configuration throws before any template is
                // created.
                if (actions.Any(a => a.ActionId.Equals("Global_SendSMS")) && !SMSService.IsSMSConfigEnabled(context))
                {
                    throw new InvalidArgumentException(ErrorCode.RuleSMSConfigDisabledError,
                        "Fail to create a rule with sending sms action. SMS configuration is disabled");
                }
            }

            // Email processing has already run for these actions, and it leaves each action's
            // Inputs non-null.
            foreach (var action in actions)
            {
                if (action.ActionId.Equals("Global_SendSMS"))
                {
                    var smsTemplate = SMSService.CreateSmsTemplate(context, action);
                    smsTemplates.Add(smsTemplate);

                    // For a template with Id 7 the action becomes Global_SendSMSByTemplateId with
                    // Inputs {"TemplateId": ["7"]}. The TransformSendSMSByTemplateIdAction method
                    // reverses this on read.
                    action.ActionId = "Global_SendSMSByTemplateId";
                    action.Inputs = new Dictionary<string, InputView>
                    {
                        {
                            "TemplateId",
                            new InputView { Id = "TemplateId", Values = new List<string> { smsTemplate.Id.ToString() } }
                        }
                    };
                }
                // Actions left untouched keep their inputs; only null inputs are replaced with an
                // empty dictionary.
                action.Inputs ??= new Dictionary<string, InputView>();
            }

            return smsTemplates;
        }

        /// <summary>
        /// Same conversion for Global_PostSlackMessage actions, producing
        /// Global_PostSlackMessageByTemplateId actions that point at stored Slack message
        /// templates.
        /// </summary>
        private IEnumerable<SlackMessageTemplate> ProcessSlackConditionActionView(ApplicationDbContext context, List<ConditionActionView> actions)
        {
            var slackTemplates = new List<SlackMessageTemplate>();
            if (actions != null)
            {
                // When Slack is disabled, any Slack action makes the call throw before any
                // template is created.
                if (actions.Any(a => a.ActionId.Equals("Global_PostSlackMessage")) && !SlackService.IsSlackConfigEnabled(context))
                {
                    throw new InvalidArgumentException(ErrorCode.RuleSlackConfigDisabledError,
                        "Fail to create a rule with posting Slack message action. Slack configuration is disabled");
                }
            }

            foreach (var action in actions)
            {
                if (action.ActionId.Equals("Global_PostSlackMessage"))
                {
                    // The created template's Id becomes the only input of the rewritten action.
                    var slackTemplate = SlackService.CreateMessageTemplate(context, action);
                    slackTemplates.Add(slackTemplate);

                    // The other action kinds are not touched, so the email, SMS and Slack passes
                    // can run in any order.
                    action.ActionId = "Global_PostSlackMessageByTemplateId";
                    action.Inputs = new Dictionary<string, InputView>
                    {
                        {
                            "TemplateId",
                            new InputView { Id = "TemplateId", Values = new List<string> { slackTemplate.Id.ToString() } }
                        }
                    };
                }
                // Ensures every action leaves with a non-null Inputs dictionary.
                action.Inputs ??= new Dictionary<string, InputView>();
            }

            return slackTemplates;
        }

        /// <summary>
        /// Saves a new rule and then links the already-created templates to it. The rule must be
        /// created first because the templates need its database id.
        /// </summary>
        private Rule CreateAndSaveRule(ApplicationDbContext context, string ruleName, string description, string ruleJson, RuleType type, bool isActive,
            int userId, List<EmailTemplate> emailTemplates, List<SMSTemplate> smsTemplates, List<SlackMessageTemplate> slackTemplates)
        {
            Log.Debug("creating rule {RuleName} of type {RuleType}", ruleName, type);

            //create the rule from scratch - with no text
            var rule = RulesDatabaseService.CreateRule(context, ruleName, description, ruleJson, type, userId, isActive);
            // Each template list is stamped with the new rule's id. Templates are later deleted by
            // rule id, so this link is what lets an update or delete find them.
            EmailService.UpdateEmailTemplatesRuleId(context, emailTemplates, rule.Id);
            SMSService.UpdateSmsTemplatesRuleId(context, smsTemplates, rule.Id);
            SlackService.UpdateMessageTemplatesRuleId(context, slackTemplates, rule.Id);

            // Logs the id the database service assigned, which is the same id the templates were
            // just linked with.
            Log.Debug("         rule {RuleName} created with id {RuleId}", ruleName, rule.Id);

            // Audit logging happens after the rule and its template links are written.
            AuditLoggingService.RuleCreated(rule.Id, rule);

            return rule;
        }

        /// <summary>
        /// Update counterpart of CreateAndSaveRule. The rule keeps its id, so the new templates are
        /// linked to ruleId directly. ruleText is only logged.
        /// </summary>
        private Rule UpdateAndSaveRule(ApplicationDbContext context, int ruleId, string ruleName, string description, string ruleText, string ruleJson, RuleType type, int userId,
            List<EmailTemplate> emailTemplates, List<SMSTemplate> smsTemplates, List<SlackMessageTemplate> slackTemplates)
        {
            Log.Debug("update rule {RuleName} of type {RuleType} with text {RuleText}", ruleName, type, ruleText);

            // UpdateRule returns the updated rule together with a copy. Both are passed to the
            // audit log so it can record the change.
            var (rule, ruleCopy) = RulesDatabaseService.UpdateRule(context, ruleId, ruleName, description, ruleJson, type, userId);
            EmailService.UpdateEmailTemplatesRuleId(context, emailTemplates, ruleId);
            SMSService.UpdateSmsTemplatesRuleId(context, smsTemplates, ruleId);
            SlackService.UpdateMessageTemplatesRuleId(context, slackTemplates, ruleId);

            // The false flag marks a full update. RenameRule passes true for name and description
            // changes.
            AuditLoggingService.RuleUpdated(ruleId, rule, ruleCopy, false);

            return rule;
        }

        /// <summary>
        /// Uses the shared DefaultOptions so the JSON written here can be read back by the
        /// deserializers in WrapJsonRule and RenameRule with the same settings.
        /// </summary>
        private string GetRuleAsJson(object rule)
        {
            return JsonSerializer.Serialize(rule, JsonSerializerUtilities.DefaultOptions);
        }

        /// <summary>
        /// Builds the client-facing wrapper from a stored rule. It deserializes the JSON into the
        /// view matching RuleType and expands template-id actions back into inline inputs. Returns
        /// null when the rule or its JSON is null.
        /// </summary>
        private async Task<InputRuleWrapperView> WrapJsonRule(ApplicationDbContext context, Rule rule)
        {
            if (rule?.RuleJson == null)
            {
                return null;
            }

            // Common metadata is filled for every rule type. Creator is the name from
            // CreatedByUser.GetUserName().
            var wrapperView = new InputRuleWrapperView
            {
                RuleType = rule.RuleType,
                CreatedBy = rule.CreatedByUser.GetUserName(),
                CreationDate = rule.CreationDate
            };

            // LastFired is nullable and is copied only when set, so the wrapper keeps its default
            // when the rule has never fired.
            if (rule.LastFired != null)
            {
                wrapperView.LastRuleFiredDate = rule.LastFired.Value;
            }

            // Exactly one view property is filled, matching RuleType. A type not listed here
            // returns the wrapper with all four views null.
            switch (rule.RuleType)
            {
                // Action and data collection rules share one view type, as on the create path.
                case RuleType.Action or RuleType.DataCollection:
                    wrapperView.InputActionRuleView =
                        JsonSerializer.Deserialize<InputActionRuleView>(rule.RuleJson, JsonSerializerUtilities.DefaultOptions);

                    // Each transform changes only its own template-id action kind and ignores the
                    // rest, so running all three over every action restores every templated
                    // action.
                    wrapperView.InputActionRuleView.Actions.ForEach(c => TransformSendEmailByTemplateIdAction(context, c));
                    wrapperView.InputActionRuleView.Actions.ForEach(c => TransformSendSMSByTemplateIdAction(context, c));
                    wrapperView.InputActionRuleView.Actions.ForEach(c => TransformPostSlackMessageByTemplateIdAction(context, c));
                    // File availability is refreshed for each action's inputs one at a time, after
                    // the template expansion has replaced the inputs of templated actions.
                    foreach (var action in wrapperView.InputActionRuleView.Actions)
                    {
                        await ActionInputFileUpdater.UpdateFileStoreFileAvailabilityAsync(action.Inputs);
                    }
                    break;
                case RuleType.IndividualAutomation:
                    wrapperView.InputIndividualAutomationRuleView =
                        JsonSerializer.Deserialize<InputIndividualAutomationRuleView>(rule.RuleJson, JsonSerializerUtilities.DefaultOptions);

                    wrapperView.InputIndividualAutomationRuleView.Actions.ForEach(c => TransformSendEmailByTemplateIdAction(context, c));
                    wrapperView.InputIndividualAutomationRuleView.Actions.ForEach(c => TransformSendSMSByTemplateIdAction(context, c));
                    wrapperView.InputIndividualAutomationRuleView.Actions.ForEach(c => TransformPostSlackMessageByTemplateIdAction(context, c));
                    foreach (var action in wrapperView.InputIndividualAutomationRuleView.Actions)
                    {
                        await ActionInputFileUpdater.UpdateFileStoreFileAvailabilityAsync(action.Inputs);
                    }
                    break;
                case RuleType.Enrollment:
                    wrapperView.InputEnrollmentRuleView =
                        JsonSerializer.Deserialize<InputEnrollmentRuleView>(rule.RuleJson, JsonSerializerUtilities.DefaultOptions);

                    wrapperView.InputEnrollmentRuleView.Actions.ForEach(c => TransformSendEmailByTemplateIdAction(context, c));
                    wrapperView.InputEnrollmentRuleView.Actions.ForEach(c => TransformSendSMSByTemplateIdAction(context, c));
                    wrapperView.InputEnrollmentRuleView.Actions.ForEach(c => TransformPostSlackMessageByTemplateIdAction(context, c));
                    foreach (var action in wrapperView.InputEnrollmentRuleView.Actions)
                    {
                        await ActionInputFileUpdater.UpdateFileStoreFileAvailabilityAsync(action.Inputs);
                    }
                    break;

                // Only the email transform is needed here, because compliance rules can store no
                // other templated action.
                case RuleType.Compliance:
                    wrapperView.InputComplianceRuleView =
                        JsonSerializer.Deserialize<InputComplianceRuleView>(rule.RuleJson, JsonSerializerUtilities.DefaultOptions);
                    wrapperView.InputComplianceRuleView.Actions.ForEach(c => TransformSendEmailByTemplateIdAction(context, c));
                    foreach (var action in wrapperView.InputComplianceRuleView.Actions)
                    {
                        await ActionInputFileUpdater.UpdateFileStoreFileAvailabilityAsync(action.Inputs);
                    }
                    break;
            }
            return wrapperView;
        }

        /// <summary>
        /// Reverses the email part of ProcessEmailConditionActionView. It reads the template id
        /// from the action, loads the template and replaces the inputs with Subject, Recipients and
        /// Body.
        /// </summary>
        private void TransformSendEmailByTemplateIdAction(ApplicationDbContext context, ConditionActionView actionView)
        {
            // Null inputs become an empty dictionary, so TryGetValue below cannot fail on null.
            actionView.Inputs ??= new Dictionary<string, InputView>();

            if (actionView.ActionId.Equals("Global_SendEmailByTemplateId"))
            {
                // The id must be the first value of the TemplateId input and parse as an int. "42"
                // gives 42, while a missing input, an empty value list or "abc" throws
                // EntityNotFoundException.
                if (!actionView.Inputs.TryGetValue("TemplateId", out InputView templateIdInput) ||
                    templateIdInput.Values.Count == 0 || !int.TryParse(templateIdInput.Values[0], out var templateId))
                {
                    throw new EntityNotFoundException(ErrorCode.EntityNotFoundGeneric, "ID",
                        "Input TemplateIdKey is not found or in wrong format in the inputs structure.");
                }

                // Loads the stored template for this id through the email service.
                var template = EmailService.GetEmailTemplate(context, templateId);

                // The TemplateId input is discarded and only the three inline inputs remain.
                actionView.Inputs = new Dictionary<string, InputView>();
                actionView.Inputs.Add(
                    "Subject",
                    new InputView { Id = "Subject", Values = new List<string> { template.Subject } }
                );
                // Multiple recipients are joined with ";", so ["r1", "r2"] becomes the single
                // value "r1;r2".
                actionView.Inputs.Add(
                    "Recipients",
                    new InputView { Id = "Recipients", Values = new List<string> { string.Join(";", template.Recipients) } }
                );
                actionView.Inputs.Add(
                    "Body",
                    new InputView { Id = "Body", Values = new List<string> { template.TextBody } }
                );
                // Restoring the inline action id lets the client edit the action and send it back,
                // where the create and update paths convert it into a template again.
                actionView.ActionId = "Global_SendEmail";
            }
        }

        /// <summary>
        /// SMS counterpart of the email expansion. It rebuilds the "Recipients' Phone Numbers" and
        /// "Text" inputs from the stored SMS template.
        /// </summary>
        private void TransformSendSMSByTemplateIdAction(ApplicationDbContext context, ConditionActionView actionView)
        {
            actionView.Inputs ??= new Dictionary<string, InputView>();

            if (actionView.ActionId.Equals("Global_SendSMSByTemplateId"))
            {
                // Same id rules as the email transform: the first value of TemplateId must parse
                // as an int, otherwise EntityNotFoundException is thrown.
                if (!actionView.Inputs.TryGetValue("TemplateId", out InputView templateIdInput) ||
                    templateIdInput.Values.Count == 0 || !int.TryParse(templateIdInput.Values[0], out var templateId))
                {
                    throw new EntityNotFoundException(ErrorCode.EntityNotFoundGeneric, "ID",
                        "Input TemplateIdKey is not found or in wrong format in the inputs structure.");
                }

                var template = SMSService.GetSmsTemplate(context, templateId);

                actionView.Inputs = new Dictionary<string, InputView>();
                // Phone numbers are joined with ";" into one value, mirroring how email recipients
                // are rebuilt.
                actionView.Inputs.Add(
                    "Recipients' Phone Numbers",
                    new InputView { Id = "Recipients' Phone Numbers", Values = new List<string> { string.Join(";", template.Recipients) } }
                );
                actionView.Inputs.Add(
                    "Text",
                    new InputView { Id = "Text", Values = new List<string> { template.TextBody } }
                );
                // The action goes back to its inline id Global_SendSMS.
                actionView.ActionId = "Global_SendSMS";
            }
        }

        /// <summary>
        /// Slack counterpart. It rebuilds the "Channel" and "Message" inputs from the stored
        /// message template.
        /// </summary>
        private void TransformPostSlackMessageByTemplateIdAction(ApplicationDbContext context, ConditionActionView actionView)
        {
            actionView.Inputs ??= new Dictionary<string, InputView>();

            if (actionView.ActionId.Equals("Global_PostSlackMessageByTemplateId"))
            {
                // Same id parsing and failure rule as the other two transforms.
                if (!actionView.Inputs.TryGetValue("TemplateId", out InputView templateIdInput) ||
                    templateIdInput.Values.Count == 0 || !int.TryParse(templateIdInput.Values[0], out var templateId))
                {
                    throw new EntityNotFoundException(ErrorCode.EntityNotFoundGeneric, "ID",
                        "Input TemplateIdKey is not found or in wrong format in the inputs structure.");
                }

                var template = SlackService.GetMessageTemplate(context, templateId);

                actionView.Inputs = new Dictionary<string, InputView>();
                actionView.Inputs.Add(
                    "Channel",
                    new InputView { Id = "Channel", Values = new List<string> { template.Channel } }
                );
                actionView.Inputs.Add(
                    "Message",
                    new InputView { Id = "Message", Values = new List<string> { string.Join(";", template.Message) } }
                );
                // The action goes back to its inline id Global_PostSlackMessage.
                actionView.ActionId = "Global_PostSlackMessage";
            }
        }

        /// <summary>
        /// Checks each id through the validation proxy and throws NotFoundDevice naming the first
        /// invalid one. A null or empty list passes.
        /// </summary>
        private void ValidateDeviceIdsForRule(ApplicationDbContext context, List<int> deviceIds)
        {
            if (deviceIds == null)
            {
                return;
            }

            foreach (var deviceId in deviceIds)
            {
                if (!RuleValidationProxyService.IsValidDevice(context, deviceId))
                {
                    throw new EntityNotFoundException(ErrorCode.NotFoundDevice,
                        "deviceId",
                        $"Invalid device id '{deviceId}'");
                }
            }
        }

        /// <summary>
        /// Same pattern for device types. The first invalid id throws EntityNotFound naming that
        /// id, and a null or empty list passes.
        /// </summary>
        private void ValidateDeviceTypeIdsForRule(ApplicationDbContext context, List<int> deviceTypeIds)
        {
            if (deviceTypeIds == null)
            {
                return;
            }

            foreach (var deviceTypeId in deviceTypeIds)
            {
                if (!RuleValidationProxyService.IsValidDeviceType(context, deviceTypeId))
                {
                    throw new EntityNotFoundException(ErrorCode.EntityNotFound,
                        "deviceTypeId",
                        $"Invalid device type id '{deviceTypeId}'");
                }
            }
        }

        /// <summary>
        /// Validates each action's own targets and then runs one combined permission check over all
        /// actions. The caller must pass a non-null list.
        /// </summary>
        private async ValueTask ValidateActionInputs(ApplicationDbContext context, List<ConditionActionView> actions,
            IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions)
        {
            foreach (var action in actions)
            {
                // Later checks call action.Inputs.Values, so null inputs are replaced first. This
                // also satisfies RetrieveActionInputGroupIds in the permission check that follows.
                action.Inputs ??= new Dictionary<string, InputView>();

                // Existence checks run before the action-validity checks, so an unknown id reports
                // not-found rather than an invalid action.
                ValidateDeviceIdsForRule(context, action.DeviceIds);
                ValidateDeviceTypeIdsForRule(context, action.DeviceTypeIds);

                ValidateActionIdsForDeviceIds(context, action.DeviceIds, action, userPermissions);
                ValidateActionIdsForDeviceTypeIds(context, action.DeviceTypeIds, action, userPermissions);

                // Validates the group ids of DeviceTypeInDeviceGroups when that field is set.
                ValidateDeviceTypeInDeviceGroupsIds(context, action);
            }

            // Runs after every action passed its own checks, so the permission checker only
            // preloads ids already known to exist.
            await ValidateActionGroupPermissions(context, actions);
        }

        /// <summary>
        /// Collects every device, device type and device group id used by the actions, preloads a
        /// permission checker with them, and then requires each action to be Allowed for its own
        /// targets.
        /// </summary>
        private async ValueTask ValidateActionGroupPermissions(ApplicationDbContext context, List<ConditionActionView> actions)
        {
            if (actions == null || actions.Count < 1)
            {
                return;
            }

            // Sets merge ids across actions, so an id used by several actions is preloaded once.
            var actionDeviceIds = new HashSet<int>();
            var actionDeviceGroupIds = new HashSet<int>();
            var actionDeviceTypeIds = new HashSet<int>();
            foreach (var action in actions)
            {
                AddNonEmptyList(actionDeviceIds, action.DeviceIds);
                AddNonEmptyList(actionDeviceTypeIds, action.DeviceTypeIds);

                // A DeviceTypeInDeviceGroups target adds its device type id and its group ids to
                // the preload sets.
                if (action.DeviceTypeInDeviceGroups is not null)
                {
                    actionDeviceTypeIds.Add(action.DeviceTypeInDeviceGroups.DeviceTypeId);
                    AddNonEmptyList(actionDeviceGroupIds, action.DeviceTypeInDeviceGroups.DeviceGroupIds);
                }

                // Only Global_AddDeviceToGroup actions return group ids from their inputs. Those
                // ids are checked for existence and added so the checker knows about them too.
                var groupIds = RetrieveActionInputGroupIds(action);
                ValidateDeviceGroupIds(context, groupIds);
                AddNonEmptyList(actionDeviceGroupIds, groupIds);
            }

            // Builds the action ids and their input values for the preload. An input with a null
            // InputView gets null values, and an action with null inputs gets a null sequence.
            var actionsWithInputs = actions
                .Select(a => new ActionWithInputs(
                    a.ActionId,
                    a.Inputs?.Select(i => new ActionInputsValues(i.Key, i.Value?.Values))
                ));
            var checker = new RulePermissionChecker(
                context,
                UserRolesFilteringHelper,
                ProfileAndStateParserService,
                DeviceTypesInMemoryService,
                ActionConfigurationService);
            // Preloading happens once for all actions. The loop below then asks the returned
            // checker about each action.
            var actionChecker = await checker.PreLoadActionChecker(actionDeviceIds, actionDeviceGroupIds, actionDeviceTypeIds, actionsWithInputs);

            // For each action, builds a map from device type id to group ids. A null list means
            // the type is targeted with no group restriction.
            foreach (var action in actions)
            {
                var deviceTypesAndGroups = new Dictionary<int, List<int>>();

                // Types from DeviceTypeIds enter the map with no group restriction, and duplicates
                // in the list are ignored.
                if (action.DeviceTypeIds != null)
                {
                    foreach (var deviceTypeId in action.DeviceTypeIds)
                    {
                        if (!deviceTypesAndGroups.ContainsKey(deviceTypeId))
                        {
                            deviceTypesAndGroups.Add(deviceTypeId, null);
                        }
                    }
                }

                // A group-restricted entry replaces an unrestricted one for the same type.
                // DeviceTypeIds [5] together with DeviceTypeInDeviceGroups {5, [7, 8]} gives {5:
                // [7, 8]}.
                if (action.DeviceTypeInDeviceGroups is not null)
                {
                    if (action.DeviceTypeInDeviceGroups.DeviceGroupIds?.Count > 0)
                    {
                        if (!deviceTypesAndGroups.ContainsKey(action.DeviceTypeInDeviceGroups.DeviceTypeId))
                        {
                            deviceTypesAndGroups.Add(
                                action.DeviceTypeInDeviceGroups.DeviceTypeId,
                                action.DeviceTypeInDeviceGroups.DeviceGroupIds.ToList());
                        }
                        else
                        {
                            deviceTypesAndGroups[action.DeviceTypeInDeviceGroups.DeviceTypeId] =
                                action.DeviceTypeInDeviceGroups.DeviceGroupIds.ToList();
                        }
                    }
                    else if (!deviceTypesAndGroups.ContainsKey(action.DeviceTypeInDeviceGroups.DeviceTypeId))
                    {
                        // Without group ids, the type is added unrestricted only if it is not
                        // already in the map.
                        deviceTypesAndGroups.Add(
                            action.DeviceTypeInDeviceGroups.DeviceTypeId,
                            null);
                    }
                }

                // Any result other than Allowed throws, naming the action id in the message. The
                // last argument is passed as null.
                if (actionChecker.IsActionAllowed(
                    action.ActionId, action.DeviceIds, deviceTypesAndGroups, null) != ActionAllowance.Allowed)
                {
                    throw new UnauthorizedAccessException(ErrorCode.DeviceActionInsufficientUserPermissions,
                    "User does not have sufficient device action permissions to execute action " + action.ActionId);
                }
            }
        }

        /// <summary>
        /// Adds every item of source to target. A null or empty source changes nothing, and the set
        /// drops duplicates.
        /// </summary>
        internal static void AddNonEmptyList(HashSet<int> target, IReadOnlyList<int> source)
        {
            if (source != null && source.Count > 0)
            {
                foreach (var item in source)
                {
                    target.Add(item);
                }
            }
        }

        /// <summary>
        /// Returns the group ids an action's inputs point at, and only for Global_AddDeviceToGroup.
        /// Any other action, or a null action, yields an empty array.
        /// </summary>
        private int[] RetrieveActionInputGroupIds(ConditionActionView action)
        {
            if (action is null || action.ActionId != "Global_AddDeviceToGroup")
            {
                return System.Array.Empty<int>();
            }

            // Inputs are reduced to first values by id before the builder extracts the group ids.
            // This relies on Inputs having been made non-null earlier in ValidateActionInputs.
            return AddDeviceToGroupActionBuilder.RetrieveAllGroupsIdsFromActionInputs(
                ConvertActionInputViewToDictionary(action.Inputs.Values.ToList()));
        }

        /// <summary>
        /// Checks every group id through the validation proxy and throws NotFoundDeviceGroup at the
        /// first invalid one. An empty sequence passes.
        /// </summary>
        private void ValidateDeviceGroupIds(ApplicationDbContext context, IEnumerable<int> deviceGroupIds)
        {
            foreach (var deviceGroupId in deviceGroupIds)
            {
                if (!RuleValidationProxyService.IsValidDeviceGroup(context, deviceGroupId))
                {
                    throw new EntityNotFoundException(ErrorCode.NotFoundDeviceGroup,
                        "deviceGroupId");
                }
            }
        }

        /// <summary>
        /// Compliance actions must not name their own targets. Each action is checked against the
        /// rule-level device type if one is given, and otherwise against the rule-level device ids.
        /// </summary>
        private void ValidateActionInputsForCompliance(ApplicationDbContext context, List<ConditionActionView> actions,
            IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions, List<int> deviceIds, List<int> deviceTypeIds)
        {
            foreach (var action in actions)
            {
                action.Inputs ??= new Dictionary<string, InputView>();

                // Any non-null target field is rejected, even an empty list, because the null
                // checks do not look at the count.
                if (action.DeviceIds != null || action.DeviceTypeInDeviceGroups != null || action.DeviceTypeIds != null)
                {
                    throw new InvalidArgumentException(ErrorCode.RuleInvalidComplianceInputs,
                        action.ActionId,
                        "Invalid action inputs for " + action.ActionId + ". It has device id or device type id and group id");
                }

                // ValidateInputComplianceRuleView guarantees exactly one of deviceTypeIds and
                // deviceIds is non-null, so this choice always picks the list that was given.
                if (deviceTypeIds != null)
                {
                    ValidateActionIdsForDeviceTypeIds(context, deviceTypeIds, action, userPermissions);
                }
                else
                {
                    ValidateActionIdsForDeviceIds(context, deviceIds, action, userPermissions);
                }
            }
        }

        /// <summary>
        /// Asks the validation proxy, for every device id, whether the action with its current
        /// inputs and the user's permissions is valid, and throws on the first failure. A null list
        /// passes.
        /// </summary>
        private void ValidateActionIdsForDeviceIds(
            ApplicationDbContext context,
            List<int> deviceIds,
            ConditionActionView action,
            IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions)
        {
            if (deviceIds == null)
            {
                return;
            }

            foreach (var deviceId in deviceIds)
            {
                // The input dictionary is rebuilt on each pass from the action's Inputs, so Inputs
                // must be non-null before this method runs.
                IReadOnlyDictionary<string, string> inputs = ConvertActionInputViewToDictionary(action.Inputs.Values.ToList());
                if (!RuleValidationProxyService.IsValidActionCallForDeviceId(context, deviceId, action.ActionId, inputs, userPermissions))
                {
                    throw new EntityNotFoundException(ErrorCode.EntityNotFoundGeneric,
                        "action",
                        $"Invalid action '{action}' for deviceId '{deviceId}");
                }
            }
        }

        private void ValidateActionIdsForDeviceTypeIds(
            ApplicationDbContext context,
            List<int> deviceTypeIds,
            ConditionActionView action,
            IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions)
        {
            if (deviceTypeIds == null)
            {
                return;
            }

            foreach (var deviceTypeId in deviceTypeIds)
            {
                // Same dictionary conversion as the device-id variant, keyed by InputView.Id with
                // first values only.
                IReadOnlyDictionary<string, string> inputs = ConvertActionInputViewToDictionary(action.Inputs.Values.ToList());
                // The device-type variant of the same call, with the same failure:
                // EntityNotFoundException naming the action and the type id.
                if (!RuleValidationProxyService.IsValidActionCallForDeviceTypeId(
                    context, deviceTypeId, action.ActionId, inputs, userPermissions))
                {
                    throw new EntityNotFoundException(ErrorCode.EntityNotFoundGeneric,
                        "action",
                        $"Invalid action '{action}' for deviceTypeId '{deviceTypeId}");
                }
            }
        }

        /// <summary>
        /// For each condition, checks that its own device and type ids exist, that its property
        /// suits each of them, and that its comparison value is well formed. Null conditions pass.
        /// </summary>
        private void ValidateInputConditions(ApplicationDbContext context, List<ConditionView> conditions)
        {
            if (conditions == null)
            {
                return;
            }

            foreach (var condition in conditions)
            {
                ValidateDeviceIdsForRule(context, condition.DeviceIds);
                ValidateDeviceTypeIdsForRule(context, condition.DeviceTypeIds);
                ValidateConditionForDeviceIds(context, condition.DeviceIds, condition);
                ValidateConditionForDeviceTypeIds(context, condition.DeviceTypeIds, condition);
                ValidateConditionValueFormat(condition);
            }
        }

        /// <summary>
        /// Compliance conditions may not carry their own targets. Each one is checked against the
        /// rule-level device type or the rule-level device ids, whichever is non-null.
        /// </summary>
        private void ValidateInputConditionsForCompliance(
            ApplicationDbContext context,
            List<ConditionView> conditions,
            List<int> deviceIds,
            List<int> deviceTypeIds)
        {
            if (conditions == null)
            {
                return;
            }

            foreach (var condition in conditions)
            {
                // As with compliance actions, a non-null but empty target list still counts as a
                // target and is rejected.
                if (condition.DeviceIds != null || condition.DeviceTypeInDeviceGroups != null || condition.DeviceTypeIds != null)
                {
                    throw new InvalidArgumentException(ErrorCode.RuleInvalidComplianceInputs,
                        condition.Property,
                        "Invalid condition property for " + condition.Property + ". It has device id or device type id and group id");
                }

                if (deviceTypeIds != null)
                {
                    ValidateConditionForDeviceTypeIds(context, deviceTypeIds, condition);
                }
                else
                {
                    ValidateConditionForDeviceIds(context, deviceIds, condition);
                }
            }
        }

        /// <summary>
        /// Callers pass device ids here. For each one, a connect property is checked on its own,
        /// and any other property is checked against that device's property type.
        /// </summary>
        private void ValidateConditionForDeviceIds(ApplicationDbContext context, List<int> deviceTypeIds, ConditionView condition)
        {
            if (deviceTypeIds == null)
            {
                return;
            }

            foreach (var deviceTypeId in deviceTypeIds)
            {
                // A connect property is validated without the device, so each id in the list
                // repeats the same check.
                if (RuleValidationProxyService.IsConnectProperty(condition.Property))
                {
                    if (!RuleValidationProxyService.IsValidConnectProperty(condition.Property))
                    {
                        throw new InvalidArgumentException(ErrorCode.RuleInvalidInputRuleViewConditionPropertyType,
                            "PropertyType",
                            $"Invalid rule condition connect property type '{condition.PropertyType}' for deviceId '{deviceTypeId}");
                    }
                }
                else if (!RuleValidationProxyService.IsValidDevicePropertyType(context, deviceTypeId, condition.Property, condition.PropertyType))
                {
                    throw new InvalidArgumentException(ErrorCode.RuleInvalidInputRuleViewConditionPropertyType,
                        "PropertyType",
                        $"Invalid rule condition property type '{condition.PropertyType}' for deviceId '{deviceTypeId}");
                }
            }
        }

        /// <summary>
        /// Same logic as the device variant, but non-connect properties are checked against the
        /// device type's definition.
        /// </summary>
        private void ValidateConditionForDeviceTypeIds(ApplicationDbContext context, List<int> deviceTypeIds, ConditionView condition)
        {
            if (deviceTypeIds == null)
            {
                return;
            }

            foreach (var deviceTypeId in deviceTypeIds)
            {
                if (RuleValidationProxyService.IsConnectProperty(condition.Property))
                {
                    if (!RuleValidationProxyService.IsValidConnectProperty(condition.Property))
                    {
                        throw new InvalidArgumentException(ErrorCode.RuleInvalidInputRuleViewConditionPropertyType,
                            "PropertyType",
                            $"Invalid rule condition connect property type '{condition.PropertyType}' for deviceTypeId '{deviceTypeId}");
                    }
                }
                else if (!RuleValidationProxyService.IsValidDeviceTypePropertyType(context, deviceTypeId, condition.Property, condition.PropertyType))
                {
                    throw new InvalidArgumentException(ErrorCode.RuleInvalidInputRuleViewConditionPropertyType,
                        "PropertyType",
                        $"Invalid rule condition property type '{condition.PropertyType}' for deviceTypeId '{deviceTypeId}");
                }
            }
        }

        /// <summary>
        /// Applies only to date-time and unix-timestamp conditions whose value begins with the
        /// preamble that CheckNowDifferencePreamble detects. Such a value must also parse with
        /// TryParseNowDifference, and any other value passes without a check.
        /// </summary>
        private void ValidateConditionValueFormat(ConditionView condition)
        {
            if ((condition.PropertyType is PropertyType.datetime or PropertyType.datetime or PropertyType.unixtimestamp) &&
                    DateTimeDifference.CheckNowDifferencePreamble(condition.ComparisonValue) &&
                    !DateTimeDifference.TryParseNowDifference(condition.ComparisonValue, out _))
            {
                throw new InvalidArgumentException(ErrorCode.RuleInvalidInputRuleViewConditionPropertyType,
                    "PropertyType",
                    $"Invalid rule condition comparison value: '{condition.ComparisonValue}'");
            }
        }

        /// <summary>
        /// Converts an action input view to a dictionary.
        /// </summary>
        /// <param name="inputs">The list of input views.</param>
        /// <returns>Returns the corresponding dictionary.</returns>
        private IReadOnlyDictionary<string, string> ConvertActionInputViewToDictionary(List<InputView> inputs)
        {
            // Drops inputs whose Values are null or empty, keys by InputView.Id instead of the
            // dictionary key, and keeps only the first value. Two kept inputs with the same Id
            // make ToDictionary throw ArgumentException.
            return inputs.Where(c => c.Values != null && c.Values.Any()).ToDictionary(c => c.Id, c => c.Values[0]);
        }

        /// <summary>
        /// Maps label to enum values of a rule.
        /// </summary>
        /// <param name="conditionViews">The rule conditions</param>
        private void MapLabelToEnumInConditionView(List<ConditionView> conditionViews)
        {

            // Converts labels in place for every condition, so the caller's list holds enum values
            // afterwards.
            foreach (var conditionView in conditionViews)
            {
                Log.Information("Mapping labels to enum values for rule conditions for property {ConditionViewProperty} and label value {ConditionViewComparisonValue}",
                    conditionView.Property, conditionView.ComparisonValue);
                TryConvertLabelsToValuesForConditions(conditionView);
            }
        }

        /// <summary>
        /// Tries to convert the label of a condition comparison value to the based enum value.
        /// </summary>
        /// <param name="conditionView">The rule condition.</param>
        private void TryConvertLabelsToValuesForConditions(ConditionView conditionView)
        {
            // Asks the semantic engine for the enum value that this property's label maps to.
            var actualEnumValue = SemanticEngineService.GetEnumValueFromLabelInSemanticProperty(conditionView.Property, conditionView.ComparisonValue);
            if (actualEnumValue == null)
            {   //No label-enum mapping found, so return withour modifying
                return;
            }
            // The comparison value is overwritten only when a mapping exists. Otherwise the
            // client's value is stored unchanged.
            Log.Information("Converted the label value of rule {ConditionViewComparisonValue} to enum value {ActualValue}", conditionView.ComparisonValue, actualEnumValue);
            conditionView.ComparisonValue = actualEnumValue;
        }

        /// <summary>
        /// Validates the input action rule view.
        /// </summary>
        /// <param name="context">The data context.</param>
        /// <param name="inputActionRuleView">The input action rule view.</param>
        /// <param name="userPermissions">The user permissions.</param>
        private async ValueTask ValidateInputActionRuleView(ApplicationDbContext context, InputActionRuleView inputActionRuleView,
            IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions)
        {
            // A null view is rejected before any of its fields are read.
            if (inputActionRuleView is null)
            {
                throw new InvalidArgumentException(ErrorCode.RulesNullInputRuleView, nameof(inputActionRuleView));
            }

            // At least one of the overall device type, device or device group lists must have
            // items. A rule with none of them has no devices to act on.
            if (!inputActionRuleView.OverallDeviceTypeIds.HasItems() &&
                !inputActionRuleView.OverallDeviceIds.HasItems() &&
                !inputActionRuleView.OverallDeviceGroupIds.HasItems())
            {
                throw new InvalidArgumentException(ErrorCode.RulesMissingOverallIds, "OverallDeviceTypeIds and OverallDeviceIds and OverallDeviceGroupIds");
            }

            // An action rule without actions is rejected.
            if (!inputActionRuleView.Actions.HasItems())
            {
                throw new InvalidArgumentException(ErrorCode.RulesNullInputAction, "Actions");
            }

            ValidateRuleNameAndDescription(inputActionRuleView.Name, inputActionRuleView.Description);

            // Overall device types and devices are checked for existence before the per-action
            // checks run.
            ValidateDeviceTypeIdsForRule(context, inputActionRuleView.OverallDeviceTypeIds);

            ValidateDeviceIdsForRule(context, inputActionRuleView.OverallDeviceIds);

            // Runs the per-action checks and the combined permission check for all actions.
            await ValidateActionInputs(context, inputActionRuleView.Actions, userPermissions);
        }

        /// <summary>
        /// Individual automation rules target only the rule-level device types. Actions and
        /// conditions may not carry their own target fields, and each is validated against
        /// OverallDeviceTypeIds.
        /// </summary>
        private void ValidateInputIndividualAutomationRuleView(
            ApplicationDbContext context,
            InputIndividualAutomationRuleView inputIndividualAutomationRuleView,
            IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions)
        {
            if (inputIndividualAutomationRuleView is null)
            {
                throw new InvalidArgumentException(ErrorCode.RulesNullInputRuleView, nameof(inputIndividualAutomationRuleView));
            }

            // Group ids are only meaningful together with device types. Groups given without types
            // are rejected.
            if (inputIndividualAutomationRuleView.OverallDeviceGroupIds.HasItems() && !inputIndividualAutomationRuleView.OverallDeviceTypeIds.HasItems())
            {
                throw new InvalidArgumentException(ErrorCode.RuleMissingDeviceTypeInDeviceGroups, nameof(inputIndividualAutomationRuleView.OverallDeviceTypeIds));
            }

            if (!inputIndividualAutomationRuleView.Actions.HasItems())
            {
                throw new InvalidArgumentException(ErrorCode.RulesNullInputAction, "Actions");
            }

            ValidateRuleNameAndDescription(inputIndividualAutomationRuleView.Name, inputIndividualAutomationRuleView.Description);

            foreach (var action in inputIndividualAutomationRuleView.Actions)
            {
                action.Inputs ??= new Dictionary<string, InputView>();

                // Any non-null target field on an action is rejected, even an empty list.
                if (action.DeviceIds != null || action.DeviceTypeInDeviceGroups != null || action.DeviceTypeIds != null)
                {
                    throw new InvalidArgumentException(ErrorCode.RuleInvalidIndividualAutomationInputs,
                        action.ActionId,
                        "Invalid action inputs for " + action.ActionId + ". It has device id or device type id and group id");
                }

                // The rule-level type check runs inside the loop, once per action, before that
                // action is validated against each type.
                ValidateDeviceTypeIdsForRule(context, inputIndividualAutomationRuleView.OverallDeviceTypeIds);
                ValidateActionIdsForDeviceTypeIds(context, inputIndividualAutomationRuleView.OverallDeviceTypeIds, action, userPermissions);
            }

            // Conditions are optional. Null ends validation here after the actions have passed.
            if (inputIndividualAutomationRuleView.Conditions == null)
            {
                return;
            }

            foreach (var condition in inputIndividualAutomationRuleView.Conditions)
            {
                if (condition.DeviceIds != null || condition.DeviceTypeInDeviceGroups != null || condition.DeviceTypeIds != null)
                {
                    throw new InvalidArgumentException(ErrorCode.RuleInvalidIndividualAutomationInputs,
                        condition.Property,
                        "Invalid condition property for " + condition.Property + ". It has device id or device type id and group id");
                }

                // The value format is checked before the per-type property check, so a malformed
                // date-difference value is reported first.
                ValidateConditionValueFormat(condition);

                ValidateDeviceTypeIdsForRule(context, inputIndividualAutomationRuleView.OverallDeviceTypeIds);
                ValidateConditionForDeviceTypeIds(context, inputIndividualAutomationRuleView.OverallDeviceTypeIds, condition);
            }
        }

        /// <summary>
        /// Validates inputs of an enrollment rule
        /// </summary>
        /// <param name="context">The data context.</param>
        /// <param name="inputEnrollmentRuleView">The input rule view.</param>
        /// <param name="user">The current user.</param>
        private async ValueTask ValidateInputEnrollmentRuleView(ApplicationDbContext context, InputEnrollmentRuleView inputEnrollmentRuleView, TokenUser user)
        {
            // Enrollment rules need at least one overall device type and at least one action, as
            // well as a valid name and description.
            if (inputEnrollmentRuleView is null)
            {
                throw new InvalidArgumentException(ErrorCode.RulesNullInputRuleView, nameof(inputEnrollmentRuleView));
            }

            if (!inputEnrollmentRuleView.OverallDeviceTypeIds.HasItems())
            {
                throw new InvalidArgumentException(ErrorCode.RulesNullInputRuleDeviceTypeId, nameof(inputEnrollmentRuleView.OverallDeviceTypeIds));
            }

            if (!inputEnrollmentRuleView.Actions.HasItems())
            {
                throw new InvalidArgumentException(ErrorCode.RulesNullInputAction, "Actions");
            }

            ValidateRuleNameAndDescription(inputEnrollmentRuleView.Name, inputEnrollmentRuleView.Description);

            // Extra permission is needed only when searching is enabled and the trigger is
            // Startup. Other trigger types skip the check.
            if (!inputEnrollmentRuleView.SearchIsDisabled &&
                inputEnrollmentRuleView.TriggerType == EnrollmentRuleTriggerType.Startup)
            {
                ValidatePermissionsForEnrollmentRule(user);
            }

            ValidateDeviceTypeIdsForRule(context, inputEnrollmentRuleView.OverallDeviceTypeIds);
            // Uses the permissions carried by the same TokenUser that supplies the creator id.
            await ValidateActionInputs(context, inputEnrollmentRuleView.Actions, user.Permissions);
        }

        /// <summary>
        /// A compliance rule must target either a set of device ids or a single device type, never
        /// both and never neither. A device group id also requires the device type.
        /// </summary>
        private void ValidateInputComplianceRuleView(ApplicationDbContext context, InputComplianceRuleView inputComplianceRuleView,
            IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions)
        {
            if (inputComplianceRuleView is null)
            {
                throw new InvalidArgumentException(ErrorCode.RulesNullInputRuleView, nameof(inputComplianceRuleView));
            }

            var deviceIds = inputComplianceRuleView.OverallDeviceIds;
            // The single nullable device type is wrapped into a one-element list so the shared
            // list-based validators can be reused. Without one, the value is null.
            var deviceTypeIds = inputComplianceRuleView.DeviceTypeInDeviceGroups.HasValue
                ? new List<int>() { inputComplianceRuleView.DeviceTypeInDeviceGroups.Value }
                : null;

            // Both given, or both missing, throws. A non-null but empty device id list counts as
            // given.
            if ((deviceIds is not null && deviceTypeIds is not null) || (deviceIds is null && deviceTypeIds is null))
            {
                throw new InvalidArgumentException(ErrorCode.RuleInvalidComplianceInputs,
                    "Invalid devices or device type. It should have device ids or device type id");
            }

            // Given the check above, a group id without a type means device ids were supplied, and
            // this throws RuleMissingDeviceTypeInDeviceGroups.
            if (inputComplianceRuleView.OverallDeviceGroupId.HasValue)
            {
                if (!inputComplianceRuleView.DeviceTypeInDeviceGroups.HasValue)
                {
                    throw new InvalidArgumentException(ErrorCode.RuleMissingDeviceTypeInDeviceGroups, nameof(inputComplianceRuleView.DeviceTypeInDeviceGroups));
                }
            }

            ValidateRuleNameAndDescription(inputComplianceRuleView.Name, inputComplianceRuleView.Description);

            ValidateDeviceTypeIdsForRule(context, deviceTypeIds);

            ValidateDeviceIdsForRule(context, deviceIds);

            // Conditions are checked against whichever target list is non-null.
            ValidateInputConditionsForCompliance(context, inputComplianceRuleView.Conditions, deviceIds, deviceTypeIds);

            // Actions are optional for compliance rules and are validated only when present.
            if (inputComplianceRuleView.Actions.HasItems())
            {
                ValidateActionInputsForCompliance(context, inputComplianceRuleView.Actions, userPermissions, deviceIds, deviceTypeIds);
            }
        }

        /// <summary>
        /// Only the group ids are checked here. The device type id of this target is checked later
        /// by the permission checker.
        /// </summary>
        private void ValidateDeviceTypeInDeviceGroupsIds(ApplicationDbContext context, ConditionActionView action)
        {
            if (action.DeviceTypeInDeviceGroups is null)
            {
                return;
            }

            ValidateDeviceGroupIds(context, action.DeviceTypeInDeviceGroups.DeviceGroupIds);
        }

        /// <summary>
        /// Validates the permission in advance of enrollment rule updating / creating
        /// </summary>
        /// <param name="user">The current user</param>
        private void ValidatePermissionsForEnrollmentRule(TokenUser user)
        {
            // Reads the Devices entry with the indexer, so permissions without that key throw
            // KeyNotFoundException.
            var permission = user.Permissions[PermissionTypes.Devices];
            // Update is tested as a flag, so any combination that includes Update passes.
            if (!permission.HasFlag(FunctionPermissions.Update))
            {
                throw new InvalidArgumentException(
                    ErrorCode.UserDoesNotHavePermissionForAutoEnrollment,
                    nameof(user.UserId),
                    "User does not have permission to create enrollment rule with auto-discovery or edit auto-discovery value in an existing rule");
            }
        }

        /// <summary>
        /// Shared name and description rules for every create, update and rename path.
        /// </summary>
        private void ValidateRuleNameAndDescription(string ruleName, string ruleDescription)
        {
            // Null, empty and whitespace-only names such as "   " are rejected.
            if (string.IsNullOrWhiteSpace(ruleName))
            {
                throw new InvalidArgumentException(ErrorCode.RulesNullOrEmptyInputRuleName, nameof(ruleName));
            }

            if (ruleName.Length > RuleNameMaxSize)
            {
                throw new InvalidArgumentException(ErrorCode.RulesInvalidRuleName, nameof(ruleName));
            }

            // A null description is accepted; only a description longer than the limit fails.
            if (ruleDescription is not null && ruleDescription.Length > RuleDescriptionMaxSize)
            {
                throw new InvalidArgumentException(ErrorCode.RulesInvalidRuleDescription, nameof(ruleDescription));
            }
        }

        /// <summary>
        /// Asks the roles helper whether the rule type allows the given permission. The message
        /// lowercases the permission name, so Update reads "update".
        /// </summary>
        private void ThrowIfNoRuleTypePermissions(RuleType ruleType, FunctionPermissions permission)
        {
            if (!UserRolesFilteringHelper.CheckPermissionForRuleType(ruleType, permission))
            {
                throw new UnauthorizedAccessException(ErrorCode.NoPermissionForRuleType,
                    $"User does not have permission to {permission.ToString().ToLowerInvariant()} the given rule type");
            }
        }

        /// <summary>
        /// Update a rule
        /// </summary>
        /// <param name="context">The Data context</param>
        /// <param name="ruleId">The id of the rule</param>
        /// <param name="inputRule">The updated rule</param>
        /// <param name="user">Current user id and permissions</param>
        public async Task<Rule> UpdateRuleAsync(ApplicationDbContext context, int ruleId, InputRuleWrapperView inputRule, TokenUser user)
        {
            // Loads the existing rule in its expanded form. This also applies the not-found and
            // read-permission checks.
            var ruleWrapper = await GetRuleById(context, ruleId);

            // The data collection flag overrides whatever RuleType the client sent, as on the
            // create path.
            if (inputRule.InputActionRuleView?.IsDataCollectionRule ?? false)
            {
                inputRule.RuleType = RuleType.DataCollection;
            }
            // Update permission is needed for both the stored type and the new type, so changing a
            // rule's type requires rights on both.
            ThrowIfNoRuleTypePermissions(ruleWrapper.RuleType, FunctionPermissions.Update);
            ThrowIfNoRuleTypePermissions(inputRule.RuleType, FunctionPermissions.Update);

            // Defaults for branches that do not set every value. ruleText stays empty and is only
            // logged.
            var ruleText = string.Empty;
            var ruleJson = string.Empty;
            var ruleName = string.Empty;
            var description = string.Empty;
            var emailTemplates = new List<EmailTemplate>();
            var smsTemplates = new List<SMSTemplate>();
            var slackTemplates = new List<SlackMessageTemplate>();
            var actionsCopy = new List<ConditionActionView>();

            // The branch follows the new type. The old views in ruleWrapper may belong to a
            // different type and then be null, which the ?? fallbacks below cover.
            switch (inputRule.RuleType)
            {
                case RuleType.Action or RuleType.DataCollection:
                    // This branch runs the per-action validation; the name and description are
                    // checked after the switch.
                    await ValidateActionInputs(context, inputRule.InputActionRuleView.Actions, user.Permissions);
                    emailTemplates =
                        ProcessEmailConditionActionView(context, inputRule.InputActionRuleView.Actions).ToList();
                    smsTemplates =
                        ProcessSMSConditionActionView(context, inputRule.InputActionRuleView.Actions).ToList();
                    slackTemplates =
                        ProcessSlackConditionActionView(context, inputRule.InputActionRuleView.Actions).ToList();
                    // Receives the stored rule's actions in their expanded form together with the
                    // new actions after their template rewrite.
                    MaskPasswordHelper.ruleinput_Filter(ruleWrapper.InputActionRuleView?.Actions ?? new List<ConditionActionView>(), inputRule.InputActionRuleView.Actions);
                    ruleJson = GetRuleAsJson(inputRule.InputActionRuleView);
                    ruleName = inputRule.InputActionRuleView.Name;
                    description = inputRule.InputActionRuleView.Description;
                    break;
                case RuleType.IndividualAutomation:
                    // The stored actions are taken before validation and processing, which change
                    // the new actions in place.
                    actionsCopy = ruleWrapper.InputIndividualAutomationRuleView?.Actions ?? new List<ConditionActionView>();

                    ValidateInputIndividualAutomationRuleView(
                        context, inputRule.InputIndividualAutomationRuleView, user.Permissions);

                    MapLabelToEnumInConditionView(inputRule.InputIndividualAutomationRuleView.Conditions);

                    emailTemplates =
                        ProcessEmailConditionActionView(context, inputRule.InputIndividualAutomationRuleView.Actions).ToList();
                    smsTemplates =
                        ProcessSMSConditionActionView(context, inputRule.InputIndividualAutomationRuleView.Actions).ToList();
                    slackTemplates =
                        ProcessSlackConditionActionView(context, inputRule.InputIndividualAutomationRuleView.Actions).ToList();
                    MaskPasswordHelper.ruleinput_Filter(actionsCopy, inputRule.InputIndividualAutomationRuleView.Actions);
                    ruleJson = GetRuleAsJson(inputRule.InputIndividualAutomationRuleView);
                    ruleName = inputRule.InputIndividualAutomationRuleView.Name;
                    description = inputRule.InputIndividualAutomationRuleView.Description;
                    break;
                case RuleType.Enrollment:
                    // The old value is null when the stored rule had a different type. Then null
                    // differs from either bool, so the permission check runs.
                    var oldSearchIsDisabled = ruleWrapper.InputEnrollmentRuleView?.SearchIsDisabled;
                    var newSearchIsDisabled = inputRule.InputEnrollmentRuleView.SearchIsDisabled;
                    if (oldSearchIsDisabled != newSearchIsDisabled)
                    {
                        ValidatePermissionsForEnrollmentRule(user);
                    }

                    await ValidateActionInputs(context, inputRule.InputEnrollmentRuleView.Actions, user.Permissions);
                    emailTemplates =
                        ProcessEmailConditionActionView(context, inputRule.InputEnrollmentRuleView.Actions).ToList();
                    smsTemplates =
                        ProcessSMSConditionActionView(context, inputRule.InputEnrollmentRuleView.Actions).ToList();
                    slackTemplates =
                        ProcessSlackConditionActionView(context, inputRule.InputEnrollmentRuleView.Actions).ToList();
                    MaskPasswordHelper.ruleinput_Filter(ruleWrapper.InputEnrollmentRuleView?.Actions ?? new List<ConditionActionView>(), inputRule.InputEnrollmentRuleView.Actions);

                    ruleJson = GetRuleAsJson(inputRule.InputEnrollmentRuleView);
                    ruleName = inputRule.InputEnrollmentRuleView.Name;
                    description = inputRule.InputEnrollmentRuleView.Description;
                    // The auto-enrollment schedule record is updated before the rule is saved, and
                    // the scheduled jobs are updated after it.
                    AutoEnrollmentScheduleDatabaseService.UpdateAutoEnrollmentScheduleUsingEnrollmentRule(context, ruleId, inputRule.InputEnrollmentRuleView);
                    break;
                case RuleType.Compliance:
                    ValidateInputComplianceRuleView(context, inputRule.InputComplianceRuleView, user.Permissions);

                    MapLabelToEnumInConditionView(inputRule.InputComplianceRuleView.Conditions);

                    emailTemplates =
                        ProcessEmailConditionActionView(context, inputRule.InputComplianceRuleView.Actions, true).ToList();
                    MaskPasswordHelper.ruleinput_Filter(ruleWrapper.InputComplianceRuleView?.Actions ?? new List<ConditionActionView>(), inputRule.InputComplianceRuleView.Actions);
                    ruleJson = GetRuleAsJson(inputRule.InputComplianceRuleView);
                    ruleName = inputRule.InputComplianceRuleView.Name;
                    description = inputRule.InputComplianceRuleView.Description;
                    break;
            }

            // One name and description check for every branch, using the values the branch took
            // from its view.
            ValidateRuleNameAndDescription(ruleName, description);

            // The rule's old templates are deleted by rule id before UpdateAndSaveRule links the
            // newly created ones, so the new templates are not caught by this deletion.
            EmailService.DeleteEmailTemplateByRuleIds(context, new[] { ruleId }.AsEnumerable());
            SMSService.DeleteSmsTemplatesRuleIds(context, new[] { ruleId }.AsEnumerable());
            SlackService.DeleteMessageTemplateByRuleIds(context, new[] { ruleId }.AsEnumerable());

            var rule = UpdateAndSaveRule(context, ruleId, ruleName, description,
                ruleText, ruleJson, inputRule.RuleType, user.UserId, emailTemplates, smsTemplates, slackTemplates);

            // Only enrollment rules have scheduled jobs to refresh, and this happens once the rule
            // row is updated.
            if (inputRule.RuleType == RuleType.Enrollment)
            {
                await this.AutoEnrollmentJobsSchedulerService.UpdateScheduledJobsAsync(context, ruleId,
                    inputRule.InputEnrollmentRuleView).ConfigureAwait(false);
            }

            return rule;
        }

        public async ValueTask RenameRule(ApplicationDbContext context, int ruleId, string ruleName, string description)
        {
            // The rule is loaded in its expanded form for the checks. The stored JSON, which keeps
            // the template ids, is what gets renamed and serialized again.
            var rule = await GetRuleById(context, ruleId);
            // Second lookup for the raw stored JSON. Its template-id actions are kept as they are,
            // so no templates need to be recreated.
            var storedJson = RulesDatabaseService.FindById(context, ruleId).RuleJson;

            // GetRuleById has already required read permission; renaming also needs update
            // permission on the rule's type.
            ThrowIfNoRuleTypePermissions(rule.RuleType, FunctionPermissions.Update);

            // A null description becomes empty, so the stored description and the JSON are never
            // null after a rename.
            description ??= string.Empty;

            ValidateRuleNameAndDescription(ruleName, description);

            var ruleJson = string.Empty;

            // Only Name and Description change inside the stored view. Conditions and actions are
            // serialized back exactly as they were stored.
            switch (rule.RuleType)
            {
                case RuleType.Action or RuleType.DataCollection:
                    rule.InputActionRuleView = JsonSerializer.Deserialize<InputActionRuleView>(storedJson, JsonSerializerUtilities.DefaultOptions);
                    rule.InputActionRuleView.Name = ruleName;
                    rule.InputActionRuleView.Description = description;
                    ruleJson = GetRuleAsJson(rule.InputActionRuleView);
                    break;
                case RuleType.IndividualAutomation:
                    rule.InputIndividualAutomationRuleView = JsonSerializer.Deserialize<InputIndividualAutomationRuleView>(storedJson, JsonSerializerUtilities.DefaultOptions);
                    rule.InputIndividualAutomationRuleView.Name = ruleName;
                    rule.InputIndividualAutomationRuleView.Description = description;
                    ruleJson = GetRuleAsJson(rule.InputIndividualAutomationRuleView);
                    break;
                case RuleType.Enrollment:
                    rule.InputEnrollmentRuleView = JsonSerializer.Deserialize<InputEnrollmentRuleView>(storedJson, JsonSerializerUtilities.DefaultOptions);
                    rule.InputEnrollmentRuleView.Name = ruleName;
                    rule.InputEnrollmentRuleView.Description = description;
                    ruleJson = GetRuleAsJson(rule.InputEnrollmentRuleView);
                    break;
                case RuleType.Compliance:
                    rule.InputComplianceRuleView = JsonSerializer.Deserialize<InputComplianceRuleView>(storedJson, JsonSerializerUtilities.DefaultOptions);
                    rule.InputComplianceRuleView.Name = ruleName;
                    rule.InputComplianceRuleView.Description = description;
                    ruleJson = GetRuleAsJson(rule.InputComplianceRuleView);
                    break;
            }

            // The column values and the JSON are written together, and the true flag tells the
            // audit log this was a rename.
            var (rule1, ruleCopy) = RulesDatabaseService.UpdateNameDescriptionJson(context, ruleId, ruleName, description, ruleJson);
            AuditLoggingService.RuleUpdated(ruleId, rule1, ruleCopy, true);
        }

        /// <summary>
        /// Requires enrollment create permission, adds a schedule record for the rule, then starts
        /// that schedule with the scheduler service.
        /// </summary>
        public async Task StartAutoEnrollmentScheduleAsync(ApplicationDbContext context, int enrollmentRuleId, InputEnrollmentRuleView inputEnrollmentRuleView)
        {
            ThrowIfNoRuleTypePermissions(RuleType.Enrollment, FunctionPermissions.Create);

            var schedule =
                AutoEnrollmentScheduleDatabaseService.AddAutoEnrollmentSchedule(context, enrollmentRuleId, inputEnrollmentRuleView);
            await this.AutoEnrollmentJobsSchedulerService.StartScheduleAsync(schedule).ConfigureAwait(false);
        }

        /// <summary>
        /// Passes straight through to the rules database service and returns its result unchanged.
        /// </summary>
        public async Task<Dictionary<int, string>> GetRuleDependenciesForCertTemplatesAsync(ApplicationDbContext context, IEnumerable<int> certTemplateIds)
        {
            return await RulesDatabaseService.GetRuleDependenciesForCertTemplatesAsync(context, certTemplateIds);
        }
    }
}
