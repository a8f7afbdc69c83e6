namespace Dratavo.HelpDesk.Service.Contracts.Email
{
    /// <summary>
    /// How an e-mail is addressed to a recipient; the name is what the activity database stores.
    /// </summary>
    public enum RecipientType
    {
        To,
        CC
    }
}
