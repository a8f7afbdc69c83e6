/*
 * Builds a ready-to-use engine. A single SemanticScriptEngine is shared by the conversion and
 * firmware interpreter engines, and both are injected, together with a fresh registry and include
 * resolver, into the internal SemanticEngine constructor. Each call returns an independent engine
 * with empty state.
 */
using Dratavo.Connect.SemanticEngine.Conversions;
using Dratavo.Connect.SemanticEngine.Conversions.Interpreters;
using Dratavo.Connect.SemanticEngine.Inclusions;
using Dratavo.Connect.SemanticEngine.Model;

namespace Dratavo.Connect.SemanticEngine;

public static class SemanticEngineFactory
{
    /// <summary>
    /// Instantiate semantic engine
    /// </summary>
    public static ISemanticEngine CreateSemanticEngine()
    {
        var sse = new SemanticScriptEngine();
        var ce = new ConversionEngine(sse);
        var fe = new FirmwareInterpreterEngine(sse);
        var mr = new ModelRegistry();

        var xir = new XmlIncludeResolver();
        var engine = new SemanticEngine(mr, ce, xir, fe);
        return engine;
    }
}
