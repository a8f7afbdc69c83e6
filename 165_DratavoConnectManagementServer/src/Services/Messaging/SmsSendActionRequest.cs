using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Dratavo.Connect.ManagementServer.Services.Actions;

namespace Dratavo.Connect.ManagementServer.Services.Messaging;

/// <summary> Represents an action request for SMS messages. </summary>
public class SmsSendActionRequest : MessagingActionRequest<string>
{
    /// <summary>
    /// Title is returned with "!", so a common request built with a null title returns null despite
    /// the non-nullable type.
    /// </summary>
    private string? title;
    private Priorities? priority;
    private IEnumerable<int>? associatedIds;

    /// <inheritdoc cref="MessagingActionRequest{String}.Title" />
    public override string Title => title!;
    /// <inheritdoc cref="ActionRequestBase.RequestTypeId" />
    public override RequestTypeIds RequestTypeId => RequestTypeIds.SentSmsMessage;
    /// <inheritdoc cref="ActionRequestBase.Priority" />
    public override Priorities? Priority => priority;
    /// <inheritdoc cref="ActionRequestBase.FireAndForget" />
    public override bool FireAndForget => Callback == null;

    /// <summary> Gets the <see cref="SmsMessageTypes"/> </summary>
    public SmsMessageTypes MessageType { get; private set; }

    /// <summary> Gets the array of recipients for this SMS. </summary>
    public string[]? RecipientsPhoneNumbers { get; private set; }

    /// <summary> Gets the SMS text. </summary>
    public string? SmsText { get; private set; }

    /// <summary> Gets the SMS template id. </summary>
    public int SmsTemplateId { get; private set; }

    /// <summary> Gets the list of affected devices. </summary>
    public IList<IDevice>? AffectedDevices { get; private set; }

    /// <inheritdoc />
    protected override IEnumerable<int>? AssociatedIds => associatedIds;

    /// <summary> Creates a common action request for sending a message to a set of recipientsPhoneNumbers. </summary>
    /// <returns>A configured <see cref="SmsSendActionRequest"/> for the common case.</returns>
    public static SmsSendActionRequest BuildCommonActionRequest(
        IEnumerable<int>? associatedIds,
        string[] recipientsPhoneNumbers,
        string smsText,
        string? title,
        ActionResultCallback callback)
        => new(
            associatedIds: associatedIds,
            recipientsPhoneNumbers: recipientsPhoneNumbers,
            smsText: smsText,
            title: title,
            priority: Priorities.Service,
            callback: callback
        );

    /// <summary> Initializes a new instance of the <see cref="SmsSendActionRequest"/> class. </summary>
    /// <remarks>
    /// Initializes a new instance of the <see cref="SmsSendActionRequest"/> class.
    /// </remarks>
    /// <param name="associatedIds">The ids associated with this action request.</param>
    /// <param name="recipientsPhoneNumbers">The phone numbers of the message's recipientsPhoneNumbers.</param>
    /// <param name="smsText">The text of the SMS.</param>
    /// <param name="title">The title for the action request.</param>
    /// <param name="priority">The <see cref="Priorities"/> of the action request.</param>
    /// <param name="callback">The callback to invoke upon at the completion of a messages occurring.</param>
    protected SmsSendActionRequest(
        IEnumerable<int>? associatedIds,
        string[] recipientsPhoneNumbers,
        string smsText,
        string? title,
        Priorities priority,
        ActionResultCallback callback) : base(null, callback)
    {
        MessageType = SmsMessageTypes.Common;
        // The array is kept as given, not copied; a bucket seeded with this request slices this
        // same array.
        RecipientsPhoneNumbers = recipientsPhoneNumbers;
        SmsText = smsText;
        this.title = title;
        this.priority = priority;
        this.associatedIds = associatedIds;
    }

    /// <summary> Creates a devices related action request for sending a templated message about a set of devices. </summary>
    /// <returns>A configured <see cref="SmsSendActionRequest"/> for the devices related case.</returns>
    public static SmsSendActionRequest BuildDevicesRelatedActionRequest(
        int smsTemplateId,
        IList<IDevice>? affectedDevices,
        string title,
        ActionResultCallback callback)
        => new(
            smsTemplateId: smsTemplateId,
            affectedDevices: affectedDevices,
            title: title,
            priority: Priorities.Initialization,
            callback: callback
        );

    /// <summary> Initializes a new instance of the <see cref="SmsSendActionRequest"/> class. </summary>
    /// <remarks>
    /// Initializes a new instance of the <see cref="SmsSendActionRequest"/> class.
    /// </remarks>
    /// <param name="smsTemplateId">The id of the SMS template being sent.</param>
    /// <param name="affectedDevices">The devices affected by this SMS; used to determine associated ids.</param>
    /// <param name="title">The title for the action request.</param>
    /// <param name="priority">The <see cref="Priorities"/> of the action request.</param>
    /// <param name="callback">The callback to invoke upon at the completion of a messages occurring.</param>
    protected SmsSendActionRequest(
        int smsTemplateId,
        IList<IDevice>? affectedDevices,
        string title,
        Priorities priority,
        ActionResultCallback callback) : base(smsTemplateId.ToString(), callback)
    {
        MessageType = SmsMessageTypes.DevicesRelated;
        SmsTemplateId = smsTemplateId;
        AffectedDevices = affectedDevices;
        this.title = title;
        this.priority = priority;
        // With null devices the associated ids become empty rather than null. The Select is lazy,
        // so the ids follow any later change to the list.
        associatedIds = affectedDevices?.Select(selector: x => x.Id) ?? [];
    }

    /// <inheritdoc cref="ActionRequestBase.Detach" />
    public override ActionRequestBase Detach(int idsNumberToDetach)
        => throw new NotSupportedException("Detaching is not supported for SMS requests.");

    /// <inheritdoc cref="ActionRequestBase.OverridePriority" />
    public override void OverridePriority(Priorities Priorities)
    {
        // no-op (uses its own)
    }
}
