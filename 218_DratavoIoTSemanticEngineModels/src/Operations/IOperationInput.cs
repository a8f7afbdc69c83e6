/*
 * Describes one argument of an operation: name, referenced data point, hint, data type, constraint
 * and description. It also has settable members: default value, optional and secret flags,
 * semantic type, conditional constraint, hide rule and links. These settable members can be
 * changed after construction.
 */
using System.Collections.Generic;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.SemanticEngine.Models.Data;
using Dratavo.IoT.SemanticEngine.Models.Hide;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.SemanticEngine.Models.Operations
{
    public interface IOperationInput
    {
        ISimpleTypeConstraint SimpleTypeConstraint { get; }

        string Name { get; }

        string DatapointReference { get; }

        string Hint { get; }

        IDataType DataType { get; }

        string Description { get; }

        string DefaultValue { get; set; }

        bool Optional { get; set; }

        bool Secret { get; set; }

        ArgSemanticType ArgSemanticType { get; set; }

        ConditionalConstraint ConditionalConstraint { get; set; }

        IHideCondition HideCondition { get; set; }

        List<string> Links { get; set; }
    }
}
