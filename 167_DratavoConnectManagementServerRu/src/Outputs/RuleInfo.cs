/*
 * Mutable public fields holding a rule's identity, type, active flag and nullable last-fired
 * timestamp.
 */
using System;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;

namespace Dratavo.Connect.ManagementServer.Rules.Engine2.Outputs;

public class RuleInfo
{
    public int id;

    public string name;

    public RuleType type;

    public bool active;

    public DateTimeOffset? lastFired;
}
