/*
 * Contract that maps an action request to its estimated resource-based consumption.
 */
namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

public interface IResourceLoadEstimator
{
    ResourceBasedConsumptionInfo EstimateRequiredConsumption(ActionRequestBase actionRequest);
}
