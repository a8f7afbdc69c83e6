namespace Dratavo.HelpDesk.Service.Contracts.Ticket
{
    /// <summary>
    /// A predefined tag (one of a tag group) or one a user made up.
    /// </summary>
    public enum TagType
    {
        system,
        user
    }
}
