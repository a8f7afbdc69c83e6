/*
 * Pairs one input id with the string values supplied for that input.
 */
namespace Dratavo.Connect.ManagementServer.Rules.Engine2;

using System.Collections.Generic;

public record struct ActionInputsValues(string InputId, IReadOnlyList<string> Values);
