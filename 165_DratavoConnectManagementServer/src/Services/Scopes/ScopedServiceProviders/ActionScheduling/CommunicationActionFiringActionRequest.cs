/*
 * Wraps an incoming transaction engine message as a schedulable action request. The message can
 * hold a device action, a protocol action or a protocol adapter action. Title, capacity,
 * fire-and-forget mode, priority and associated device ids are all derived from whichever of these
 * is present. The request type is chosen once, in the public constructor, using the semantic
 * engine. Detach splits off part of the message into a new request that keeps the same callback
 * and request type.
 */
using System.Collections.Generic;
using System.Linq;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.SemanticEngine;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.TransactionEngine.Communication;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Scopes.ScopedServiceProviders.ActionScheduling
{
    internal class CommunicationActionFiringActionRequest : ActionRequestBase
    {
        private const string ActionIsDepricatedErrMsg = "Action is deprecated";
        /// <summary>
        /// The backing fields are filled in by InitializeRequest. The request type is set by a
        /// constructor.
        /// </summary>
        private string requestTitle;
        private long requiredCapacity;
        private IEnumerable<int> associatedIds;
        private RequestTypeIds requestTypeId;
        private bool fireAndForget;

        public override string Title => requestTitle;
        public override RequestTypeIds RequestTypeId => requestTypeId;
        public override Priorities? Priority => Message?.Priority;
        public override bool FireAndForget => fireAndForget;

        protected override IEnumerable<int> AssociatedIds => associatedIds;

        /// <summary>
        /// Message is exposed so that priority and detaching can work on the wrapped message
        /// itself.
        /// </summary>
        public IncomingTransactionEngineMessage Message { get; private set; }

        public CommunicationActionFiringActionRequest(IncomingTransactionEngineMessage message, ActionResultCallback callback,
            ISemanticEngineService semanticEngineService) : base(callback)
        {
            InitializeRequest(message, callback);
            // The request type is chosen after InitializeRequest because the choice reads Message.
            requestTypeId = GetRequestTypeId(semanticEngineService);
        }

        private CommunicationActionFiringActionRequest(IncomingTransactionEngineMessage message, ActionResultCallback callback,
                                                       RequestTypeIds requestTypeId) : base(callback)
        {
            InitializeRequest(message, callback);
            this.requestTypeId = requestTypeId;
        }

        private void InitializeRequest(IncomingTransactionEngineMessage message, ActionResultCallback callback)
        {
            // Starts as true, so a null message leaves the request as fire-and-forget, with zero
            // capacity and no title.
            fireAndForget = true;
            Message = message;

            if (Message is not null)
            {
                // Indicates whether the device action carries a list of request ids. A message
                // with three request ids gives a capacity of 3 and is not fire-and-forget; a
                // message without a list gives a capacity of 1 and is fire-and-forget.
                var requestIdList = Message.DeviceAction?.RequestIds != null;
                requiredCapacity = requestIdList ? Message.DeviceAction.RequestIds.Count : 1;
                fireAndForget = !requestIdList;
                // The title comes from the first action id found, checking the device action, then
                // the protocol action, then the adapter action.
                requestTitle = message.DeviceAction?.Action?.Id ??
                               message.ProtocolAction?.Action?.Id ??
                               message.ProtocolAdapterAction?.Action?.Id;
                RefreshAssociatedIds();
            }
        }

        public override void OverridePriority(Priorities priority)
        {
            if (Message is null)
            {
                return;
            }

            // Every action present on the message gets the new priority, not only the one that
            // named the request. Priority reads Message.Priority, not these action values.
            if (Message.DeviceAction?.Action is not null)
            {
                Message.DeviceAction.Action.Priority = priority;
            }

            if (Message.ProtocolAction?.Action is not null)
            {
                Message.ProtocolAction.Action.Priority = priority;
            }

            if (Message.ProtocolAdapterAction?.Action is not null)
            {
                Message.ProtocolAdapterAction.Action.Priority = priority;
            }
        }

        public override ActionRequestBase Detach(int idsNumberToDetach)
        {
            // Splitting changes the wrapped message, so the device ids are refreshed on this
            // request as well. The detached request reuses the callback and request type and does
            // not query the semantic engine again.
            var detachedMessage = Message?.Detach(idsNumberToDetach);
            RefreshAssociatedIds();

            return new CommunicationActionFiringActionRequest(detachedMessage, Callback, requestTypeId);
        }

        #region Private Methods

        private RequestTypeIds GetRequestTypeId(ISemanticEngineService semanticEngineService)
        {
            // The action checked first is the device action, then the protocol action, then the
            // adapter action. When no action is present, the plain communication service type is
            // used.
            if (Message.DeviceAction?.Action is not null)
            {
                return GetRequestTypeIdFromAction(Message.DeviceAction?.Action, semanticEngineService);
            }

            if (Message.ProtocolAction?.Action is not null)
            {
                return GetRequestTypeIdFromAction(Message.ProtocolAction?.Action, semanticEngineService);
            }

            return Message.ProtocolAdapterAction?.Action is not null
                ? GetRequestTypeIdFromAction(Message.ProtocolAdapterAction?.Action, semanticEngineService)
                : RequestTypeIds.CommunicationServiceAction;
        }

        private RequestTypeIds GetRequestTypeIdFromAction(Action action, ISemanticEngineService semanticEngineService)
        {
            // Limited connectivity applies only when the device action names a protocol and the
            // semantic engine answers exactly true. The protocol id is read from the device action
            // even when the action came from the protocol or adapter action.
            if (!string.IsNullOrEmpty(Message?.DeviceAction?.ProtocolInternalId) &&
                semanticEngineService.UsesOperationId(action.Id, Message.DeviceAction.ProtocolInternalId) == true)
            {
                return RequestTypeIds.CommunicationServiceActionLimitedConnectivity;
            }

            // The bitwise AND tests whether the Evaluate flag is set. A null action gives a null
            // result, which is not equal to Evaluate, so the plain type is chosen.
            return (action?.ActionSemanticType & SemanticSettings.ActionSemanticType.Evaluate) == SemanticSettings.ActionSemanticType.Evaluate
                ? RequestTypeIds.CommunicationServiceActionFsRelated
                : RequestTypeIds.CommunicationServiceAction;
        }

        private void RefreshAssociatedIds()
        {
            // Select is deferred, so the ids are read when the sequence is enumerated. The call is
            // repeated after Detach so that it points at the current Devices collection. With no
            // devices, the result is an empty array.
            associatedIds = Message?.DeviceAction?.Devices?.Select(x => x.DeviceId) ?? System.Array.Empty<int>();
        }

        #endregion
    }
}
