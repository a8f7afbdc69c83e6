/*
 * Messaging contracts: a typed message with data and parameters, packed with a service type and a
 * list of target devices, then wrapped with installation data for input; results report per-device
 * problems and an overall state.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Dratavo.TelnoNex.DraveNia;

namespace Dratavo.TelnoNex.DraveNia.MessagingService
{
    [DataContract]
    public class DeviceMessage
    {
        [DataMember]
        public MessageType Type { get; set; }

        /// <summary>
        /// Declared as object, so the serializer must know the runtime type of any value stored
        /// here.
        /// </summary>
        [DataMember]
        public object Data { get; set; }

        /// <summary>
        /// Order 2 puts the parameters after the unordered Type and Data members.
        /// </summary>
        [DataMember(Order = 2)]
        public List<MessageParameter> Parameters { get; set; }
    }

    [DataContract]
    public class DeviceMessagePack
    {
        [DataMember]
        public ServiceType ServiceType { get; set; }

        [DataMember]
        public DeviceMessage Message { get; set; }

        /// <summary>
        /// One pack carries a single message addressed to every device in this array.
        /// </summary>
        [DataMember]
        public DeviceIdentifier[] DeviceIdent { get; set; }
    }

    [DataContract]
    public class MessageInputData
    {
        [DataMember]
        public McInstallationData InstallationData { get; set; }

        [DataMember]
        public DeviceMessagePack Message { get; set; }
    }

    [DataContract]
    public class MessageParameter
    {
        [DataMember]
        public string Key { get; set; }

        /// <summary>
        /// Like Data on DeviceMessage, any value here needs a type known to the serializer.
        /// </summary>
        [DataMember]
        public object Value { get; set; }
    }

    [DataContract]
    public class PublishMessageResult
    {
        [DataMember]
        public ProblemType ErrorCode { get; set; }

        [DataMember]
        public DeviceIdentifier DeviceIdentifier { get; set; }

        /// <summary>
        /// Order 2 keeps this after the unordered ErrorCode and DeviceIdentifier.
        /// </summary>
        [DataMember(Order = 2)]
        public string ErrorMessage { get; set; }
    }

    [DataContract]
    public class PublishMessagesResult
    {
        [DataMember]
        public PublishMessagesState State { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
