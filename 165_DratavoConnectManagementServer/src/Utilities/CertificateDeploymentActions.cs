/*
 * Immutable value record pairing an Action, referred to through a using alias, with a list of
 * certificate IDs.
 */
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using System.Collections.Generic;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Utilities
{
    public readonly record struct CertificateDeploymentActions(Action Action, List<int> CertificateIds);
}
