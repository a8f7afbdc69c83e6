namespace Dratavo.CloudLink.Administration
{
    /// <summary>
    /// The tokens whose validity period is configured in the "Api" section.
    /// </summary>
    public enum TokenType
    {
        Api,
        User
    }
}
