using System;
using Antlr4.Runtime;

namespace Dratavo.IoT.ManagementServer.Rules.Grammar
{
    /// <summary>
    /// This class is not accessible. However it contains helpful implementation for when 
    /// we want to throw errors on all grammar mismatches, instead of ignoring and trying other parse methods.
    /// </summary>
    internal class LexerErrorListener : Antlr4.Runtime.IAntlrErrorListener<int>
    {
        public void SyntaxError(
            IRecognizer recognizer,
            int offendingSymbol,
            int line,
            int charPositionInLine,
            String msg,
            RecognitionException e)
        {
            // Throwing stops lexing at the first error instead of recovering; only the message
            // survives, the line and column are dropped.
            throw new FormatException(msg);
        }
    }
}
