namespace Dratavo.Connect.ManagementServer.Services.SemanticEngine;

/// <summary>
/// Semantic flag sets the management server acts on.
/// </summary>
public static class SemanticSettings
{
    public static class ActionSemanticType
    {
        /// <summary>
        /// Actions whose result is a data file to be evaluated through the file store; these are
        /// queued as file-store related.
        /// </summary>
        public const Dratavo.Connect.SemanticEngine.Parser.ActionSemanticType Evaluate =
            Dratavo.Connect.SemanticEngine.Parser.ActionSemanticType.ProduceDataFile;
    }
}
