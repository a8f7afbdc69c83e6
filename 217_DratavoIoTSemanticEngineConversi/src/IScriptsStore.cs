namespace Dratavo.IoT.SemanticEngine.Conversions;

using System.Collections.Generic;

/// <summary>
/// Name-keyed collection of loaded scripts of one kind.
/// </summary>
public interface IScriptsStore<TScript>
{
    string Name
    {
        get;
    }

    /// <summary>
    /// Adds a script; how a duplicate name is handled is left to the implementation.
    /// </summary>
    void Add(TScript script);

    /// <summary>
    /// Returns the script with the specified name, if it exists.
    /// </summary>
    bool TryGet(string name, out TScript script);

    IEnumerable<TScript> GetAll();
}
