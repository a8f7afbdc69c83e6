namespace Dratavo.IoT.Email
{
    /// <summary>
    /// Selects how EmailSender logs in after connecting.
    /// </summary>
    public enum EmailAuthenticationType
    {
        None,
        Basic, // Basic auth with username & password
        Office365 // Office365 with oauth2.0 on Microsoft MSAL
    }
}
