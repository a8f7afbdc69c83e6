/*
 * Records change messages as history rows and serves those rows back through an HTTP GET.
 * HandleMessage uses SetUpdateTokenValues to trim unchanged fields from update payloads. It then
 * serializes the old and new JSON values to strings and inserts a HistoryData row through the
 * injected IHistoryDataProvider. GetHistory reads every row from the same provider, converts each
 * row with ToModel and applies an optional filter. Both paths depend on the TicketHistoryDatabase
 * feature toggle.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.RestApi.Controllers;
using Dratavo.HelpDesk.Framework.RestApi.ModelBinders;
using Dratavo.HelpDesk.Framework.RestApi.Models;
using Dratavo.HelpDesk.Framework.RestApi.Security;
using Dratavo.HelpDesk.Service.Contracts.History;
using Dratavo.HelpDesk.Service.History.Database.Interface;
using Dratavo.HelpDesk.Service.History.RestApi.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.ModelBinding;

namespace Dratavo.HelpDesk.Service.History.RestApi.Controllers
{
    /// <summary>
    /// The class answers REST requests and also handles messages. Startup resolves a fresh instance
    /// for each incoming message and disposes it once HandleMessage returns.
    /// </summary>
    [RoutePrefix("")]
    [LicenseAuthorize(Framework.Security.LicenseStatus.Default)]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "IDisposable is implemented correctly, this error is (incorrectly) triggered by inheritence")]
    [ClaimAuthorize("Service", new[] { "Account" })]
    public class HistoryController : BasicController, IHistoryService, IBasicConnection, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(HistoryController));

        // Unity supplies the provider, which Startup registers as HistoryDataProvider built with
        // the HistoryDatabaseConnection string.
        public HistoryController(IHistoryDataProvider historyDataProvider)
        {
            HistoryDataProvider = historyDataProvider;
        }

        public IHistoryDataProvider HistoryDataProvider { get; set; }

        // Shrinks an Update payload to the fields that changed, and passes any other operation
        // through untouched. For updates, OldValue and NewValue must both be JObjects, or the
        // casts throw. For example, old {Status:Open, Title:A} and new {Status:Closed, Title:A}
        // become old {Status:Open} and new {Status:Closed}. Keys present only in NewValue stay,
        // and keys missing from NewValue stay in OldValue.
        public static OperationMessageContent<object> SetUpdateTokenValues(OperationMessageContent<object> messageContent)
        {
            if (messageContent == null)
            {
                throw new ArgumentNullException(nameof(messageContent));
            }
            if (messageContent.Operation.Equals(ResourceOperation.Update))
            {
                var originalNewValues = (JObject)messageContent.NewValue;
                // Removals go to copies, so the object the loop enumerates is never modified
                // during the loop.
                var newValue = new JObject((JObject)messageContent.NewValue);
                var oldValue = new JObject((JObject)messageContent.OldValue);

                foreach (var kvp in (JObject)messageContent.OldValue)
                {
                    // The lookup runs against NewValue; the match
                    // ignores key case.
                    var newToken = originalNewValues.GetValue(kvp.Key, StringComparison.OrdinalIgnoreCase);
                    // The comparison is deep, so nested objects and arrays count as equal only
                    // when their whole content matches.
                    var tokenEqComparer = new JTokenEqualityComparer();
                    if (tokenEqComparer.Equals(kvp.Value, newToken))
                    {
                        newValue.Remove(kvp.Key);
                        oldValue.Remove(kvp.Key);
                    }
                }
                // The trimmed copies replace the payload on the same instance, which is also
                // returned.
                messageContent.OldValue = oldValue;
                messageContent.NewValue = newValue;
            }
            return messageContent;
        }

        /// <summary>
        /// Gets the list of all history data
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Required for routing")]
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Syntax is required to support asynchronous behaviour in the code")]
        [Route]
        [HttpGet]
        public Task<IEnumerable<HistoricEventModel>> GetHistory([ModelBinder(typeof(FilterModelBinder<HistoricEventModel>))] FilterCollection<HistoricEventModel> filter = null)
        {
            // With the toggle off, the endpoint acts as absent and raises NotFoundException
            // instead of returning an empty list.
            if (!FeatureToggles.IsEnabled("TicketHistoryDatabase"))
            {
                throw new NotFoundException();
            }
            Log.TraceBegin();

            // Every stored row is loaded and converted before filtering. Select and Where are
            // deferred, so this work runs when the caller enumerates the result, after TraceEnd.
            var collection = HistoryDataProvider.GetAll().Select(history => history.ToModel());

            // A null or empty filter returns all rows.
            if (filter != null && filter.Count > 0)
            {
                collection = collection.Where(filter.GetLambdaFunction());
            }

            Log.TraceEnd();

            return Task.FromResult(collection);
        }

        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Necessary to work with messaging")]
        public ResponseStatus HandleMessage(IMessage<OperationMessageContent<object>> message)
        {
            // With the toggle off, messages are acknowledged as OK but nothing is stored.
            if (!FeatureToggles.IsEnabled("TicketHistoryDatabase"))
            {
                return ResponseStatus.OK;
            }

            Log.TraceBegin();

            // This check comes after the toggle check, so a null message is accepted silently
            // while the toggle is off.
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            var messageContent = message.TypedContent;

            messageContent = SetUpdateTokenValues(messageContent);

            // CreationDate comes from the message envelope, not the payload. Operation is stored
            // as the enum name, and the old and new values become JSON strings, staying null when
            // absent.
            var historyData = new HistoryData
            {
                ElementId = messageContent.ElementId,
                ParentId = messageContent.ParentId,
                Operation = messageContent.Operation.ToString(),
                ElementAttribute = messageContent.ElementAttribute,
                ElementSource = messageContent.ElementSource,
                ElementType = messageContent.ElementType,
                CreationDate = message.TimeStamp,
                CreationUserId = messageContent.UserId,
                NewValue = messageContent.NewValue == null ? null : JsonConvert.SerializeObject(messageContent.NewValue),
                OldValue = messageContent.OldValue == null ? null : JsonConvert.SerializeObject(messageContent.OldValue)
            };
            HistoryDataProvider.Insert(historyData);

            Log.TraceEnd();

            return ResponseStatus.OK;
        }
    }
}
