/*
 * Plain data holders: an operation key with its named string inputs, and a property key with its
 * string value.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.SemanticEngine.Assignments;

public class OperationAssignment
{
    public string Key { get; set; }

    public Dictionary<string, string> Inputs { get; } = new();
}

public class PropertyAssignment
{
    public string Key { get; set; }

    public string Value { get; set; }
}
