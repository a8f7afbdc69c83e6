/*
 * Compares this component's health report with the boss's and returns a flags value naming each
 * reason the two do not fit together in a cluster. Missing info or state on either side yields
 * AllOk. Otherwise the product versions, the server websocket certificate thumbprints and the
 * boss's healthy sub-components are each checked, and every mismatch is ORed into the result. The
 * certificate comparison sits in a private helper that treats missing boss certificates as a
 * match.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.HealthCheck;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration
{
    public class HealthStateCheckHelper
    {
        /// <summary>
        /// Sub-components of these types are skipped in the sub-component comparison, so
        /// differences in them never add ComponentsMismatch.
        /// </summary>
        private static readonly HashSet<ComponentType> ComponentTypesToIgnoreHealthFit = new() { ComponentType.Portal, ComponentType.NATS, ComponentType.ManagementServer, ComponentType.SQL, ComponentType.Komax, ComponentType.SQL, ComponentType.DatabaseLocalFile, ComponentType.TransactionEngine };

        public static ComponentClustersDisabledReason ReasonsToBeDisabled(HealthCheckState myState, ClusterComponentInfo myInfo, HealthCheckState bossState, ClusterComponentInfo bossInfo)
        {
            var reasons = ComponentClustersDisabledReason.AllOk;

            // When info or state is null on either side, no check runs and AllOk is returned, so
            // missing data never disables the component.
            if (bossInfo == null || bossState == null)
            {
                return reasons;
            }

            if (myInfo == null || myState == null)
            {
                return reasons;
            }

            if (myInfo.Version != bossInfo.Version)
            {
                reasons |= ComponentClustersDisabledReason.ProductVersionMismatch;
            }

            if (!CheckCertificatesTheSame(bossState.CertificateList, myState.CertificateList, x => x.CertificateType == CertificateType.server && x.Protocol == Protocol.Websocket))
            {
                reasons |= ComponentClustersDisabledReason.CertificatesMismatch;
            }

            // Only sub-components that the boss reports as healthy must be matched. If the boss
            // sends no list, this check is skipped; if this component sends none, the first
            // required boss entry fails to match.
            if (bossState.SubComponentHealthStates != null)
            {
                var result = true;

                // A copy is made so that matched entries can be removed without changing myState.
                List<HealthCheckState> mySubComponents = myState.SubComponentHealthStates != null ? [.. myState.SubComponentHealthStates]: [];

                foreach (var subComponent in bossState.SubComponentHealthStates)
                {
                    if (ComponentTypesToIgnoreHealthFit.Contains(subComponent.ComponentType))
                    {
                        continue;
                    }

                    if (!subComponent.Status)
                    {
                        continue;
                    }

                    HealthCheckState mySubComponent = null;

                    // How strict the match is depends on the type: NetworkPort needs only a
                    // healthy entry of the same type, WatchdogPing also needs the same Name, and
                    // every other type also needs the same Address.
                    switch (subComponent.ComponentType)
                    {
                        case ComponentType.NetworkPort:
                            mySubComponent = mySubComponents.FirstOrDefault(x => x.ComponentType == subComponent.ComponentType && x.Status);
                            break;

                        case ComponentType.WatchdogPing:
                            mySubComponent = mySubComponents.FirstOrDefault(x => x.ComponentType == subComponent.ComponentType && x.Name == subComponent.Name && x.Status);
                            break;

                        default:
                            mySubComponent = mySubComponents.FirstOrDefault(x => x.ComponentType == subComponent.ComponentType && x.Name == subComponent.Name && x.Address == subComponent.Address && x.Status);
                            break;
                    }                    

                    if (mySubComponent == null)
                    {
                        result = false;
                        // The first unmatched boss entry ends the loop, because one miss is enough
                        // to set ComponentsMismatch.
                        break;
                    }
                    
                    // Matched entries are removed, so two identical boss entries need two local
                    // ones. NetworkPort entries stay in the list, so one healthy local port
                    // satisfies any number of boss ports. Example: the boss lists two healthy
                    // ports and this component lists one, and both boss entries still match.
                    if (mySubComponent.ComponentType != ComponentType.NetworkPort)
                    {
                        mySubComponents.Remove(mySubComponent);
                    }
                }

                if (!result)
                {
                    reasons |= ComponentClustersDisabledReason.ComponentsMismatch;
                }
            }

            return reasons;
        }

        /// <summary>
        /// Returns true when the boss has no certificates or none that match the selector. Returns
        /// false when this component has no certificates, has none matching while the boss has one,
        /// or has a different thumbprint. Only the first match on each side is compared.
        /// </summary>
        private static bool CheckCertificatesTheSame(List<CertificateData> originalSet, List<CertificateData> toCheckSet, Func<CertificateData, bool> selector)
        {
            if (originalSet == null || !originalSet.Any())
            {
                return true;
            }

            if (toCheckSet == null || !toCheckSet.Any())
            {
                return false;
            }

            var origClientCert = originalSet.FirstOrDefault(selector);
            var checkClientCert = toCheckSet != null ? toCheckSet.FirstOrDefault(selector) : null;

            if (origClientCert == null)
            {
                return true;
            }

            if (checkClientCert == null)
            {
                return false;
            }

            if (origClientCert.Thumbprint != checkClientCert.Thumbprint)
            {
                return false;
            }

            return true;
        }
    }
}
