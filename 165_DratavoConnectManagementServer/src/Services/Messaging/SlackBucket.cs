/*
 * Groups Slack send requests that share an aggregation key into one bucket, which the rate-limited
 * messaging pipeline handles as a single unit. Every message property is read from the first
 * request's template, so later requests in the bucket add only their affected devices. After a
 * send, ReportProcessedAsync passes a factory to the inherited bucketProcessHandler. That factory
 * turns the shared send outcome into an ActionResultContext for each id it is called with.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Connect.Common.RateLimiting;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling.Messaging;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Slack.Message;

namespace Dratavo.Connect.ManagementServer.Services.Messaging
{
    public class SlackBucket : MessagingBucket<string, SlackSendActionRequest>, IRateLimitedContainer<SlackSendActionRequest, SlackSentResult>
    {
        public SlackMessageTypes MessageType => AnyTemplate.MessageType;

        public string Channel => AnyTemplate.Channel;

        public string Text => AnyTemplate.Text;

        public Dictionary<string, Stream> AttachmentStreams => AnyTemplate.AttachmentStreams;

        public SlackMessage RawMessage => AnyTemplate.RawMessage;

        public string ActionName => AnyTemplate.ActionName;

        public int TemplateId => AnyTemplate.TemplateId;

        public SlackConfig Config => AnyTemplate.Config;

        /// <summary>
        /// Concatenates the affected devices of every queued request. For example, requests with
        /// devices {A} and {B, C} give A, B, C.
        /// </summary>
        public IEnumerable<IDevice> AffectedDevices => Items?.SelectMany(x => x.SlackActionTemplate.AffectedDevices);

        /// <summary>
        /// This is null when Items is null or empty, so the properties above need at least one item
        /// in the bucket.
        /// </summary>
        private SlackActionTemplate AnyTemplate => Items?.FirstOrDefault()?.SlackActionTemplate;

        /// <summary>
        /// The request's aggregation key becomes the bucket key, and the request itself becomes the
        /// first item.
        /// </summary>
        public SlackBucket(SlackSendActionRequest item) : base(item.AggregationKey, item)
        {
        }

        public int Size => 1;

        public IRateLimitedContainer<SlackSendActionRequest, SlackSentResult> Split(int n, out int sliceSize)
        {
            sliceSize = 0;
            return null;
        }

        public async Task ReportProcessedAsync(MessageServiceProcessingResult<SlackSentResult> result)
        {
            await bucketProcessHandler(this, (id) =>
            {
                // A fresh bag is built on each call, and it carries the SlackSentResult only when
                // the service returned one.
                var bag = new ActionContextBag();
                if (result.ActionResult != null)
                    bag.Add(result.ActionResult);
                return new ActionResultContext(result.Success, true, id, result.ErrorMessage, bag);
            });
        }
    }
}
