using Dratavo.Connect.ProtocolDefinitions.Models.State;

namespace Dratavo.Connect.ManagementServer.DataStructures.HistoricalData
{
    /// <summary>
    /// Data model for the current state as shown in the UI.
    /// </summary>
    public class CurrentDataModel : DataModel
    {
        //UX only property, this value should not be save to Db.
        public StateLite StateLite;
    }
}
