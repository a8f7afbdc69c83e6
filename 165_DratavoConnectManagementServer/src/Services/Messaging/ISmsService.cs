using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Messaging;

/// <summary>
/// Sends SMS messages and manages the stored SMS templates used by rule actions.
/// </summary>
public interface ISmsService : IDisposable
{
	/// <summary>
	/// Sends SMS relates to smsMessageTypes enum items
	/// Common = 0, DevicesRelated = 1
	/// Messages with common info
	/// The messages which related to the following actions : NotifyDeviceLocation, NotifyDeviceStatus, NotifyDeviceProperties, NotifyDeviceBundles
	/// </summary>
	/// <param name="recipientsPhoneNumbers">A list of recipients</param>
	Task<SMSSentStatus> SendSmsSynchronouslyAsync(string[] recipientsPhoneNumbers, string smsText);

	/// <summary>
	/// Unlike the synchronous variant, this returns no delivery status.
	/// </summary>
	Task SendSmsAsync(string[] recipientsPhoneNumbers, string smsText);
	/// <summary>
	/// Fills the stored template with device data and reports the outcome through the callback.
	/// </summary>
	Task SendDevicesRelatedSmsAsync(int smsTemplateId, IList<IDevice> affectedDevices, ActionResultCallback callback);

	/// <summary>
	/// Template methods take the caller's context, so saving is left to the caller.
	/// </summary>
	SMSTemplate CreateSmsTemplate(ApplicationDbContext context, ConditionActionView action);
	SMSTemplate GetSmsTemplate(ApplicationDbContext context, int smsTemplateId);
	/// <summary>
	/// Links templates to a rule once the rule has an id.
	/// </summary>
	void UpdateSmsTemplatesRuleId(ApplicationDbContext context, List<SMSTemplate> templates, int ruleId);
	void DeleteSmsTemplatesRuleIds(ApplicationDbContext context, IEnumerable<int> ruleIds);
	/// <summary>
	/// Check this before sending so an action does not fail for want of configuration.
	/// </summary>
	bool IsSMSConfigEnabled(ApplicationDbContext context);
}
