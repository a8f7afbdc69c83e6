using System;
using Antlr4.Runtime;

namespace Dratavo.IoT.ManagementServer.Rules.Grammar
{
    /// <summary>
    /// This class is not accessible. However it contains helpful implementation for when 
    /// we want to throw errors on all grammar mismatches, instead of ignoring and trying other parse methods.
    /// </summary>
    internal class ParserErrorListener : Antlr4.Runtime.IAntlrErrorListener<IToken>
    {
        public void SyntaxError(
            IRecognizer recognizer,
            IToken offendingSymbol,
            int line,
            int charPositionInLine,
            String msg,
            RecognitionException e)
        {
            // Throwing aborts the parse at the first mismatch instead of recovering; callers get
            // only the message, without line or column.
            throw new FormatException(msg);
        }
    }
}
