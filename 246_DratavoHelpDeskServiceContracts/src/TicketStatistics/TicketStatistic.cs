namespace Dratavo.HelpDesk.Service.Contracts.TicketStatistics
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A count of tickets under one key.
    /// </summary>
    [DataContract]
    public class TicketStatistic
    {
        [DataMember(Name = "key")]
        public string Key { get; set; }

        [DataMember(Name = "value")]
        public int Value { get; set; }
    }
}
