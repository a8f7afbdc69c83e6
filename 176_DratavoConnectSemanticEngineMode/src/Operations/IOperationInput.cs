using System.Collections.Generic;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.SemanticEngine.Models.Data;
using Dratavo.Connect.SemanticEngine.Models.Hide;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.SemanticEngine.Models.Operations
{
    /// <summary>
    ///     Represents the input of a semantic device operation
    /// </summary>
    public interface IOperationInput
    {
        /// <summary>
        /// Null when the input has no constraint.
        /// </summary>
        ISimpleTypeConstraint SimpleTypeConstraint { get; }

        /// <summary>
        ///     Represents the name of the input.
        /// </summary>
        /// <value>The name.</value>
        string Name { get; }

        /// <summary>
        /// Id of the data point this input refers to.
        /// </summary>
        string DatapointReference { get; }

        /// <summary>
        ///     Represents the hint of the input.
        /// </summary>
        /// <value>The hint.</value>
        string Hint { get; }
        /// <summary>
        /// The data type of the input.
        /// </summary>
        IDataType DataType { get; }

        /// <summary>
        ///     Gets or sets the description of the input.
        /// </summary>
        /// <value>The description.</value>
        string Description { get; }

        /// <summary>
        ///     Gets or sets the default value.
        /// </summary>
        /// <value>The default value.</value>
        string DefaultValue { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this <see cref="OperationInput" /> is optional.
        /// </summary>
        /// <value><c>true</c> if optional; otherwise, <c>false</c>.</value>
        bool Optional { get; set; }

        /// <summary>
        /// Whether the input value is secret.
        /// </summary>
        bool Secret { get; set; }

        /// <summary>
        /// The Arg semantic type
        /// </summary>
        ArgSemanticType ArgSemanticType { get; set; }

        /// <summary>
        /// Conditional constraint on the input, if any.
        /// </summary>
        ConditionalConstraint ConditionalConstraint { get; set; }
        /// <summary>
        /// Hide rule for this input, if any.
        /// </summary>
        IHideCondition HideCondition { get; set; }
        
        /// <summary>
        /// Returns the list of links specified in the argument.
        /// </summary>
        List<string> Links { get; set; }
    }
}
