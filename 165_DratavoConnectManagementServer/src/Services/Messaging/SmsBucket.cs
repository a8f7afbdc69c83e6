using Microsoft.Extensions.DependencyInjection;

using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.Common.RateLimiting;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling.Messaging;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

namespace Dratavo.Connect.ManagementServer.Services.Messaging;

/// <summary> Represents a bucket that handles splitting SMS related messages. </summary>
public class SmsBucket
    : MessagingBucket<string, SmsSendActionRequest>, IRateLimitedContainer<SmsSendActionRequest, SmsSentResult>
{
    /// <summary>
    /// Split children are created with this set so that only the parent bucket reports completion
    /// upstream; without it each slice would finalize the same requests again.
    /// </summary>
    private readonly bool isChild;
    private readonly ReadOnlyMemory<string> recipientsPhoneNumbers;
    /// <summary>
    /// Index of the first recipient not yet handed to a child; it only grows, so each recipient is
    /// split out at most once.
    /// </summary>
    private int position;

    /// <summary> Gets the <see cref="SmsMessageTypes"/> of the first item in the bucket. </summary>
    public SmsMessageTypes MessageType => AnyRequest!.MessageType;
    
    /// <summary> Gets the remaining recipients in the bucket. </summary>
    public ReadOnlyMemory<string> RecipientsPhoneNumbers => recipientsPhoneNumbers.Slice(start: position);

    /// <summary> Gets the SMS text of the first item in the bucket. </summary>
    public string? SmsText => AnyRequest!.SmsText;

    /// <summary> Gets the SMS template id of the first item in the bucket. </summary>
    public int SmsTemplateId => AnyRequest!.SmsTemplateId;

    /// <summary> Gets all affected devices across all items in the bucket. </summary>
    public IEnumerable<IDevice>? AffectedDevices => Items?.SelectMany(selector: x => x.AffectedDevices);

    /// <summary>
    /// Message type, text and template id are all read from this first request, so every request in
    /// a bucket is assumed to share them; the "!" on those properties throws on an empty bucket.
    /// </summary>
    private SmsSendActionRequest? AnyRequest => Items?.FirstOrDefault();

    /// <summary> Initializes an instance of the <see cref="SmsBucket"/> class seeded with the specified request, taking its recipients. </summary>
    /// <param name="item">The initial <see cref="SmsSendActionRequest"/> to seed the bucket.</param>
    public SmsBucket(SmsSendActionRequest item)
        : base(item.AggregationKey, item)
    {
        isChild = false;
        // Only the seeding request's recipients are taken; recipients of requests added later
        // through Put are not part of this bucket's list.
        recipientsPhoneNumbers = Items.FirstOrDefault()?.RecipientsPhoneNumbers ?? [];
    }

    /// <summary> Initializes an instance of the <see cref="SmsBucket"/> class with the specified request, having a set of recipient numbers. </summary>
    /// <param name="item">The initial <see cref="SmsSendActionRequest"/> to seed the bucket.</param>
    /// <param name="recipientsPhoneNumbers">Remaining recipients to process for this bucket.</param>
    /// <param name="isChild">Indicates whether this instance is a split child that should not propagate completion upstream.</param>
    public SmsBucket(SmsSendActionRequest item, ReadOnlyMemory<string> recipientsPhoneNumbers, bool isChild)
        : base(item?.AggregationKey, item)
    {
        this.isChild = isChild;
        this.recipientsPhoneNumbers = recipientsPhoneNumbers;
    }
    /// <inheritdoc />
    /// <remarks> Size is calculated by the number of recipients. </remarks>
    public int Size => recipientsPhoneNumbers.Length - position;

    /// <summary>
    /// Attempts to split up to <paramref name="n"/> recipients into a new bucket.
    /// Reports the number of recipients removed in <paramref name="sliceSize"/>.
    /// </summary>
    /// <param name="n">Maximum number of recipients to extract.</param>
    /// <param name="sliceSize">Actual number of recipients extracted.</param>
    /// <returns>A new <see cref="IRateLimitedContainer{SmsSendActionRequest, SmsSentResult}"/> containing up to <paramref name="n"/> recipients, and any additional items.</returns>
    public IRateLimitedContainer<SmsSendActionRequest, SmsSentResult> Split(int n, out int sliceSize)
    {
        // Example: with 10 recipients and position 4, remaining is 6, so Split(4) yields 4
        // recipients and moves position to 8.
        var remaining = recipientsPhoneNumbers.Length - position;
        if (n <= 0 || remaining <= 0 || !Items.Any())
        {
            sliceSize = 0;
            // The empty child is marked as a child, so reporting it as processed signals nothing
            // upstream; its Size is 0.
            return new SmsBucket(item: null!, recipientsPhoneNumbers: ReadOnlyMemory<string>.Empty, isChild: true);
        }

        sliceSize = Math.Min(n, remaining);
        var slice = recipientsPhoneNumbers.Slice(start: position, length: sliceSize);
        // The parent keeps its full array and only moves the cursor, so the slices handed out
        // never overlap.
        position += sliceSize;

        // The child receives the first request and every other request, so the whole recipient
        // slice is sent with the same message content.
        var child = new SmsBucket(Items.First(), recipientsPhoneNumbers: slice, isChild: true);
        foreach (var req in Items.Skip(1))
            child.Put(req);
        return child;
    }

    /// <summary> Reports that this bucket has been processed, signalling completion to the upstream rate limiter. </summary>
    /// <param name="result">The processing result. Its action result is only added to the bag when present.</param>
    public async Task ReportProcessedAsync(MessageServiceProcessingResult<SmsSentResult> result)
    {
        // Children return here, so the upstream handler is invoked once per seeded bucket, not
        // once per slice.
        if (isChild)
            return;

        await bucketProcessHandler(this, id =>
        {
            var bag = new ActionContextBag();
            // A failed send may have no result; in that case the bag stays empty, but success and
            // the error message are still reported.
            if (result.ActionResult != null)
                bag.Add<SmsSentResult>(result.ActionResult);

            return new ActionResultContext(
                result.Success,
                true, // always finalize (the bucket is complete no matter the outcome)
                id,
                result.ErrorMessage,
                bag
            );
        });
    }
}
