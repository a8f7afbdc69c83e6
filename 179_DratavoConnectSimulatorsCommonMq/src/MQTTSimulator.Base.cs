using System;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

using Serilog;

namespace Dratavo.Connect.Simulators.Common.Mqtt
{
    /// <summary>
    /// Base for MQTT devices. The handler calls these members to get topics, state payloads and
    /// request handling.
    /// </summary>
    public abstract class MQTTSimulator : Simulator
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region transactHelp
        private static readonly Object LockingObject = new Object();
        private static uint transactionBase = 0;

        /// <summary>
        /// Shared by all simulators. Ids have the top bit set, with a 24-bit counter below it. For
        /// example, a counter value of 5 gives "2147483653".
        /// </summary>
        protected static String GetTransactionId()
        {
            lock (LockingObject)
            {
                // Wraps after 0x00FFFFFF has been issued, so the counter never carries past 24
                // bits.
                if (transactionBase > 0x00FFFFFF)
                {
                    transactionBase = 0;
                }

                uint transactInt = 0x80000000 | transactionBase++;
                return transactInt.ToString();
            }
        }
        #endregion

        [JsonIgnore]
        public MQTTConfiguration MQTTConfig;

        [JsonIgnore]
        public MQTTSensorHandler Handler { get; set; }

        public MQTTSimulator(string name) : base(Guid.NewGuid().ToString(), name)
        {
        }
        public MQTTSimulator(string deviceId, String name) : base(deviceId, name)
        {
        }

        #region Abstract methods that the extending class must implement

        protected abstract Task ProcessAlert(Alert alert);
        protected abstract Task SendObservationMessage<T>(Observation<T> observation);
        public abstract Task HandleRequestMessage(byte[] payload);
        /// <summary>
        /// isLwt true asks for the offline payload. It is used both as the will and for the
        /// explicit disconnect message.
        /// </summary>
        public abstract string GetConnectionStateMessage(bool isLwt);
        public abstract void Close();
        public abstract string GetSubscribeTopic();
        public abstract string GetConnectedTopic();
        public abstract string GetDisconnectedTopic();
        public abstract string GetIPAddress();
        protected internal abstract void Initialize(MQTTConfiguration configuration, MQTTSensorHandler handler);
        protected internal abstract void Initialize();
        protected abstract Message Error(string description);
        protected abstract Message Success(string description);
        #endregion
    }
}
