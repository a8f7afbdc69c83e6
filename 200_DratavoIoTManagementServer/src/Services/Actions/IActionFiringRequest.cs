/*
 * A request to fire an action: it carries the action and the callback for its results, and takes
 * the request ids linked to it.
 */
using System.Collections.Generic;
using Dratavo.IoT.Common.Communication.WebSockets;
using Dratavo.IoT.ManagementServer.Services.ActionScheduling;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;

namespace Dratavo.IoT.ManagementServer.Services.Actions
{
    public interface IActionFiringRequest
    {
        public ActionResultCallback ResultHandler { get; }
        public Action Action { get; }
        
        void AddRequestIds(IEnumerable<uint> requestIds);
    }
}
