namespace Dratavo.HelpDesk.Framework.RestApi.Models
{
    /// <summary>
    /// What was done to a resource.
    /// </summary>
    public enum ResourceOperation
    {
        Add,
        Create,
        Edit,
        Update,
        Delete
    }

    /// <summary>
    /// Content of a message telling other services that a resource changed: which element (its id, parent, type
    /// and source service), who changed it, and its values before and after.
    /// </summary>
    public class OperationMessageContent<T>
    {
        public OperationMessageContent()
        {
        }

        public OperationMessageContent(ResourceOperation operation, int userId, string elementId, string elementType, string elementSource, T newValue, T oldValue)
        {
            Operation = operation;
            UserId = userId;
            ElementId = elementId;
            ElementType = elementType;
            ElementSource = elementSource;
            NewValue = newValue;
            OldValue = oldValue;
        }

        public ResourceOperation Operation { get; set; }

        public string ElementId { get; set; }

        public string ParentId { get; set; }

        public string ElementType { get; set; }

        public string ElementSource { get; set; }

        /// <summary>
        /// The changed attribute of the element, when only one changed.
        /// </summary>
        public string ElementAttribute { get; set; }

        public int UserId { get; set; }

        public string UserName { get; set; }

        public T OldValue { get; set; }

        public T NewValue { get; set; }
    }
}
