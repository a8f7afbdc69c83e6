/*
 * Supplies client endpoint behaviors through Create and reports a behavior Type.
 */
using System;
using System.ServiceModel.Description;

namespace Dratavo.WcfHelpers
{
    public interface IClientEndpointBehaviorFactory
    {
        Type BehaviorType { get; }

        IEndpointBehavior Create();
    }
}
