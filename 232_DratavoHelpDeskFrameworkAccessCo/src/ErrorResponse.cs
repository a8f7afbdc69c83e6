namespace Dratavo.HelpDesk.Framework.AccessControl
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The body of a refused request: <c>{"error": ...}</c>.
    /// </summary>
    [DataContract]
    public class ErrorResponse<T>
    {
        public ErrorResponse(T error)
        {
            Error = error;
        }

        [DataMember(Name = "error")]
        public T Error { get; private set; }
    }
}
