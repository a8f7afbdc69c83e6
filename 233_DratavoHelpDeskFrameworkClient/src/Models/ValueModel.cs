namespace Dratavo.HelpDesk.Framework.Client.Models
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A single value sent as a request body: {"value": ...}.
    /// </summary>
    [DataContract]
    public class ValueModel<T>
    {
        [DataMember(Name = "value")]
        public T Value { get; set; }

        /// <summary>
        /// An optional note that goes with the change (a status change records it as a note activity).
        /// </summary>
        [DataMember(Name = "note")]
        public string Note { get; set; }
    }
}
