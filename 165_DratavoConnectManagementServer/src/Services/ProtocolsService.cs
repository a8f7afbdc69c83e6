/*
 * Builds view models of protocol definitions, their actions, adapters, adapter statuses and
 * instances, reading nearly everything through the protocol adapters service. Forwards action
 * execution to that same service. Action lists come from parsing each definition's profile with
 * the message parser and then converting the parsed actions into forms. Adapter statuses and
 * instance lists are fetched per adapter with separate calls, so the work grows with the number of
 * protocols and adapters. Only GetProtocolsByDeviceType reads through the protocols database
 * service.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews.Forms;
using Dratavo.Connect.ManagementServer.WebEntities.ProtocolEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services
{
    public class ProtocolsService : IProtocolsService
    {
        #region Constructors

        public ProtocolsService
        (
            IMessageParser messageParser,
            IProtocolsDatabaseService protocolsDatabaseService,
            IProtocolAdaptersService protocolAdaptersService,
            IProtocolAdapterStateProcessorService protocolAdapterStateProcessorService
        )
        {
            MessageParser = messageParser;
            ProtocolsDatabaseService = protocolsDatabaseService;
            ProtocolAdaptersService = protocolAdaptersService;
            ProtocolAdapterStateProcessorService = protocolAdapterStateProcessorService;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Gets names and supported protocol actions.
        /// This method returns all protocols regardless if they have adapters and instances <br />
        /// Exceptions:
        /// <br /><see cref="EntityNotFoundException"/>
        /// </summary>
        /// <param name="dbContext"></param>
        public IEnumerable<ProtocolActionsView> GetAllProtocolActions(ApplicationDbContext dbContext)
        {
            // The definitions are materialized so they can be checked for emptiness; an empty list
            // throws EntityNotFoundException with NotFoundProtocol instead of returning an empty
            // result.
            var protocolDefinitions = ProtocolAdaptersService.GetProtocols().ToList();
            if (protocolDefinitions == null || protocolDefinitions.Count == 0)
            {
                throw new EntityNotFoundException(ErrorCode.NotFoundProtocol, "protocols", $"No protocols found");
            }

            var protocolsActionViewCollection = new List<ProtocolActionsView>();
            foreach (var protocolDefinition in protocolDefinitions)
            {
                // Each definition's profile is parsed on every call; nothing is cached here.
                var actions = MessageParser.GetProfileActions(protocolDefinition.ProtocolProfile);
                // The forms are materialized so each view carries a finished list.
                var actionsForms = ProtocolAdaptersService.GetProtocolActionForms(actions).ToList();

                protocolsActionViewCollection.Add(new ProtocolActionsView
                {
                    Id = protocolDefinition.Id,
                    Name = protocolDefinition.Name,
                    Actions = actionsForms
                });
            }
            return protocolsActionViewCollection;
        }

        /// <summary>
        /// Gets supported protocol actions for the specified protocol definition id.
        /// Protocol actions can be __action, BAU, and refresh__.
        /// This method returns actions regardless if they are supported or the protocol has adapters and instances. <br />
        /// Exceptions:
        /// <br /><see cref="EntityNotFoundException"/>
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="id">Protocol definition id</param>
        public IEnumerable<ActionFormView> GetProtocolActions(ApplicationDbContext dbContext, int id)
        {
            // Looks up by numeric definition id and throws for an unknown id instead of returning
            // an empty list.
            var protocolDefinition = ProtocolAdaptersService.GetProtocolById(id);
            if (protocolDefinition == null)
            {
                throw new EntityNotFoundException(ErrorCode.NotFoundProtocol, id, $"Invalid protocol id '{id}'");
            }

            var actions = MessageParser.GetProfileActions(protocolDefinition.ProtocolProfile);
            return ProtocolAdaptersService.GetProtocolActionForms(actions);
        }

        /// <summary>
        /// Get the definitions for all protocols links with specific device type
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="deviceTypeId"></param>
        /// <returns></returns>
        public IEnumerable<ProtocolView> GetProtocolsByDeviceType(ApplicationDbContext dbContext, int deviceTypeId)
        {
            // Select is deferred, so each ProtocolView is built only when the caller enumerates
            // the result, which may be after this method has returned.
            return ProtocolsDatabaseService.FindByDeviceTypeId(dbContext, deviceTypeId).Select(x => new ProtocolView(x));
        }

        /// <summary>
        /// Gets protocol, adapters and instances. This method will ALWAYS return protocol definitions where null adapters or instances will return as 0s
        /// </summary>
        public IEnumerable<ProtocolInfoView> GetAllProtocolInfos(ApplicationDbContext dbContext)
        {
            var protocolInfoViews = new List<ProtocolInfoView>();

            // Walks protocols, then their adapters, then each adapter's instances; a protocol
            // without adapters still gets a view, with an empty adapter list.
            var protocols = ProtocolAdaptersService.GetProtocols();
            foreach (var protocol in protocols)
            {
                var protocolAdaptersViews = new List<ProtocolAdapterInfoView>();
                var protocolAdapters = ProtocolAdaptersService.GetProtocolAdaptersByProtocolId(protocol.Id);
                foreach (var protocolAdapter in protocolAdapters)
                {
                    // Instances are fetched by both protocol id and adapter id, so an adapter
                    // shared by several protocols lists only this protocol's instances here.
                    var protocolInstances = ProtocolAdaptersService.GetProtocolInstancesByProtocolIdAndProtocolAdapterId(protocol.Id, protocolAdapter.Id).ToList();
                    var protocolInstanceViews = new List<ProtocolInstanceView>();
                    protocolInstances.ForEach(x =>
                    {
                        protocolInstanceViews.Add(new ProtocolInstanceView(x));
                    });

                    // Status is determined per protocol and adapter pair, since the protocol id is
                    // passed along with the adapter.
                    var status = ProtocolAdaptersService.DetermineProtocolAdapterStatus(protocol.Id, protocolAdapter);
                    var protocolAdapterInfoView = new ProtocolAdapterInfoView(protocolAdapter, status, protocolInstanceViews);

                    protocolAdaptersViews.Add(protocolAdapterInfoView);
                }

                protocolInfoViews.Add(new ProtocolInfoView(protocol, protocolAdaptersViews));
            }

            return protocolInfoViews;
        }

        /// <summary>
        /// Get all protocol definitions including the adapter count and instance count for each
        /// </summary>
        public IEnumerable<ProtocolAndAdapterInfoView> GetProtocols()
        {
            var views = new List<ProtocolAndAdapterInfoView>();

            // Same traversal as GetAllProtocolInfos, but adapters become lookup views and
            // instances are only counted.
            foreach (var protocol in ProtocolAdaptersService.GetProtocols())
            {
                var adaptersView = ProtocolAdaptersService.GetProtocolAdaptersByProtocolId(protocol.Id)
                    .Select(x => CreatePaLookupView(protocol.Id, x)).ToList();

                // Sums the instances across this protocol's adapters; for example, two adapters
                // with 3 and 2 instances give 5. The lookup view's Id is passed as the adapter id.
                int instanceCount = adaptersView.SelectMany(pa => ProtocolAdaptersService.GetProtocolInstancesByProtocolIdAndProtocolAdapterId(protocol.Id, pa.Id)).Count();

                views.Add(new ProtocolAndAdapterInfoView(protocol, adaptersView, instanceCount));
            }

            return views;
        }

        /// <summary>
        /// Get all protocol instances by protocol id
        /// </summary>
        public PaginatedItems<ProtocolInstanceView> GetProtocolInstances(int protocolId, ItemsQuery query)
        {
            // Filtering and paging are handled entirely by the adapters service.
            return ProtocolAdaptersService.QueryProtocolInstancesByProtocolId(protocolId, query);
        }

        public async Task ExecuteProtocolActionAsync(ApplicationDbContext context, int protocolId, ProtocolInstanceActionExecutionView executionView, int? userId)
        {
            // The adapters service takes the protocol id last, after the execution view and the
            // user id, which is the reverse of this method's parameter order.
            await ProtocolAdaptersService.ExecuteProtocolInstancesActionAsync(context, executionView, userId, protocolId);
        }

        #endregion Methods

        private IMessageParser MessageParser { get; }
        private IProtocolsDatabaseService ProtocolsDatabaseService { get; }
        private IProtocolAdaptersService ProtocolAdaptersService { get; }
        private IProtocolAdapterStateProcessorService ProtocolAdapterStateProcessorService { get; }

        /// <summary>
        /// Pairs the adapter with its status for the given protocol.
        /// </summary>
        private ProtocolAdapterLookupView CreatePaLookupView(int protocolId, Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.ProtocolAdapter pa)
        {
            var status = ProtocolAdaptersService.DetermineProtocolAdapterStatus(protocolId, pa);
            return new ProtocolAdapterLookupView(pa, status);
        }
    }
}
