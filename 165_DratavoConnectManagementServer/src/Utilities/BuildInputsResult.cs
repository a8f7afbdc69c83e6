/*
 * Immutable value record holding a deployment-action flag, string and boolean input maps, and
 * certificate IDs.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Utilities
{
    public readonly record struct BuildInputsResult(bool IsDeploymentAction, Dictionary<string, string> ActionInputDict, Dictionary<string, bool> OptionalDict, List<int> CertificateIds);
}
