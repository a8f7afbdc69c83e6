/*
 * One cluster member's outcome, keyed by its protocol adapter internal id and shown as a bracketed
 * pair in log text.
 */
namespace Dratavo.Connect.TransactionEngine.Communication;

public class ActionResponseClusterMetadataItem
{
    public string? MemberPaInternalId
    {
        get;
        set;
    }

    public bool Success
    {
        get;
        set;
    }

    public override string ToString()
    {
        return $"[MemberPaInternalId={MemberPaInternalId} Success={Success}]";
    }
}
