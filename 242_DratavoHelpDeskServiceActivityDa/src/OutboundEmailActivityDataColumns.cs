using System;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
    [Flags]
    [System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
    [SuppressMessage("Microsoft.Maintainability", "CA1502: Maximum cyclomatic complexity is 38.", Justification = "Generated code.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506: Avoid excessive class coupling.", Justification = "Generated code.")]
    [SuppressMessage("Microsoft.Naming", "CA1709: Correct the casing of the constant 'All'.", Justification = "Generated code.")]
    [SuppressMessage("Dratavo.Framework", "FX1036: FlagsEnum should have a zero member.", Justification = "Generated code.")]
    public enum OutboundEmailActivityDataColumns : long
    {
        All = (long)~0,
        None = 0,
        ActivityId = 1 << 0,
        Body = 1 << 1,
        Status = 1 << 2
    }
}
