namespace Dratavo.Connect.ManagementServer.DataStructures.RuleEntities
{
    /// <summary>
    /// Rule row of dbo.Rules, the target of EmailTemplate.Rule (declared nowhere else). Its one
    /// caller here only names the type; members come with the parts that read them.
    /// </summary>
    public class Rule
    {
    }
}
