/*
 * Builds a ready-to-use engine by wiring concrete parts together. A single SemanticScriptEngine is
 * shared by the conversion engine and the firmware interpreter engine. Each call creates a fresh
 * model registry and include resolver, so every engine returned starts with its own empty set of
 * loaded models.
 */
using Dratavo.IoT.SemanticEngine.Conversions;
using Dratavo.IoT.SemanticEngine.Conversions.Interpreters;
using Dratavo.IoT.SemanticEngine.Inclusions;
using Dratavo.IoT.SemanticEngine.Model;

namespace Dratavo.IoT.SemanticEngine;

/// <summary>
/// Exposes a factory to create semantic engine.
/// </summary>
public static class SemanticEngineFactory 
{
    /// <summary>
    /// Creates a <see cref="ISemanticEngine"/>.
    /// </summary>
    public static ISemanticEngine CreateSemanticEngine()
    {
        var semanticScriptEngine = new SemanticScriptEngine();
        var conversionEngine = new ConversionEngine(semanticScriptEngine);
        var firmwareInterpreterEngine = new FirmwareInterpreterEngine(semanticScriptEngine);

        var modelRegistry = new ModelRegistry();
        var xmlIncludeResolver = new XmlIncludeResolver();
        return new SemanticEngine(modelRegistry, conversionEngine, xmlIncludeResolver, firmwareInterpreterEngine);
    }
}
