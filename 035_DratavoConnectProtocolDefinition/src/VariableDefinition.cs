// THIS FILE IS AUTO-GENERATED WITH XSD.Exe
namespace Dratavo.Connect.ProtocolDefinitions.Parser
{
    using Newtonsoft.Json;
    using Serilog;
    using Dratavo.Connect.Common.Definitions.DataTypes;
    using Dratavo.Connect.Common.Definitions.ParsingUtilities;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.dratavo.net/connect-definitions")]
    [XmlRoot(Namespace="http://www.dratavo.net/connect-definitions", IsNullable=false)]
    [JsonObject(MemberSerialization.Fields)]
    public class VariableDefinition {
        
        private string idField;
        
        private string pathField;

        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        [XmlAttribute(DataType="ID")]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [XmlAttribute(DataType="IDREF")]
        public string path {
            get {
                return this.pathField;
            }
            set {
                this.pathField = value;
            }
        }
        
        private static System.Xml.Serialization.XmlSerializer serializer;
        
        private static System.Xml.Serialization.XmlSerializer Serializer {
            get {
                if ((serializer == null)) {
                    serializer = new System.Xml.Serialization.XmlSerializer(typeof(VariableDefinition));
                }
                return serializer;
            }
        }
        
        public virtual string Serialize() {
            System.IO.StreamReader xmlReader = null;
            System.IO.MemoryStream buffer = null;
            try {
                buffer = new System.IO.MemoryStream();
                Serializer.Serialize(buffer, this);
                buffer.Seek(0, System.IO.SeekOrigin.Begin);
                xmlReader = new System.IO.StreamReader(buffer);
                return xmlReader.ReadToEnd();
            }
            finally {
                if ((xmlReader != null)) {
                    xmlReader.Dispose();
                }
                if ((buffer != null)) {
                    buffer.Dispose();
                }
            }
        }
        
        public static bool Deserialize(string xml, out VariableDefinition obj, out System.Exception exception) {
            exception = null;
            obj = null;
            try {
                obj = Deserialize(xml);
                return true;
            }
            catch (System.Exception ex) {
                exception = ex;
                return false;
            }
        }
        
        public static bool Deserialize(string xml, out VariableDefinition obj) {
            System.Exception exception = null;
            return Deserialize(xml, out obj, out exception);
        }
        
        public static VariableDefinition Deserialize(string xml) {
            System.IO.StringReader stringReader = null;
            try {
                stringReader = new System.IO.StringReader(xml);
                return ((VariableDefinition)(Serializer.Deserialize(System.Xml.XmlReader.Create(stringReader))));
            }
            finally {
                if ((stringReader != null)) {
                    stringReader.Dispose();
                }
            }
        }
        
        public virtual bool SaveToFile(string fileName, out System.Exception exception) {
            exception = null;
            try {
                SaveToFile(fileName);
                return true;
            }
            catch (System.Exception e) {
                exception = e;
                return false;
            }
        }
        
        public virtual void SaveToFile(string fileName) {
            System.IO.StreamWriter streamWriter = null;
            try {
                string xmlString = Serialize();
                System.IO.FileInfo xmlFile = new System.IO.FileInfo(fileName);
                streamWriter = xmlFile.CreateText();
                streamWriter.WriteLine(xmlString);
                streamWriter.Close();
            }
            finally {
                if ((streamWriter != null)) {
                    streamWriter.Dispose();
                }
            }
        }
        
        public static bool LoadFromFile(string fileName, out VariableDefinition obj, out System.Exception exception) {
            exception = null;
            obj = null;
            try {
                obj = LoadFromFile(fileName);
                return true;
            }
            catch (System.Exception e) {
                exception = e;
                return false;
            }
        }
        
        public static bool LoadFromFile(string fileName, out VariableDefinition obj) {
            System.Exception exception = null;
            return LoadFromFile(fileName, out obj, out exception);
        }
        
        public static VariableDefinition LoadFromFile(string fileName) {
            System.IO.FileStream file = null;
            System.IO.StreamReader streamReader = null;
            try {
                file = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                streamReader = new System.IO.StreamReader(file);
                string xmlString = streamReader.ReadToEnd();
                streamReader.Close();
                file.Close();
                return Deserialize(xmlString);
            }
            finally {
                if ((file != null)) {
                    file.Dispose();
                }
                if ((streamReader != null)) {
                    streamReader.Dispose();
                }
            }
        }

        public bool Initialize(Transaction transaction, MessageCollection message)
        {
            if (!PropertyHelper.Exists(id, nameof(id)))
            {
                Log.Error("{Type}:{Id} Initialization failed. Id property does not exist in VariableDefinition", GetType(), id);
                return false;
            }

            if (!PropertyHelper.Exists(path, nameof(path)))
            {
                Log.Error("{Type}:{Id} Initialization failed. Path property does not exist in VariableDefinition", GetType(), id);
                return false;
            }
            
            if (!SchemaHelper.TryGetTargetPropertyType(path, message, out PropertyType _))
            {
                Log.Error("{Type}:{Id} Initialization failed. Could not get property type", GetType(), id);
                return false;
            }

            if (!transaction.AddVariableDefinition(this))
            {
                Log.Error("{Type}:{Id} Initialization failed. Could not add variable definition", GetType(), id);
                return false;
            }

            return true;
        }
    }
}
