/*
 * Groups email send requests that share an aggregation key. It exposes the email content from the
 * first request's template, while affected devices are gathered from every request. It counts as
 * one unit for the rate limiter. When processing ends, it hands the base class's bucket handler a
 * function that builds one result context per id.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Dratavo.Connect.Common.RateLimiting;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling.Messaging;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Messaging
{
    public class EmailsBucket : MessagingBucket<string, EmailSendActionRequest>, IRateLimitedContainer<EmailSendActionRequest, EmailSentResult>
    {
        /// <summary>
        /// Only the first item's template is read, so content in later items of the same bucket is
        /// not used. With no items this is null, and the ! accessors below then throw
        /// NullReferenceException.
        /// </summary>
        private EmailActionTemplate? AnyTemplate => Items?.FirstOrDefault()?.EmailActionTemplate;
        public EmailMessageTypes MessageType => AnyTemplate!.MessageType;
        public string[] Recipients => AnyTemplate!.Recipients;
        public string Subject => AnyTemplate!.Subject;
        public string PlainBody => AnyTemplate!.PlainBody;
        public string? HtmlBody => AnyTemplate!.HtmlBody;
        public Dictionary<string, Stream> AttachmentStreams => AnyTemplate!.AttachmentStreams;
        public EmailFeedbackView? EmailFeedback => AnyTemplate!.EmailFeedback;
        public int EmailTemplateId => AnyTemplate!.EmailTemplateId;
        public string ActionName => AnyTemplate!.ActionName;
        /// <summary>
        /// Flattens the devices of all items, e.g. requests with devices {1, 2} and {3} give 1, 2,
        /// 3. An item whose template has null AffectedDevices makes enumeration throw.
        /// </summary>
        public IEnumerable<IDevice>? AffectedDevices => Items?.SelectMany(x => x.EmailActionTemplate.AffectedDevices);

        public EmailsBucket(EmailSendActionRequest item)
          : base(item.AggregationKey, item)
        {
        }

        /// <summary>
        /// The whole bucket counts as one unit, whatever the number of requests it holds.
        /// </summary>
        public int Size => 1;

        public IRateLimitedContainer<EmailSendActionRequest, EmailSentResult> Split(int n, out int sliceSize)
        {
            sliceSize = 0;
            return null;
        }

        public async Task ReportProcessedAsync(MessageServiceProcessingResult<EmailSentResult> result)
        {
            // The handler calls the lambda with an id. Each call builds a fresh context bag
            // holding the EmailSentResult when there is one. Every id gets the same success flag
            // and error message.
            await bucketProcessHandler(this,
              id =>
              {
                  var contextBag = new ActionContextBag();

                  if (result.ActionResult != null)
                  {
                      contextBag.Add(result.ActionResult);
                  }

                  return new ActionResultContext(result.Success, true, id, result.ErrorMessage, contextBag);
              });
        }
    }
}
