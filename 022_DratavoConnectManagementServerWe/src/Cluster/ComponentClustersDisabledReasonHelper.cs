/*
 * Turns a combined ComponentClustersDisabledReason flag value into a list of error codes, one for
 * each flag set in it.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.Cluster
{
  using Dratavo.Connect.Common.Clusterization;

  using System;
  using System.Collections.Generic;

  public static class ComponentClustersDisabledReasonHelper
  {
    /// <summary>
    /// Cached once so every call walks the same array; Enum.GetValues returns members in ascending
    /// numeric order, which sets the order of the returned codes.
    /// </summary>
    private static readonly ComponentClustersDisabledReason[] AllReasons = 
      (ComponentClustersDisabledReason[])Enum.GetValues(typeof(ComponentClustersDisabledReason));

    /// <summary>
    /// For example, ProductVersionMismatch | CertificatesMismatch yields two codes in the enum's
    /// numeric order, and a value with no matching flags yields an empty list. Each call builds a
    /// new list.
    /// </summary>
    public static IEnumerable<ErrorCode> DisabledReasonsCodes(this ComponentClustersDisabledReason reasons)
    {
      var disabledReasonsCodes = new List<ErrorCode>();
      foreach (var r in AllReasons)
      {
        // AllOk is skipped explicitly so it never adds a code, even if HasFlag reports it as set.
        if (r != ComponentClustersDisabledReason.AllOk && reasons.HasFlag(r))
        {
          switch (r)
          {
            case ComponentClustersDisabledReason.ProductVersionMismatch:
              disabledReasonsCodes.Add(ErrorCode.MsClusterDisabledReasonProductVersionMismatch);
              break;

            case ComponentClustersDisabledReason.DatabaseNotAccessible:
              disabledReasonsCodes.Add(ErrorCode.MsClusterDisabledReasonDatabaseNotAccessible);
              break;

            case ComponentClustersDisabledReason.CertificatesMismatch:
              disabledReasonsCodes.Add(ErrorCode.MsClusterDisabledReasonCertificateMismatch);
              break;

            case ComponentClustersDisabledReason.ComponentsMismatch:
              disabledReasonsCodes.Add(ErrorCode.MsClusterDisabledReasonComponentsMismatch);
              break;

            // Any other flag the enum defines falls here and maps to the generic unknown-reason
            // code.
            default:
              disabledReasonsCodes.Add(ErrorCode.MsClusterDisabledReasonUnknown);
              break;
          }
        }
      }

      return disabledReasonsCodes;
    }
  }
}
