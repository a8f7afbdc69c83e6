/*
 * Reduces a parser ActionSemanticType, tested with HasFlag, to a single view value. The checks run
 * in a fixed order and the method returns at the first one that passes, so the order settles
 * overlaps. For example, a value carrying both DownloadFile and ProduceDataFile reaches the
 * DownloadFile check first and maps to DownloadFile, unless RequestCheckIn also tests true. Input
 * that passes no check falls through to Unknown.
 */
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// Provides helper methods for Action Semantic Type
    /// </summary>
    public static class ActionSemanticTypeHelper
    {
        public static ActionSemanticType ConvertToActionSemanticTypeView(SemanticEngine.Parser.ActionSemanticType semanticType)
        {
            if (semanticType.HasFlag(SemanticEngine.Parser.ActionSemanticType.RequestCheckIn))
            {
                return ActionSemanticType.CheckIn;
            }

            // DeployPackage has no view value of its own and is reported as DownloadFile.
            if (semanticType.HasFlag(SemanticEngine.Parser.ActionSemanticType.DownloadFile) ||
                semanticType.HasFlag(SemanticEngine.Parser.ActionSemanticType.DeployPackage))
            {
                return ActionSemanticType.DownloadFile;
            }

            if (semanticType.HasFlag(SemanticEngine.Parser.ActionSemanticType.ProduceDataFile))
            {
                return ActionSemanticType.ProducesDataFile;
            }

            if (semanticType.HasFlag(SemanticEngine.Parser.ActionSemanticType.ApplyConfiguration))
            {
                return ActionSemanticType.ApplyConfiguration;
            }

            if (semanticType.HasFlag(SemanticEngine.Parser.ActionSemanticType.GenerateCertificate))
            {
                return ActionSemanticType.CertificateGenerateDeployOrRenew;
            }

            // Exact comparison, so only the bare Unknown value stops here; other values still
            // reach the two checks below.
            if (semanticType == SemanticEngine.Parser.ActionSemanticType.Unknown)
            {
                return ActionSemanticType.Unknown;
            }

            if (semanticType.HasFlag(SemanticEngine.Parser.ActionSemanticType.ProduceInstallableDataFile))
            {
                return ActionSemanticType.ProducesInstallableDataFile;
            }

            if (semanticType.HasFlag(SemanticEngine.Parser.ActionSemanticType.DeployCertificateDeviceAction))
            {
                return ActionSemanticType.DeployCertificateDeviceAction;
            }

            return ActionSemanticType.Unknown;
        }
    }
}
