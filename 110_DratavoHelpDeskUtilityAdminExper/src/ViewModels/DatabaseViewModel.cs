namespace Dratavo.HelpDesk.Utility.Admin.Experimental.ViewModels
{
    /// <summary>
    /// View-model of the experimental utility's database page; <see cref="DevEnvironment"/> finds the utility's
    /// folder (and from it the source tree) through its assembly.
    /// </summary>
    public class DatabaseViewModel
    {
    }
}
