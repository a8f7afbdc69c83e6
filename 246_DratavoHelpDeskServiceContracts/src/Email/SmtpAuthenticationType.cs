namespace Dratavo.HelpDesk.Service.Contracts.Email
{
    /// <summary>
    /// How the SMTP client signs in to the mail server.
    /// </summary>
    public enum SmtpAuthenticationType
    {
        None,
        Basic
    }
}
