/*
 * Pairs one product ID with the install or uninstall action to apply.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    public class ApplicationAction
    {
        public string ProductId { get; set; }
        public InstallUninstallAction Action { get; set; }
    }
}
