/*
 * A handle with one async call that notifies subscribers.
 */
using Dratavo.Connect.ManagementServer.Services.LogicDistribution;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

public interface IResultsDeliveryContinuation
{
    Task NotifySubscribersAsync();
}
