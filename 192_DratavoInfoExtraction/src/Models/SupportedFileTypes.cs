using System.Collections.Generic;

namespace Dratavo.InfoExtraction.Models
{
    /// <summary>
    /// File name endings the descriptor engines read.
    /// </summary>
    public static class SupportedFileTypes
    {
        public static readonly IReadOnlyList<string> CombinedListOfFileTypes = new[] { ".appx", ".xap", ".exe", ".dll", ".msi", ".ps1" };
    }
}
