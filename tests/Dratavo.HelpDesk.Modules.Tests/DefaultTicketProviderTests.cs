/*
 * Runs DefaultTicketProvider.UpdateTicketAssociation inside a compiled program and checks its
 * printed lines. The lines show what the update returns, what it stores and which old values it
 * publishes. The program reads its arguments three at a time: stored type, ticket to update from,
 * new type. Each triple starts from a fresh link, id 5, from HD-1 to HD-2, so one run can update
 * the same link from both ends. The checks use Contains, so the order of lines is not tested.
 */
using System;
using System.Linq;
using Xunit;

namespace Dratavo.HelpDesk.Modules.Tests
{
    /// <summary>
    /// The ticket module's DefaultTicketProvider over in-memory tickets and a TicketAssociation table that writes a column
    /// unless the update names it among the ignored ones, as the table's update procedure does.
    /// </summary>
    public class DefaultTicketProviderTests
    {
        /// <summary>
        /// Tickets drops the first three characters of a prefixed id to get the ticket id, so HD-2
        /// gives ticket 2. Links.Update rebuilds a prefixed id as HD- plus the ticket id whenever
        /// it writes a ticket id column, so a swapped row prints its new ends. Allow grants every
        /// check. Messenger's direct Publish throws, so only messages published through a queue
        /// reach the Published list. CreateQueue returns the messenger itself, so nested queues
        /// feed the same list.
        /// </summary>
        private const string UpdateProgram = @"
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.AccessControl.Providers;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.RestApi.Models;
using Dratavo.HelpDesk.Service.Contracts.Ticket;
using Dratavo.HelpDesk.Service.Ticket.Database.Interface;
using Dratavo.HelpDesk.Service.Ticket.RestApi.Providers;

public static class Program
{
    public static void Main(string[] args)
    {
        for (int i = 0; i < args.Length; i += 3)
        {
            Update(args[i], args[i + 1], args[i + 2]);
        }
    }

