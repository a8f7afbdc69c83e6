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
// ReSharper disable once CheckNamespace

namespace Dratavo.Connect.ProtocolDefinitions.Parser
{
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
    [XmlRoot(Namespace = "http://www.dratavo.net/connect-definitions", IsNullable = false)]
    [JsonObject(MemberSerialization.Fields)]
    public class GoToBlock
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private static XmlSerializer serializer;

        private string blockIdField;

        [XmlIgnore]
        public Block Reference { get; private set; }

        [XmlAttribute(DataType = "IDREF")]
        public string blockId
        {
            get => blockIdField;
            set => blockIdField = value;
        }

        private static XmlSerializer Serializer => serializer ?? (serializer = new XmlSerializer(typeof(GoToBlock)));
        
        public bool Initialize(Transaction transaction)
        {
            Reference = default;
            
            if (!blockId.Exists("blockId"))
            {
                Log.Error("{Type}:{BlockId} Initialization failed. BlockId property does not exist in GoToBlock", GetType(), blockId);
                return false;
            }
            
            if (!transaction.TBlocks.TryGetValue(blockId, out var block))
            {
                Log.Error("{Type}:{BlockId} Initialization failed. BlockId value is not present", GetType(), blockId);
                return false;
            }
            Reference = block;
            
            return true;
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

        public static bool Deserialize(string xml, out GoToBlock obj, out Exception exception)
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

        public static bool Deserialize(string xml, out GoToBlock obj)
        {
            return Deserialize(xml, out obj, out _);
        }

        public static GoToBlock Deserialize(string xml)
        {
            using (var stringReader = new StringReader(xml))
            {
                return (GoToBlock)Serializer.Deserialize(XmlReader.Create(stringReader));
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

        public static bool LoadFromFile(string fileName, out GoToBlock obj, out Exception exception)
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

        public static bool LoadFromFile(string fileName, out GoToBlock obj)
        {
            return LoadFromFile(fileName, out obj, out _);
        }

        public static GoToBlock LoadFromFile(string fileName)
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
