using System;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// A abstract base class Converter that takes a percentage value and returns the relevant expression
    /// </summary>
    internal abstract class NormalizedTo : Converter
    {
        public NormalizedTo(string name):
            base(name)
        {
        }

        /// <summary>
        /// Executes the expression specific to the concrete type
        /// </summary>
        /// <param name="val">Percentage integer to convert to the concrete implementing type</param>
        internal abstract object ExecuteExpression(int val);

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;
            // ExecuteExpression is not called when parsing fails, so subclasses never see unparsed
            // text.
            if (!int.TryParse(args[0], out int val))
                return null;

            return ExecuteExpression(val);
        }
    }
}
