/*
 * Writes ticket search results as CSV by unwrapping a search result into its ticket list before
 * handing it to the shared CSV writer. That writer takes its column captions from GetHeaders and
 * each row from GetValues, so the two lists must stay the same length and in the same order. Dates
 * and tags are turned into text here, and a missing resolution date becomes a null cell.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.SelfHost.Formatters;
using Dratavo.HelpDesk.Service.Contracts.Search;
using Dratavo.HelpDesk.Service.Contracts.Ticket;
using Dratavo.HelpDesk.Service.Search.RestApi.Properties;

namespace Dratavo.HelpDesk.Service.Search.RestApi.Formatters
{
    public class TicketCsvFormatter
        : CsvFormatter<ExtendedTicketModel>
    {
        public const string CsvFormatterFieldDelimiter = " ";

        /// <summary>
        /// A bare search result wrapper is accepted as well, so a search endpoint can return the
        /// wrapper directly and still be served as CSV.
        /// </summary>
        public override bool CanWriteType(Type type)
        {
            return base.CanWriteType(type) ||
                type == typeof(SearchResult<ExtendedTicketModel>);
        }

        public override async Task WriteToStreamAsync(Type type, object value, Stream writeStream, HttpContent content, TransportContext transportContext)
        {
            var searchResult = value as SearchResult<ExtendedTicketModel>;
            if (searchResult != null)
            {
                // Only the Results collection is written, so paging or count data on the wrapper
                // never reaches the CSV output; the original type argument is passed through
                // unchanged.
                await base.WriteToStreamAsync(type, searchResult.Results, writeStream, content, transportContext);
            }
            else
            {
                await base.WriteToStreamAsync(type, value, writeStream, content, transportContext);
            }
        }

        protected override IEnumerable<string> GetHeaders()
        {
            // Thirteen captions; GetValues yields exactly thirteen values in the same order, so
            // adding a column means adding it in both places.
            return new List<string>
            {
                Resources.Caption_TicketId,
                Resources.Caption_Title,
                Resources.Caption_Status,
                Resources.Caption_Priority,
                Resources.Caption_ReporterName,
                Resources.Caption_Assignee,
                Resources.Caption_CreationDate,
                Resources.Caption_UpdateDate,
                Resources.Caption_ResolutionTargetDate,
                Resources.Caption_ResolutionDate,
                Resources.Caption_ResolutionUser,
                Resources.Caption_SystemTags,
                Resources.Caption_UserTags
            };
        }

        protected override IEnumerable<string> GetValues(ExtendedTicketModel item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            var stringValues = new List<string>();
            stringValues.Add(item.TicketId);
            stringValues.Add(item.Title);
            stringValues.Add(item.Status);
            stringValues.Add(item.Priority);
            stringValues.Add(item.ReporterName);
            stringValues.Add(item.Assignee);
            stringValues.Add(FormatDate(item.CreationDate));
            stringValues.Add(FormatDate(item.UpdateDate));
            stringValues.Add(item.ResolutionTargetDate.HasValue ? FormatDate(item.ResolutionTargetDate.Value) : null);
            stringValues.Add(item.ResolutionDate.HasValue ? FormatDate(item.ResolutionDate.Value) : null);
            stringValues.Add(item.ResolutionUser);

            // With no tags, two empty cells are still added so every row keeps thirteen columns.
            if (!item.Tags.IsNullOrEmpty())
            {
                // System tags and user tags each become one cell, each tag prefixed with "#" and
                // joined by a space: system "vip" and user "printer", "urgent" give "#vip" and
                // "#printer #urgent".
                stringValues.Add(string.Join(CsvFormatterFieldDelimiter,
                    item.Tags.Where(tag => tag.GetTagType == TagType.system).Select(t => "#" + t.Title).ToArray()));
                stringValues.Add(string.Join(CsvFormatterFieldDelimiter,
                    item.Tags.Where(tag => tag.GetTagType == TagType.user).Select(t => "#" + t.Title).ToArray()));
            }
            else
            {
                stringValues.Add(string.Empty);
                stringValues.Add(string.Empty);
            }

            return stringValues;
        }

        private static string FormatDate(DateTime dateTime)
        {
            // UTC values use the round-trip form with a trailing "Z"
            // (2013-05-01T08:30:00.0000000Z); any other kind prints as "2013-05-01 08:30:00", with
            // no offset and no fractional seconds.
            return dateTime.Kind == DateTimeKind.Utc ?
                dateTime.ToString("o", CultureInfo.InvariantCulture) :
                dateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