    // Updates the link HD-1 -> HD-2 stored with the first type from the ticket given, to the new type; prints what the
    // update returns, stores and publishes as old values.
    private static void Update(string storedType, string ticket, string newType)
    {
        var links = new Links();
        links.Row = new TicketAssociationData { TicketAssociationId = 5, SourceIncidentTicketId = 1, SourceIncidentPrefixedId = ""HD-1"", DestinationIncidentTicketId = 2, DestinationIncidentPrefixedId = ""HD-2"", AssociationType = storedType };
        var messenger = new Messenger();
        var user = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(""UserId"", ""3"") }, ""test""));
        var provider = new DefaultTicketProvider(new Tickets(), null, null, links, null, null, null, null, user, messenger, null, null, new Allow(), null, 1, 0);
        var returned = provider.UpdateTicketAssociation(ticket, 5, newType);
        Console.WriteLine(""returned on "" + ticket + "" "" + returned.AssociatedTicketId + "" "" + returned.AssociationType);
        Console.WriteLine(""stored "" + links.Row.SourceIncidentPrefixedId + "" "" + links.Row.AssociationType + "" "" + links.Row.DestinationIncidentPrefixedId);
        foreach (var message in messenger.Published)
        {
            var oldValue = (TicketAssociationModel)message.OldValue;
            Console.WriteLine(""old on "" + message.ParentId + "" "" + oldValue.AssociationType + "" "" + oldValue.AssociatedTicketId);
        }
    }

    private class Tickets : IIncidentTicketDataWrapper
    {
        public IncidentTicketData GetByPrefixedId(string id, bool forUpdate) { return new IncidentTicketData { IncidentTicketId = int.Parse(id.Substring(3)), PrefixedId = id, IsDeleted = false }; }
        public void Update(IncidentTicketData value, IncidentTicketDataColumns ignoreColumns) { }
        public void Insert(IncidentTicketData value) { throw new NotSupportedException(); }
        public ICollection<IncidentTicketData> GetAll() { throw new NotSupportedException(); }
        public ICollection<IncidentTicketData> GetSpecific(params int[] filter) { throw new NotSupportedException(); }
        public ICollection<IncidentTicketData> GetSpecificPrefixedIds(params string[] filter) { throw new NotSupportedException(); }
        public ICollection<IncidentTicketData> GetByAssigneeId(int assigneeId) { throw new NotSupportedException(); }
        public ICollection<IncidentTicketData> GetByCreationUserId(int creationUserId) { throw new NotSupportedException(); }
        public ICollection<IncidentTicketData> GetByReporterId(int reporterId) { throw new NotSupportedException(); }
        public ICollection<IncidentTicketData> GetByResolutionUserId(int resolutionUserId) { throw new NotSupportedException(); }
        public void Update(IEnumerable<IncidentTicketData> entities) { throw new NotSupportedException(); }
        public void Delete(int incidentTicketId) { throw new NotSupportedException(); }
    }

    // The TicketAssociation table as its update procedure treats it: a column is written unless it is ignored.
    private class Links : ITicketAssociationDataProvider
    {
        public TicketAssociationData Row;
        public ICollection<TicketAssociationData> GetByTicketId(int incidentTicketId) { return new List<TicketAssociationData> { Copy(Row) }; }
        public void Update(TicketAssociationData value, TicketAssociationDataColumns ignoreColumns)
        {
            Func<TicketAssociationDataColumns, bool> written = column => (ignoreColumns & column) != column;
            if (written(TicketAssociationDataColumns.SourceIncidentTicketId)) { Row.SourceIncidentTicketId = value.SourceIncidentTicketId; Row.SourceIncidentPrefixedId = ""HD-"" + value.SourceIncidentTicketId; }
            if (written(TicketAssociationDataColumns.DestinationIncidentTicketId)) { Row.DestinationIncidentTicketId = value.DestinationIncidentTicketId; Row.DestinationIncidentPrefixedId = ""HD-"" + value.DestinationIncidentTicketId; }
            if (written(TicketAssociationDataColumns.AssociationType)) Row.AssociationType = value.AssociationType;
        }
        public void Insert(TicketAssociationData value) { throw new NotSupportedException(); }
        public void Update(IEnumerable<TicketAssociationData> entities) { throw new NotSupportedException(); }
        public void Delete(int? ticketAssociationId) { throw new NotSupportedException(); }
        public void Delete(IEnumerable<int> entities) { throw new NotSupportedException(); }
        public void DeleteByTicketId(int incidentTicketId) { throw new NotSupportedException(); }
        private static TicketAssociationData Copy(TicketAssociationData r) { return new TicketAssociationData { TicketAssociationId = r.TicketAssociationId, SourceIncidentTicketId = r.SourceIncidentTicketId, SourceIncidentPrefixedId = r.SourceIncidentPrefixedId, DestinationIncidentTicketId = r.DestinationIncidentTicketId, DestinationIncidentPrefixedId = r.DestinationIncidentPrefixedId, AssociationType = r.AssociationType }; }
    }

    private class Allow : ISecurityProvider<TicketModel>
    {
        public bool Can(string userAction, ClaimsIdentity identity, string resourceName, TicketModel resource) { return true; }
        public void EnsureCan(string userAction, ClaimsIdentity identity, string resourceName, TicketModel resource) { }
        public void EnsureCan(string userAction, ClaimsIdentity identity, string resourceName, string resourceId) { }
    }

    private class Messenger : IMessenger, IMessengerQueue
    {
        public readonly List<OperationMessageContent<object>> Published = new List<OperationMessageContent<object>>();
        public Task<ResponseStatus> Publish<T>(string name, T content) where T : new() { throw new NotSupportedException(); }
        public void Subscribe<T>(string messageName, Func<IMessage<T>, ResponseStatus> messageHandler) where T : new() { throw new NotSupportedException(); }
        public IMessengerQueue CreateQueue(IMessengerQueue parentQueue) { return this; }
        void IMessengerQueue.Publish<T>(string name, T content) { Published.Add(content as OperationMessageContent<object>); }
        public Task<ResponseStatus> Flush() { return Task.FromResult(default(ResponseStatus)); }
    }
}
";

        /// <summary>
        /// Whichever ticket the update comes from, the returned model names the ticket at the other
        /// end of the link.
        /// </summary>
        [Fact]
        public void UpdatedLinkNamesTheOtherTicket()
        {
            // Two triples in one run update the same stored related link: once from HD-1 to
            // resolves, and once from HD-2 to resolvedby, each from its own fresh row.
            string[] output = MonoProgram.Run(UpdateProgram, null, "related", "HD-1", "resolves", "related", "HD-2", "resolvedby");

            // Seen from HD-1, the returned link names HD-2 with the new type.
            Assert.Contains("returned on HD-1 HD-2 resolves", output);
            // Seen from HD-2, the link names HD-1, with the type given from that side.
            Assert.Contains("returned on HD-2 HD-1 resolvedby", output);
        }

        [Fact]
        public void UpdatedLinkTypeIsStored()
        {
            // A related link is updated from its source ticket to resolves.
            string[] output = MonoProgram.Run(UpdateProgram, null, "related", "HD-1", "resolves");

            // The row keeps HD-1 as source and HD-2 as destination, and only the type column
            // changes.
            Assert.Contains("stored HD-1 resolves HD-2", output);
        }

        [Fact]
        public void TurnedLinkPublishesEachTicketsOldView()
        {
            // HD-1 blockedby HD-2 becomes HD-1 blocking HD-2, stored as HD-2 blockedby HD-1.
            string[] output = MonoProgram.Run(UpdateProgram, null, "blockedby", "HD-1", "blocking");

            // The row is turned: HD-2 becomes the source and the type is stored as seen from it.
            Assert.Contains("stored HD-2 blockedby HD-1", output);
            // HD-2's old view reads the old link from its own end: it was blocking HD-1.
            Assert.Contains("old on HD-2 blocking HD-1", output);
            // HD-1's old view is the old stored link unchanged: blockedby HD-2.
            Assert.Contains("old on HD-1 blockedby HD-2", output);
        }
    }
}
