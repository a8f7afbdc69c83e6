namespace Dratavo.HelpDesk.Framework.Client.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// Outcome of an operation a service did for another: success, and why not.
    /// </summary>
    public class ResultModel
    {
        public bool Success { get; set; }

        public IEnumerable<string> Reasons { get; set; }
    }
}
