using System;
using Dratavo.NetStandard.Abstractions;

namespace Dratavo.NetStandard.PowerShell
{
    /// <summary>
    /// Provides an interface for listening to the events of a powershell cmdlet.
    /// </summary>
    public interface ICmdLetListener
    {
        /// <summary>
        /// Cmdlet starting.
        /// </summary>
        /// <param name="correlation">Correlation (unique) identifier for cmdlet-run.</param>
        /// <param name="commandLine">The line typed.</param>
        void Starting(string correlation, string commandLine);

        /// <summary>
        /// Cmdlet completed.
        /// </summary>
        /// <param name="correlation">Correlation (unique) identifier for cmdlet-run.</param>
        /// <param name="result">The cmdlet result.</param>
        void Completed(string correlation, Result result);
        
        /// <summary>
        /// Cmdlet error.
        /// </summary>
        /// <param name="correlation">Correlation (unique) identifier for cmdlet-run.</param>
        /// <param name="exception">The exception.</param>
        void Error(string correlation, Exception exception);
    }
}
