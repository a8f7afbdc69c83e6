/*
 * Adds two JSON text properties to the partial SqRulesEfDto; both are get-only, so only a
 * constructor of the class can assign them.
 */
using SqExpress;
using SqExpress.QueryBuilders;
using SqExpress.QueryBuilders.RecordSetter;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Select.SelectItems;
using Dratavo.Connect.ManagementServer.DataStructures.SqTables;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqModels;

public partial class SqRulesEfDto
{
    public string RuleJson { get; }

    public string TransitionStateJson { get; }
}
