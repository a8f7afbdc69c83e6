namespace Dratavo.HelpDesk.Framework.Security
{
    /// <summary>
    /// An operation a user performs on a secured entity.
    /// </summary>
    public enum Operation
    {
        View,
        Create,
        Edit,
        Delete,
        Contribute,
        None,
        Read,
        Update,
        Attachment,
        UpdateActivity
    }

    /// <summary>
    /// The permission checks of an entity type: <see cref="Ensure"/> throws a SecurityException when the user may not
    /// perform the operation.
    /// </summary>
    public interface ISecurity<in T>
    {
        bool CanView(T entity);

        void Ensure(T entity, Operation operation);
    }
}
