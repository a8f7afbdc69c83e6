/*
 * Names an action by id together with the value lists for its inputs.
 */
namespace Dratavo.Connect.ManagementServer.Rules.Engine2;

using System.Collections.Generic;

public record struct ActionWithInputs(string ActionId, IEnumerable<ActionInputsValues> Inputs);
