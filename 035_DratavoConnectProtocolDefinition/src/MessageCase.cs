using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Serilog;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using Dratavo.Connect.ProtocolDefinitions.Parser.Extensions;

// ReSharper disable once CheckNamespace
namespace Dratavo.Connect.ProtocolDefinitions.Parser
{
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
    [XmlRoot(Namespace = "http://www.dratavo.net/connect-definitions", IsNullable = false)]
    [JsonObject(MemberSerialization.Fields)]
    public class MessageCase
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private static XmlSerializer serializer;

        private ReceiveMessage receiveMessageField;
        private BlockAction blockActionField;

        public ReceiveMessage ReceiveMessage
        {
            get => receiveMessageField;
            set => receiveMessageField = value;
        }

        public BlockAction BlockAction
        {
            get => blockActionField;
            set => blockActionField = value;
        }

        private static XmlSerializer Serializer => serializer ?? (serializer = new XmlSerializer(typeof(MessageCase)));

        public bool Initialize(IDomain domain, Transaction transaction)
        {
            if (!this.ReceiveMessage.Exists("ReceiveMessage"))
            {
                Log.Error("{Type}: Initialization failed. ReceiveMessage property does not exist in MessageCase", GetType());
                return false;
            }
            
            if (!this.BlockAction.Exists("BlockAction"))
            {
                Log.Error("{Type}: Initialization failed. BlockAction property does not exist in MessageCase", GetType());
                return false;
            }
            
            if (!this.ReceiveMessage.Initialize(domain, transaction, false))
            {
                Log.Error("{Type}: Initialization failed. ReceiveMessage could not be initialized", GetType());
                return false;
            }
            
            if (!this.BlockAction.Initialize(transaction))
            {
                Log.Error("{Type}: Initialization failed. BlockAction could not be initialized", GetType());
                return false;
            }
            
            return true;
        }
        public bool Validate(IDomain domain, string deviceId)
        {
            return ReceiveMessage.Validate(domain, deviceId);
        }

        public virtual string Serialize()
        {
            using (var memoryStream = new MemoryStream())
            {
                Serializer.Serialize(memoryStream, this);
                memoryStream.Seek(0, SeekOrigin.Begin);
                using (var reader = new StreamReader(memoryStream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public static bool Deserialize(string xml, out MessageCase obj, out Exception exception)
        {
            exception = null;
            obj = null;
            try
            {
                obj = Deserialize(xml);
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        public static bool Deserialize(string xml, out MessageCase obj)
        {
            return Deserialize(xml, out obj, out _);
        }

        public static MessageCase Deserialize(string xml)
        {
            using (var stringReader = new StringReader(xml))
            {
                return (MessageCase)Serializer.Deserialize(XmlReader.Create(stringReader));
            }
        }

        public virtual bool SaveToFile(string fileName, out Exception exception)
        {
            exception = null;
            try
            {
                SaveToFile(fileName);
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        public virtual void SaveToFile(string fileName)
        {
            var xml = Serialize();
            var fileInfo = new FileInfo(fileName);
            using (var writer = fileInfo.CreateText())
            {
                writer.WriteLine(xml);
            }
        }

        public static bool LoadFromFile(string fileName, out MessageCase obj, out Exception exception)
        {
            exception = null;
            obj = null;
            try
            {
                obj = LoadFromFile(fileName);
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        public static bool LoadFromFile(string fileName, out MessageCase obj)
        {
            return LoadFromFile(fileName, out obj, out _);
        }

        public static MessageCase LoadFromFile(string fileName)
        {
            string xml;
            using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            using (var reader = new StreamReader(fileStream))
            {
                xml = reader.ReadToEnd();
            }
            return Deserialize(xml);
        }
    }
}
