/*
 * Server error with log text, display text and arbitrary attached data.
 */
using System.Runtime.Serialization;

using Dratavo.TelnoNex.DraveNia.AndroidWork;

namespace Dratavo.TelnoNex.DraveNia
{
    /// <summary>
    /// KnownType lets Data hold an IntegrationError and still serialize.
    /// </summary>
    [DataContract]
    [KnownType(typeof(IntegrationError))]
    public class ServerError
    {
        [DataMember]
        public string LogText { get; set; }

        [DataMember]
        public string Text { get; set; }

        [DataMember]
        public object Data { get; set; }
    }
}
