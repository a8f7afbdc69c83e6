using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Services.Actions;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.RuleEntities;

namespace Dratavo.IoT.ManagementServer.Services.Messaging;

/// <summary>
/// Service used for sending SMS messages.
/// </summary>
public interface ISmsService : IDisposable
{
    /// <summary>
    /// Awaits sending and returns the sent status.
    /// </summary>
    Task<SMSSentStatus> SendSmsSynchronouslyAsync(string[] recipientsPhoneNumbers, string smsText);

    /// <summary>
    /// Returns no status, unlike SendSmsSynchronouslyAsync.
    /// </summary>
    Task SendSmsAsync(string[] recipientsPhoneNumbers, string smsText);

    /// <summary>
    /// Sends an SMS for devices related rule.
    /// </summary>
    /// <param name="smsTemplateId">The SMS template identifier.</param>
    /// <param name="affectedDevices">List of devices targeted by rule.</param>
    /// <param name="callback">An optional callback method to call with some resulting statistics. May be null.</param>
    Task SendDevicesRelatedSmsAsync(int smsTemplateId, IList<IDevice> affectedDevices, ActionResultCallback? callback);

    /// <summary>
    /// Creates an SMS template.
    /// </summary>
    /// <param name="context">Database context to save template to.</param>
    /// <param name="action">The send SMS notification action to use as the template.</param>
    /// <returns>The created SMS template.</returns>
    SMSTemplate CreateSmsTemplate(ApplicationDbContext context, ConditionActionView action);

    SMSTemplate GetSmsTemplate(ApplicationDbContext context, int smsTemplateId);

    /// <summary>
    /// Updates SMS templates with the specified rule ID.
    /// </summary>
    /// <param name="context">Database context to update templates in.</param>
    /// <param name="templates">The SMS templates to associate with the rule ID.</param>
    /// <param name="ruleId">The rule ID the templates should be attached to. 0 if the template should not be attached to any rule.</param>
    void UpdateSmsTemplatesRuleId(ApplicationDbContext context, List<SMSTemplate> templates, int ruleId);

    /// <summary>
    /// Deletes SMS templates for the specified rule IDs.
    /// </summary>
    /// <param name="context">Database context to remove the templates from.</param>
    /// <param name="ruleIds">The rule IDs used to determine which templates should be deleted.</param>
    void DeleteSmsTemplatesRuleIds(ApplicationDbContext context, IEnumerable<int> ruleIds);

    /// <summary>
    /// Checks if SMS Config is enabled.
    /// </summary>
    /// <param name="context">Database context to load Sms configuration.</param>
    /// <returns>A task containing a boolean indicating if SMS config is enabled or not.</returns>
    bool IsSMSConfigEnabled(ApplicationDbContext context);
}
